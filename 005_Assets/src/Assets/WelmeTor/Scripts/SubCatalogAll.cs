/*
 * Unity component holding one public UI Toggle field, which Unity serializes so it can be assigned
 * in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.Simulation
{
    public class SubCatalogAll : MonoBehaviour
    {
        public Toggle toggle;
    }
}
