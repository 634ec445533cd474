// Stand-in for Mirror's NetworkServer: listens on the transport's port, keeps the connections, dispatches the
// messages received to the registered handlers and sends to one or all connections.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Mirror
{
    public static class NetworkServer
    {
        public static readonly Dictionary<int, NetworkConnection> connections = new Dictionary<int, NetworkConnection>();
        internal static readonly Dictionary<string, Action<NetworkConnection, NetworkReader>> s_Handlers = new Dictionary<string, Action<NetworkConnection, NetworkReader>>();
        private static TcpListener s_Listener;
        private static int s_NextId = 1;
        internal static Action<NetworkConnection> OnConnected, OnDisconnected;

        public static bool active => s_Listener != null;
        public static int listenPort => s_Listener == null ? 0 : ((IPEndPoint)s_Listener.LocalEndpoint).Port;

        public static void RegisterHandler<T>(Action<NetworkConnection, T> handler, bool requireAuthentication = true) where T : MessageBase
            => s_Handlers[typeof(T).FullName] = MessagePacking.Wrap(handler);

        public static void UnregisterHandler<T>() where T : MessageBase => s_Handlers.Remove(typeof(T).FullName);

        public static void SendToAll<T>(T message) where T : MessageBase
        {
            var frame = MessagePacking.Pack(message);
            foreach (var conn in connections.Values) conn.SendRaw(frame);
        }

        internal static void Listen(IPAddress address, int port)
        {
            s_Listener = new TcpListener(address, port);
            s_Listener.Start();
            var context = SynchronizationContext.Current;
            var listener = s_Listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        client.NoDelay = true;
                        context.Post(_ => Accept(client), null);
                    }
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { }
            }) { IsBackground = true, Name = "Mirror server" }.Start();
            UnityEngine.Debug.Log("[Mirror] server listening on " + address + ":" + listenPort);
        }

        private static void Accept(TcpClient client)
        {
            var conn = new NetworkConnection(s_NextId++, client);
            connections[conn.connectionId] = conn;
            conn.StartReceiving((c, frame) => MessagePacking.Dispatch(s_Handlers, c, frame), Closed);
            OnConnected?.Invoke(conn);
        }

        private static void Closed(NetworkConnection conn)
        {
            if (!connections.Remove(conn.connectionId)) return;
            OnDisconnected?.Invoke(conn);
        }

        public static void Shutdown()
        {
            s_Listener?.Stop();
            s_Listener = null;
            foreach (var conn in connections.Values) conn.Disconnect();
            connections.Clear();
        }
    }
}
