// Stand-in for The Vegetation Engine's TVEGlobalMotion: the wind of all vegetation.
using UnityEngine;

namespace TheVegetationEngine
{
    public class TVEGlobalMotion : MonoBehaviour
    {
        public float windPower;
    }
}
