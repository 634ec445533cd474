// Stand-in plumbing (not a Mirror API): one change of a sync object, sent by the server to the clients (or by an
// owning client to the server, which applies it and sends it on).
namespace Mirror
{
    internal class SyncObjectMessage : MessageBase
    {
        public uint netId;
        public int behaviour, index;
        public byte[] payload;

        public override void Serialize(NetworkWriter writer)
        {
            writer.WriteInt32((int)netId); writer.WriteInt32(behaviour); writer.WriteInt32(index); writer.WriteBytesAndSize(payload);
        }

        public override void Deserialize(NetworkReader reader)
        {
            netId = (uint)reader.ReadInt32(); behaviour = reader.ReadInt32(); index = reader.ReadInt32(); payload = reader.ReadBytesAndSize();
        }

        internal static void Apply(NetworkConnection conn, SyncObjectMessage msg)
        {
            if (!NetworkIdentity.s_Spawned.TryGetValue(msg.netId, out var identity) || identity == null) return;
            var behaviours = identity.Behaviours;
            if (msg.behaviour < 0 || msg.behaviour >= behaviours.Length) return;
            var objects = behaviours[msg.behaviour].m_SyncObjects;
            if (msg.index < objects.Count) objects[msg.index].ApplyRemote(new NetworkReader(msg.payload));
        }
    }
}
