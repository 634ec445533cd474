// Stand-in for Mirror's SyncIDictionary: a dictionary whose writes go to the server, which keeps them and sends them
// on to every client; Callback reports each change applied.
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
    public abstract class SyncIDictionary<TKey, TValue> : SyncObject, IEnumerable<KeyValuePair<TKey, TValue>>
    {
        public enum Operation : byte { OP_ADD, OP_CLEAR, OP_REMOVE, OP_SET }
        public delegate void SyncDictionaryChanged(Operation op, TKey key, TValue item);
        public event SyncDictionaryChanged Callback;

        protected readonly IDictionary<TKey, TValue> objects = new Dictionary<TKey, TValue>();

        public abstract void SerializeKey(NetworkWriter writer, TKey item);
        public abstract TKey DeserializeKey(NetworkReader reader);
        public abstract void SerializeItem(NetworkWriter writer, TValue item);
        public abstract TValue DeserializeItem(NetworkReader reader);

        public int Count => objects.Count;
        public bool TryGetValue(TKey key, out TValue value) => objects.TryGetValue(key, out value);
        public bool ContainsKey(TKey key) => objects.ContainsKey(key);

        public TValue this[TKey key]
        {
            get => objects[key];
            set
            {
                var op = objects.ContainsKey(key) ? Operation.OP_SET : Operation.OP_ADD;
                objects[key] = value;
                Callback?.Invoke(op, key, value);
                SendChange(op, key, value);
            }
        }

        private byte[] Change(Operation op, TKey key, TValue value)
        {
            var writer = new NetworkWriter();
            writer.WriteInt32((int)op);
            SerializeKey(writer, key);
            SerializeItem(writer, value);
            return writer.ToArray();
        }

        internal override IEnumerable<byte[]> Snapshot()
        {
            foreach (var pair in objects) yield return Change(Operation.OP_ADD, pair.Key, pair.Value);
        }

        private void SendChange(Operation op, TKey key, TValue value)
        {
            if (m_Owner == null || m_Owner.netIdentity == null) return;
            var message = new SyncObjectMessage { netId = m_Owner.netId, behaviour = m_Owner.BehaviourIndex, index = m_Index, payload = Change(op, key, value) };
            if (NetworkServer.active) NetworkServer.SendToAll(message);
            else if (NetworkClient.isConnected) NetworkClient.Send(message);
        }

        internal override void ApplyRemote(NetworkReader reader)
        {
            var op = (Operation)reader.ReadInt32();
            var key = DeserializeKey(reader);
            var value = DeserializeItem(reader);
            if (NetworkServer.active) { this[key] = value; return; }
            objects[key] = value;
            Callback?.Invoke(op, key, value);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
