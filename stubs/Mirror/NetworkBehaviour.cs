// Stand-in for Mirror's NetworkBehaviour: a networked object's script, with the object's authority state and sync
// objects, and the start callbacks that spawning calls.
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public class NetworkBehaviour : MonoBehaviour
    {
        internal NetworkIdentity m_Identity;
        internal readonly List<SyncObject> m_SyncObjects = new List<SyncObject>();

        public NetworkIdentity netIdentity => m_Identity != null ? m_Identity : (m_Identity = GetComponentInParent<NetworkIdentity>());
        public uint netId => netIdentity != null ? netIdentity.netId : 0;
        public bool hasAuthority => netIdentity != null && netIdentity.hasAuthority;
        public bool isLocalPlayer => hasAuthority;
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.isConnected;

        protected void InitSyncObject(SyncObject syncObject)
        {
            syncObject.m_Owner = this;
            syncObject.m_Index = m_SyncObjects.Count;
            m_SyncObjects.Add(syncObject);
        }

        internal int BehaviourIndex
        {
            get { var all = netIdentity.Behaviours; for (var i = 0; i < all.Length; i++) if (all[i] == this) return i; return -1; }
        }

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStopAuthority() { }
    }
}
