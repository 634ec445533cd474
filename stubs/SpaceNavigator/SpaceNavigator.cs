// Stand-in for SpaceNavigatorDriver.SpaceNavigator: the 3D mouse's motion; with no device, none.
using UnityEngine;

namespace SpaceNavigatorDriver
{
    public static class SpaceNavigator
    {
        /// <summary>
        /// Both values stay at rest in this stub even with a 3D mouse attached, unlike the driver,
        /// which reports the device's motion.
        /// </summary>
        public static Vector3 Translation => Vector3.zero;
        public static Quaternion Rotation => Quaternion.identity;
    }
}
