// Stand-in for The Vegetation Engine's TVEManager: holds the global control and motion.
using UnityEngine;

namespace TheVegetationEngine
{
    public class TVEManager : MonoBehaviour
    {
        public static TVEManager Instance;

        public TVEGlobalControl globalControl;
        public TVEGlobalMotion globalMotion;

        private void Awake() { Instance = this; }
    }
}
