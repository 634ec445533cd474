// Stand-in for Mirror's NetworkIdentity: a spawned object's network id, its owner connection, and whether the local
// player owns it.
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public class NetworkIdentity : MonoBehaviour
    {
        internal static readonly Dictionary<uint, NetworkIdentity> s_Spawned = new Dictionary<uint, NetworkIdentity>();
        public uint netId { get; internal set; }
        public bool hasAuthority { get; internal set; }
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.isConnected;
        public NetworkConnection connectionToClient { get; internal set; }

        internal NetworkBehaviour[] Behaviours => GetComponentsInChildren<NetworkBehaviour>(true);

        internal void StartCallbacks()
        {
            foreach (var behaviour in Behaviours)
            {
                behaviour.m_Identity = this;
                // a spawned copy keeps the sync objects that its fields hold: they belong to it
                foreach (var syncObject in behaviour.m_SyncObjects) syncObject.m_Owner = behaviour;
                if (isServer) behaviour.OnStartServer();
                behaviour.OnStartClient();
                if (hasAuthority) behaviour.OnStartAuthority();
            }
        }
    }
}
