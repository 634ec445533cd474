/*
 * Places a mesh in the scene with a group number and a transform. In pipe mode the 16-byte
 * instance id leads the binary record; otherwise a new id is created when reading. GroupId and the
 * transform follow in both modes.
 */
using System;
using System.IO;
using WelmeTor.Format.Formatter;
using Newtonsoft.Json;

namespace WelmeTor.Format.Resources.Geometry
{
    public class MeshInstance : ISerializable
    {
        public int GroupId;
        public Transform Transform;
        public Guid InstanceId;

        public MeshInstance(int groupId, Transform transform)
        {
            InstanceId = Guid.NewGuid();
            GroupId = groupId;
            Transform = transform;
        }

        public void WriteData(BinaryWriter writer, bool isPipe = false)
        {
            if (isPipe)
            {
                writer.Write(InstanceId.ToByteArray());
            }
            writer.Write(GroupId);
            Transform.WriteData(writer);
        }

        public void GetData(BinaryReader reader, bool isPipe = false)
        {
            if (isPipe)
            {
                InstanceId = new Guid(reader.ReadBytes(16));
            } else {
                InstanceId = Guid.NewGuid();
            }
            GroupId = reader.ReadInt32();
            // The transform is read with pipe mode off, matching WriteData, which writes it
            // without passing the flag.
            Transform = this.ReadSerialzableData<Transform>(reader);
        }
    }
}
