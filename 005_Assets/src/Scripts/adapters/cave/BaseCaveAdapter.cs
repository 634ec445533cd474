/*
 * Empty MonoBehaviour base type that CaveManager uses to hold and instantiate its cave adapters.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.Cave
{
    public abstract class BaseCaveAdapter : MonoBehaviour
    {
    }
}
