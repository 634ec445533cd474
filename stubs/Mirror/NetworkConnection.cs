// Stand-in for Mirror's NetworkConnection: one TCP connection (the server's to a client, or the client's to the
// server); Send writes a framed message on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Mirror
{
    public class NetworkConnection
    {
        public readonly int connectionId;
        public bool isReady;
        /// <summary>
        /// This is a GameObject here; Mirror's NetworkConnection.identity is the player's
        /// NetworkIdentity.
        /// </summary>
        public UnityEngine.GameObject identity;
        internal readonly TcpClient m_Client;
        private readonly object m_SendLock = new object();

        internal NetworkConnection(int id, TcpClient client)
        {
            connectionId = id;
            m_Client = client;
        }

        public void Send<T>(T message) where T : MessageBase => SendRaw(MessagePacking.Pack(message));

        // While a batch is open, the frames wait to go out in one write (a joining client's spawns, see NetworkManager).
        private MemoryStream m_Batch;
        internal void BeginBatch() => m_Batch = new MemoryStream();
        internal void EndBatch()
        {
            var batch = m_Batch.ToArray();
            m_Batch = null;
            Write(batch);
        }

        internal void SendRaw(byte[] frame)
        {
            var framed = new byte[frame.Length + 4];
            BitConverter.GetBytes(frame.Length).CopyTo(framed, 0);
            frame.CopyTo(framed, 4);
            if (m_Batch != null) m_Batch.Write(framed, 0, framed.Length);
            else Write(framed);
        }

        private void Write(byte[] bytes)
        {
            lock (m_SendLock)
            {
                try
                {
                    m_Client.GetStream().Write(bytes, 0, bytes.Length);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    UnityEngine.Debug.LogWarning("[Mirror] send failed on connection " + connectionId + ": " + e.Message);
                }
            }
        }

        // Reads frames until the connection closes; each frame goes to onFrame, the close to onClosed.
        internal void StartReceiving(Action<NetworkConnection, byte[]> onFrame, Action<NetworkConnection> onClosed)
        {
            var context = SynchronizationContext.Current;
            var thread = new Thread(() =>
            {
                try
                {
                    var stream = m_Client.GetStream();
                    var header = new byte[4];
                    while (ReadExactly(stream, header))
                    {
                        // the frames that have come together are handled in the same frame, as Mirror handles all that
                        // has come by the frame's update
                        var frames = new List<byte[]>();
                        do
                        {
                            var frame = new byte[BitConverter.ToInt32(header, 0)];
                            if (!ReadExactly(stream, frame)) break;
                            frames.Add(frame);
                        } while (stream.DataAvailable && ReadExactly(stream, header));
                        context.Post(_ => { foreach (var frame in frames) onFrame(this, frame); }, null);
                    }
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) { }
                context.Post(_ => onClosed(this), null);
            }) { IsBackground = true, Name = "Mirror connection " + connectionId };
            thread.Start();
        }

        private static bool ReadExactly(NetworkStream stream, byte[] buffer)
        {
            var read = 0;
            while (read < buffer.Length)
            {
                var n = stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        public void Disconnect() => m_Client.Close();
    }
}
