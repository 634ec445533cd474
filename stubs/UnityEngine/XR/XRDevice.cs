// Stand-in for UnityEngine.XR.XRDevice: no headset is present here, so the app takes its desktop path.
namespace UnityEngine.XR
{
    public static class XRDevice
    {
        private static TrackingSpaceType s_TrackingSpace = TrackingSpaceType.Stationary;
        public static bool isPresent => false;
        public static string model => "";
        public static TrackingSpaceType GetTrackingSpaceType() => s_TrackingSpace;
        public static bool SetTrackingSpaceType(TrackingSpaceType type) { if (!isPresent) return false; s_TrackingSpace = type; return true; }
    }
}
