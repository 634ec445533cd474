/*
 * An empty MonoBehaviour that declares only a component type.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
	public class PanelContent_AssetViewImpl : MonoBehaviour
    {
    }
}
