// Stand-in for Mirror's ObjectDestroyMessage: the server tells the clients that a spawned object is gone (its
// player's connection has ended), and they destroy their copy.
namespace Mirror
{
    internal class ObjectDestroyMessage : MessageBase
    {
        public uint netId;

        public override void Serialize(NetworkWriter writer) => writer.WriteInt32((int)netId);
        public override void Deserialize(NetworkReader reader) => netId = (uint)reader.ReadInt32();

        internal static void Apply(NetworkConnection conn, ObjectDestroyMessage msg)
        {
            if (NetworkServer.active || !NetworkIdentity.s_Spawned.TryGetValue(msg.netId, out var identity)) return;
            NetworkIdentity.s_Spawned.Remove(msg.netId);
            if (identity != null) UnityEngine.Object.Destroy(identity.gameObject);
        }
    }
}
