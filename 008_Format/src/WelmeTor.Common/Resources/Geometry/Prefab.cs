/*
 * Describes a placed prefab by a one-byte type plus five floats packed in one array: position X,
 * Y, Z at 0 to 2, rotation at 3 and height at 4. The properties read and write straight into that
 * array. The binary record is the type byte followed by the five floats, 21 bytes in all.
 */
using System;
using System.IO;
using WelmeTor.Format.Formatter;

namespace WelmeTor.Format.Resources.Geometry
{
    public class Prefab : ISerializable
    {
        public enum PrefabTypes : byte
        {
            None,
            Tree,
            Shrub,
            Vehicle,
            People
        };

        public PrefabTypes PrefabType { get; set; }

        private float[] _rawVertexFloats = new float[5];

        public Vector3 Position
        {
            get => new Vector3(_rawVertexFloats[0],
                _rawVertexFloats[1], _rawVertexFloats[2]);
            set
            {
                _rawVertexFloats[0] = value.X;
                _rawVertexFloats[1] = value.Y;
                _rawVertexFloats[2] = value.Z;
            }
        }

        // In Degrees
        public float Rotation
        {
            get => _rawVertexFloats[3];
            set => _rawVertexFloats[3] = value;
        }

        public float Height
        {
            get => _rawVertexFloats[4];
            set => _rawVertexFloats[4] = value;
        }

        public Prefab()
        {
            PrefabType = PrefabTypes.None;
            Position = new Vector3(0f, 0f, 0f);
            Rotation = 0f;
            Height = 0f;
        }

        public void WriteData(BinaryWriter writer, bool isPipe = false)
        {
            writer.Write((byte)PrefabType);

            for (var i = 0; i < 5; ++i)
            {
                writer.Write(_rawVertexFloats[i]);
            }
        }

        public void GetData(BinaryReader reader, bool isPipe = false)
        {
            // A byte with no named member still converts, producing an unnamed PrefabTypes value
            // rather than an error.
            PrefabType = (PrefabTypes) Enum.ToObject(
                typeof(PrefabTypes), reader.ReadByte());

            if (_rawVertexFloats == null) {
                _rawVertexFloats = new float[8];
            }
            // Exactly five floats are read, matching the count WriteData writes.
            for (var i = 0; i < 5; ++i)
            {
                _rawVertexFloats[i] = reader.ReadSingle();
            }
        }
    }
}
