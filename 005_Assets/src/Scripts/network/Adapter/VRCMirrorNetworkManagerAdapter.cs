/*
 * Wraps Mirror's NetworkManager. It chooses an offline transport in standalone mode, starts a
 * session as host or client, and re-raises Mirror's connection callbacks as events. It also relays
 * broadcast messages: a client sends a JSON-encoded dictionary to the server, the server resends
 * it to all connections, and each client raises BroadcastMessageReceivedHandler. When a non-client
 * instance quits, it broadcasts a termination message first.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace WelmeTor.UnityApp.Network.Adapter
{
    public class VRCMirrorNetworkManagerAdapter : Mirror.NetworkManager, IVRCNetManagerAdapter
    {
        public Transport OfflineTransport;

        private bool _transportSet = false;

        /// <summary>
        /// In standalone mode the configured transport is destroyed and OfflineTransport takes its
        /// place, including Mirror's static active transport. Otherwise OfflineTransport is
        /// destroyed. The flag stops BeginSession from repeating this after Awake, because a second
        /// standalone run would destroy the transport now in use.
        /// </summary>
        private void SetTransport()
        {
            if (GlobalData.Options.IsStandalone)
            {
                DestroyImmediate(transport);
                transport = OfflineTransport;
                Transport.activeTransport = OfflineTransport;
                Debug.Log("[VRC Mirror Network] Is standalone, use offline transport");
            }
            else
            {
                DestroyImmediate(OfflineTransport);
            }

            transport.enabled = true;
            _transportSet = true;
        }

        public override void Awake()
        {
            base.Awake();
            SetTransport();
        }


        /// <summary>
        /// Both handlers are registered before the host or client starts, so no broadcast arrives
        /// before a handler exists.
        /// </summary>
        public void BeginSession(bool isHost, string address, GameObject userPrefab)
        {
            if (!_transportSet)
            {
                SetTransport();
            }

            playerPrefab = userPrefab;
            networkAddress = address;

            NetworkServer.RegisterHandler<MessageForBroadcasting>(OnServerReceivedBroadCastMessage, false);
            NetworkClient.RegisterHandler<MessageForBroadcasting>(OnBroadCastMessageReceived, false);
            if (isHost)
            {
                Debug.Log(Transport.activeTransport);
                StartHost();
            }
            else
            {
                StartClient();
            }
        }

        /// <summary>
        /// StopHost stops both server and client. A plain client only disconnects, which in turn
        /// triggers OnClientDisconnect.
        /// </summary>
        public void EndSession(bool isHost)
        {
            NetworkServer.UnregisterHandler<MessageForBroadcasting>();
            NetworkClient.UnregisterHandler<MessageForBroadcasting>();
            if (isHost)
            {
                StopHost();
            }
            else
            {
                NetworkClient.Disconnect();
            }
        }

        /// <summary>
        /// Asks the server to add a player. The server then spawns playerPrefab in
        /// OnServerAddPlayer, which raises UserAddedHandler.
        /// </summary>
        public void SpawnUser()
        {
            ClientScene.AddPlayer();
        }

        public override void OnStartHost()
        {
            Debug.Log("[VRCNetAdapter.Server] Starting host");
        }

        public event OnDisconnectedFromServer DisconnectFromServerHandler;
        public event OnConnectedToServer ConnectedToServerHandler;
        public event OnUserAdded UserAddedHandler;
        public event OnClientConnected ClientConnectedHandler;
        public event OnBroadCastMessageReceived BroadcastMessageReceivedHandler;

        /// <summary>
        /// The connection id passed here is the one TargetMessage expects.
        /// </summary>
        public override void OnServerConnect(NetworkConnection conn)
        {
            ClientConnectedHandler?.Invoke(conn.connectionId);
        }

        public override void OnServerDisconnect(NetworkConnection conn)
        {
            Debug.Log("[VRCNetAdapter.Server] A Client disconnected");
            base.OnServerDisconnect(conn);
        }

        public override void OnServerAddPlayer(NetworkConnection conn)
        {
            base.OnServerAddPlayer(conn);
            UserAddedHandler?.Invoke();
        }

        public override void OnStartClient()
        {
            Debug.Log("[VRCNetAdapter.Client] Starting client");
        }

        public override void OnClientConnect(NetworkConnection conn)
        {
            base.OnClientConnect(conn);
            ConnectedToServerHandler?.Invoke();
        }

        /// <summary>
        /// Stops the client before raising the event, so handlers see a stopped client.
        /// </summary>
        public override void OnClientDisconnect(NetworkConnection conn)
        {
            base.StopClient();
            DisconnectFromServerHandler?.Invoke();
        }


        private void OnBroadCastMessageReceived(NetworkConnection conn, MessageForBroadcasting msg)
        {
            BroadcastMessageReceivedHandler?.Invoke(msg.Message);
        }

        /// <summary>
        /// The whole dictionary travels as one length-prefixed JSON byte blob.
        /// </summary>
        private class MessageForBroadcasting : MessageBase
        {
            // server May wants to know this. 
            public static readonly MessageForBroadcasting TERMINATION_MESSAGE = new MessageForBroadcasting()
            {
                Message = new Dictionary<string, byte[]>()
                {
                    {"SESSION_CLOSED", new byte[1]}
                }
            };

            public Dictionary<string, byte[]> Message;

            public override void Deserialize(NetworkReader reader)
            {
                var data = reader.ReadBytesAndSize();
                Debug.Log("[VRC Session Message]" + data.Length);
                Message = Utf8Json.JsonSerializer.Deserialize<Dictionary<string, byte[]>>(data);
            }

            public override void Serialize(NetworkWriter writer)
            {
                writer.WriteBytesAndSize(Utf8Json.JsonSerializer.Serialize(Message));
            }
        }

        /// <summary>
        /// SendToAll includes the sender, so a client also receives its own broadcast.
        /// </summary>
        private void OnServerReceivedBroadCastMessage(NetworkConnection conn, MessageForBroadcasting msg)
        {
            Debug.Log("[VRCNetAdapter.Server] Server received msg from client, broadcasting");
            NetworkServer.SendToAll(msg);
        }

        public void BroadcastMessage(Dictionary<string, byte[]> message)
        {
            Debug.Log("[VRCNetAdapter.Client] Client trying to broadCast message");
            NetworkClient.Send(new MessageForBroadcasting()
            {
                Message = message
            });
        }


        /// <summary>
        /// Server-side only. An id missing from NetworkServer.connections makes the dictionary
        /// lookup throw.
        /// </summary>
        public void TargetMessage(Dictionary<string, byte[]> message, int connId)
        {
            var msg = new MessageForBroadcasting()
            {
                Message = message
            };
            
            NetworkServer.connections[connId].Send(msg);
        }

        /// <summary>
        /// Runs before base.OnApplicationQuit, so connections still exist when the termination
        /// message is sent.
        /// </summary>
        public override void OnApplicationQuit()
        {
            if (!GlobalData.Options.IsClient)
            {
                // I am a "Server" (not a standalone)
                SendTerminationMessage();
            }

            base.OnApplicationQuit();
        }

        public void SendTerminationMessage()
        {
            Debug.Log("[VRCNetAdapter.Server] Server quit, broadCast termination message");
            NetworkServer.SendToAll(MessageForBroadcasting.TERMINATION_MESSAGE);
        }
    }
}
