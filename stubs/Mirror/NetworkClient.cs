// Stand-in for Mirror's NetworkClient: one TCP connection to the server, the registered message handlers, Send.
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Mirror
{
    public static class NetworkClient
    {
        internal static readonly Dictionary<string, Action<NetworkConnection, NetworkReader>> s_Handlers = new Dictionary<string, Action<NetworkConnection, NetworkReader>>();
        public static NetworkConnection connection { get; private set; }
        internal static Action<NetworkConnection> OnConnected, OnDisconnected;

        public static bool isConnected => connection != null;

        public static void RegisterHandler<T>(Action<NetworkConnection, T> handler, bool requireAuthentication = true) where T : MessageBase
            => s_Handlers[typeof(T).FullName] = MessagePacking.Wrap(handler);

        public static void UnregisterHandler<T>() where T : MessageBase => s_Handlers.Remove(typeof(T).FullName);

        public static void Send<T>(T message) where T : MessageBase
        {
            if (connection == null) { UnityEngine.Debug.LogError("[Mirror] NetworkClient.Send: not connected"); return; }
            connection.Send(message);
        }

        internal static void Connect(string address, int port)
        {
            var client = new TcpClient { NoDelay = true };
            try { client.Connect(address, port); }
            catch (SocketException e)
            {
                UnityEngine.Debug.LogWarning("[Mirror] could not connect to " + address + ":" + port + ": " + e.Message);
                OnDisconnected?.Invoke(null);
                return;
            }
            connection = new NetworkConnection(0, client);
            connection.StartReceiving((c, frame) => MessagePacking.Dispatch(s_Handlers, c, frame), c =>
            {
                if (connection != c) return;
                connection = null;
                OnDisconnected?.Invoke(c);
            });
            OnConnected?.Invoke(connection);
        }

        public static void Disconnect()
        {
            var conn = connection;
            connection = null;
            conn?.Disconnect();
        }
    }
}
