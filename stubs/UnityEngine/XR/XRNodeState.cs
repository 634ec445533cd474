// Stand-in for UnityEngine.XR.XRNodeState: a tracked node's pose.
namespace UnityEngine.XR
{
    public struct XRNodeState
    {
        private Vector3 m_Position;
        private Quaternion m_Rotation;
        public XRNode nodeType { get; set; }
        public bool tracked { get; set; }
        public bool TryGetPosition(out Vector3 position) { position = m_Position; return tracked; }
        public bool TryGetRotation(out Quaternion rotation) { rotation = m_Rotation; return tracked; }
    }
}
