// Stand-in for UnityEngine.XR.XRNode.
namespace UnityEngine.XR
{
    /// <summary>
    /// The numbers differ from Unity's XRNode, where LeftHand is 4 and there is no GameCenter.
    /// </summary>
    public enum XRNode { LeftEye, RightEye, CenterEye, Head, GameCenter, LeftHand, RightHand, HardwareTracker, TrackingReference }
}
