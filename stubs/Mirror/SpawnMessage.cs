// Stand-in plumbing (not a Mirror API): the server tells a client that a player object was spawned, and whether
// it is that client's own.
namespace Mirror
{
    internal class SpawnMessage : MessageBase
    {
        public uint netId;
        public bool isOwner;

        public override void Serialize(NetworkWriter writer) { writer.WriteInt32((int)netId); writer.WriteInt32(isOwner ? 1 : 0); }
        public override void Deserialize(NetworkReader reader) { netId = (uint)reader.ReadInt32(); isOwner = reader.ReadInt32() != 0; }
    }
}
