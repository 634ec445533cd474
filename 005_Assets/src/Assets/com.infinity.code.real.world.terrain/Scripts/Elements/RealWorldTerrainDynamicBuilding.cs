/*
 * Regenerates this building when it awakes, in the editor as well as in play mode, but only if
 * base vertices exist.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace SylaRa.RealWorldTerrain
{
    [ExecuteInEditMode]
    public class RealWorldTerrainDynamicBuilding : RealWorldTerrainBuilding
    {
        private void Awake()
        {
            if (this.baseVertices != null) 
            {
                Generate();
            }
        }
    }
}
