// Stand-in for Mirror's NetworkTransform: the owner of a networked object sends where its target (this object, or a
// child of it) stands, each syncInterval when it has moved; the other players put their copy's target there.
using UnityEngine;

namespace Mirror
{
    public class NetworkTransform : NetworkBehaviour
    {
        public float syncInterval = 0.1f;
        public Transform target;
        private float m_LastSend;
        private Vector3 m_SentPosition;
        private Quaternion m_SentRotation = Quaternion.identity;

        private Transform Target => target != null ? target : transform;

        private void Update()
        {
            if (!hasAuthority || netIdentity == null || netId == 0 || Time.time - m_LastSend < syncInterval) return;
            if (Target.localPosition == m_SentPosition && Target.localRotation == m_SentRotation) return;
            m_LastSend = Time.time;
            m_SentPosition = Target.localPosition;
            m_SentRotation = Target.localRotation;
            if (NetworkServer.active) NetworkServer.SendToAll(Message());
            else if (NetworkClient.isConnected) NetworkClient.Send(Message());
        }

        internal TransformMessage Message() => new TransformMessage { netId = netId, behaviour = BehaviourIndex, position = Target.localPosition, rotation = Target.localRotation };

        internal void ApplyRemote(TransformMessage msg)
        {
            if (hasAuthority) return;
            Target.localPosition = msg.position;
            Target.localRotation = msg.rotation;
        }
    }
}
