// Stand-in for Mirror's NetworkManager: starts the server (host) or the client on the transport's port, spawns each
// client's player object from playerPrefab on the server and on every client, and calls the virtual callbacks that
// the app overrides. A host is the server plus a client connected to it.
using System.Linq;
using System.Net;
using UnityEngine;

namespace Mirror
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public Transport transport;
        public GameObject playerPrefab;
        public string networkAddress = "localhost";
        private static uint s_NextNetId = 1;

        public virtual void Awake()
        {
            singleton = this;
            if (transport == null) transport = GetComponent<Transport>();
            Transport.activeTransport = transport;
        }

        private int Port => Transport.activeTransport != null ? Transport.activeTransport.port : 7777;

        public void StartHost()
        {
            var address = IPAddress.TryParse(networkAddress, out var ip) ? ip : IPAddress.Loopback;
            NetworkServer.OnConnected = OnServerConnect;
            NetworkServer.OnDisconnected = OnServerDisconnect;
            NetworkServer.RegisterHandler<AddPlayerMessage>((conn, msg) => OnServerAddPlayer(conn), false);
            NetworkServer.RegisterHandler<SyncObjectMessage>(SyncObjectMessage.Apply, false);
            NetworkServer.RegisterHandler<TransformMessage>(TransformMessage.Apply, false);
            NetworkServer.Listen(address, Port);
            OnStartHost();
            StartClientOnly(address.ToString(), NetworkServer.listenPort);
        }

        public void StartClient() => StartClientOnly(networkAddress, Port);

        private void StartClientOnly(string address, int port)
        {
            NetworkClient.OnConnected = OnClientConnect;
            NetworkClient.OnDisconnected = OnClientDisconnect;
            NetworkClient.RegisterHandler<SpawnMessage>(OnSpawn, false);
            // a host's client shares the server's objects: what the server sends on is already applied there
            NetworkClient.RegisterHandler<SyncObjectMessage>((c, msg) => { if (!NetworkServer.active) SyncObjectMessage.Apply(c, msg); }, false);
            NetworkClient.RegisterHandler<TransformMessage>((c, msg) => { if (!NetworkServer.active) TransformMessage.Apply(c, msg); }, false);
            NetworkClient.RegisterHandler<ObjectDestroyMessage>(ObjectDestroyMessage.Apply, false);
            OnStartClient();
            NetworkClient.Connect(address, port);
        }

        public void StopClient() => NetworkClient.Disconnect();

        public void StopHost()
        {
            StopClient();
            NetworkServer.Shutdown();
        }

        // The server's connection that belongs to this process's own client (a host's).
        private static bool IsLocalConnection(NetworkConnection conn)
        {
            var local = NetworkClient.connection;
            return local != null && Equals(local.m_Client.Client.LocalEndPoint, conn.m_Client.Client.RemoteEndPoint);
        }

        public virtual void OnStartHost() { }
        public virtual void OnStartClient() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            // the connection's player object is destroyed here and on every client
            if (conn.identity == null) return;
            var identity = conn.identity.GetComponent<NetworkIdentity>();
            Destroy(conn.identity);
            if (identity == null) return;
            NetworkIdentity.s_Spawned.Remove(identity.netId);
            NetworkServer.SendToAll(new ObjectDestroyMessage { netId = identity.netId });
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn)
        {
            // a client that joins late gets the objects spawned before it, with their synced values, and its own player
            // in one batch: it starts none of them before its own player exists
            conn.BeginBatch();
            foreach (var existing in NetworkIdentity.s_Spawned.Values.Where(i => i != null))
            {
                conn.Send(new SpawnMessage { netId = existing.netId, isOwner = false });
                foreach (var behaviour in existing.Behaviours)
                    foreach (var syncObject in behaviour.m_SyncObjects)
                        foreach (var change in syncObject.Snapshot())
                            conn.Send(new SyncObjectMessage { netId = existing.netId, behaviour = behaviour.BehaviourIndex, index = syncObject.m_Index, payload = change });
                foreach (var networkTransform in existing.GetComponentsInChildren<NetworkTransform>(true)) conn.Send(networkTransform.Message());
            }
            var player = Instantiate(playerPrefab);
            // the scene keeps the player prefab inactive so that it doesn't run; its spawned copy is active, as the
            // engine's copy of a prefab asset is
            player.SetActive(true);
            conn.identity = player;
            var identity = player.GetComponent<NetworkIdentity>() ?? player.AddComponent<NetworkIdentity>();
            identity.netId = s_NextNetId++;
            identity.connectionToClient = conn;
            identity.hasAuthority = IsLocalConnection(conn);
            NetworkIdentity.s_Spawned[identity.netId] = identity;
            identity.StartCallbacks();
            foreach (var c in NetworkServer.connections.Values) c.Send(new SpawnMessage { netId = identity.netId, isOwner = c == conn });
            conn.EndBatch();
        }

        private void OnSpawn(NetworkConnection conn, SpawnMessage msg)
        {
            if (NetworkServer.active) return; // a host's client shares the server's objects
            if (NetworkIdentity.s_Spawned.ContainsKey(msg.netId)) return;
            var player = Instantiate(playerPrefab);
            player.SetActive(true);
            var identity = player.GetComponent<NetworkIdentity>() ?? player.AddComponent<NetworkIdentity>();
            identity.netId = msg.netId;
            identity.hasAuthority = msg.isOwner;
            NetworkIdentity.s_Spawned[msg.netId] = identity;
            identity.StartCallbacks();
        }

        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) => StopClient();

        public virtual void OnApplicationQuit()
        {
            if (NetworkServer.active) StopHost(); else StopClient();
        }
    }
}
