// Stand-in plumbing (not a Mirror API): where a NetworkTransform's target stands, sent by its owner to the server,
// which applies it and sends it on to every client.
using System;
using UnityEngine;

namespace Mirror
{
    internal class TransformMessage : MessageBase
    {
        public uint netId;
        public int behaviour;
        public Vector3 position;
        public Quaternion rotation;

        public override void Serialize(NetworkWriter writer)
        {
            writer.WriteInt32((int)netId); writer.WriteInt32(behaviour);
            var values = new[] { position.x, position.y, position.z, rotation.x, rotation.y, rotation.z, rotation.w };
            var bytes = new byte[values.Length * 4];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            writer.WriteBytesAndSize(bytes);
        }

        public override void Deserialize(NetworkReader reader)
        {
            netId = (uint)reader.ReadInt32(); behaviour = reader.ReadInt32();
            var bytes = reader.ReadBytesAndSize();
            var v = new float[bytes.Length / 4];
            Buffer.BlockCopy(bytes, 0, v, 0, bytes.Length);
            position = new Vector3(v[0], v[1], v[2]);
            rotation = new Quaternion(v[3], v[4], v[5], v[6]);
        }

        internal static void Apply(NetworkConnection conn, TransformMessage msg)
        {
            if (!NetworkIdentity.s_Spawned.TryGetValue(msg.netId, out var identity) || identity == null) return;
            var behaviours = identity.Behaviours;
            if (msg.behaviour < 0 || msg.behaviour >= behaviours.Length || !(behaviours[msg.behaviour] is NetworkTransform networkTransform)) return;
            networkTransform.ApplyRemote(msg);
            if (NetworkServer.active) NetworkServer.SendToAll(msg);
        }
    }
}
