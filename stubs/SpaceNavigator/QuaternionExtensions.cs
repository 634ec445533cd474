// Stand-in for the SpaceNavigator driver's rotation helpers: a rotation's yaw, pitch and roll in radians.
using UnityEngine;

namespace SpaceNavigatorDriver
{
    public static class QuaternionExtensions
    {
        public static float Yaw(this Quaternion q) => Mathf.Atan2(2f * (q.y * q.w + q.x * q.z), 1f - 2f * (q.y * q.y + q.x * q.x));
        public static float Pitch(this Quaternion q) => Mathf.Asin(Mathf.Clamp(2f * (q.x * q.w - q.y * q.z), -1f, 1f));
        public static float Roll(this Quaternion q) => Mathf.Atan2(2f * (q.z * q.w + q.x * q.y), 1f - 2f * (q.z * q.z + q.x * q.x));
    }
}
