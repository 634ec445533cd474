// Stand-in plumbing (not a Mirror API): a frame is the message type's name and the message's own bytes; handlers
// are kept per type name.
using System;
using System.Collections.Generic;

namespace Mirror
{
    internal static class MessagePacking
    {
        internal static byte[] Pack<T>(T message) where T : MessageBase
        {
            var writer = new NetworkWriter();
            writer.WriteString(message.GetType().FullName);
            var body = new NetworkWriter();
            message.Serialize(body);
            writer.WriteBytesAndSize(body.ToArray());
            return writer.ToArray();
        }

        internal static void Dispatch(Dictionary<string, Action<NetworkConnection, NetworkReader>> handlers, NetworkConnection conn, byte[] frame)
        {
            var reader = new NetworkReader(frame);
            var name = reader.ReadString();
            var body = reader.ReadBytesAndSize();
            if (handlers.TryGetValue(name, out var handler)) handler(conn, new NetworkReader(body));
            else UnityEngine.Debug.LogWarning("[Mirror] no handler for message " + name);
        }

        internal static Action<NetworkConnection, NetworkReader> Wrap<T>(Action<NetworkConnection, T> handler) where T : MessageBase
        {
            return (conn, reader) =>
            {
                var message = (T)Activator.CreateInstance(typeof(T), true);
                message.Deserialize(reader);
                handler(conn, message);
            };
        }
    }
}
