/*
 * Declares a component, hidden from the Add Component menu and run in edit mode, whose Update
 * method does nothing.
 */
using UnityEngine;

namespace SylaRa.RealWorldTerrain.ExtraTypes
{
    [AddComponentMenu("")]
    [ExecuteInEditMode]
    public class RealWorldTerrainWWWHelper : MonoBehaviour
    {
        private void Update()
        {
        }
    }
}
