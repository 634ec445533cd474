// Stand-in for UnityEngine.XR.TrackingSpaceType.
namespace UnityEngine.XR
{
    public enum TrackingSpaceType { Stationary, RoomScale }
}
