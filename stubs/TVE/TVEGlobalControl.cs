// Stand-in for The Vegetation Engine's TVEGlobalControl: season, wetness and overlay of all vegetation.
using UnityEngine;

namespace TheVegetationEngine
{
    public class TVEGlobalControl : MonoBehaviour
    {
        public float seasonControl;
        public float globalWetness;
        public float globalOverlay;
    }
}
