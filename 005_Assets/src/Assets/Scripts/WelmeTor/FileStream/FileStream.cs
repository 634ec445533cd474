/*
 * Extension methods on BinaryReader and BinaryWriter that give every value type in the resource
 * format a fixed binary layout. Each Read method mirrors a Write overload for the same type.
 * Fixed-size values are plain runs of 32-bit floats or 16 raw bytes, while strings, byte arrays
 * and lists carry a 32-bit count before their contents. Serializer builds whole resources out of
 * these calls, so a reader and a writer stay in step only when both make them in the same order.
 * Nothing is tagged or versioned: a stream is just these fields placed one after another.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace WelmeTor.FileStream
{
    public static class SerializationExtension
    {
        /// <summary>
        /// Reads exactly 16 raw bytes, as produced by Guid.ToByteArray in the Guid writer. If the
        /// stream ends early, ReadBytes returns fewer bytes and the Guid constructor throws.
        /// </summary>
        public static Guid ReadGuid(this BinaryReader reader)
        {
            return new Guid(reader.ReadBytes(16));
        }

        public static Bounds ReadBounds(this BinaryReader reader)
        {
            return new Bounds
            {
                center = ReadVector3(reader),
                extends = ReadVector3(reader)
            };
        }

        /// <summary>
        /// Reads 16 floats in row-major order, filling t[0,0] to t[0,3] before row 1, which is the
        /// order the Transform writer emits. Every identity value set by the constructor is
        /// overwritten.
        /// </summary>
        public static Transform ReadTransform(this BinaryReader reader)
        {
            var t = new Transform();
            for (var i = 0; i < 4; i++)
                for (var j = 0; j < 4; j++)
                    t[i, j] = reader.ReadSingle();
            return t;
        }

        public static Vector2 ReadVector2(this BinaryReader reader)
        {
            return new Vector2
            {
                x = reader.ReadSingle(),
                y = reader.ReadSingle()
            };
        }

        public static Vector3 ReadVector3(this BinaryReader reader)
        {
            return new Vector3
            {
                x = reader.ReadSingle(),
                y = reader.ReadSingle(),
                z = reader.ReadSingle()
            };
        }

        public static Vector4 ReadVector4(this BinaryReader reader)
        {
            return new Vector4
            {
                x = reader.ReadSingle(),
                y = reader.ReadSingle(),
                z = reader.ReadSingle(),
                w = reader.ReadSingle()
            };
        }

        public static Color ReadColor(this BinaryReader reader)
        {
            var c = new Color();
            c.r = reader.ReadSingle();
            c.g = reader.ReadSingle();
            c.b = reader.ReadSingle();
            c.a = reader.ReadSingle();
            return c;
        }

        /// <summary>
        /// The prefix is a byte count, not a character count, so "héllo" is stored as 6 followed by
        /// six UTF-8 bytes.
        /// </summary>
        public static string ReadUTF8String(this BinaryReader reader)
        {
            var length = reader.ReadInt32();
            var bytes = reader.ReadBytes(length);
            return Encoding.UTF8.GetString(bytes);
        }

        public static byte[] ReadByteArray(this BinaryReader reader)
        {
            var length = reader.ReadInt32();
            // A zero length comes back as null rather than an empty array, so an empty array
            // written by WriteByteArray reads back as null.
            if (length == 0) return null;
            return reader.ReadBytes(length);
        }

        /// <summary>
        /// Reads a count, then that many 32-bit ints. A count of 0 gives an empty list, never null,
        /// so a null list passed to the list writer reads back as an empty list.
        /// </summary>
        public static List<int> ReadListInt(this BinaryReader reader)
        {
            var entitySet = new List<int>();

            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
                entitySet.Add(reader.ReadInt32());
            return entitySet;
        }

        /// <summary>
        /// Same count-then-items layout as ReadListInt, with two floats per item.
        /// </summary>
        public static List<Vector2> ReadListVector2(this BinaryReader reader)
        {
            var entitySet = new List<Vector2>();

            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
                entitySet.Add(reader.ReadVector2());
            return entitySet;
        }

        public static List<Vector3> ReadListVector3(this BinaryReader reader)
        {
            var entitySet = new List<Vector3>();

            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
                entitySet.Add(reader.ReadVector3());
            return entitySet;
        }

        /// <summary>
        /// Guid.ToByteArray yields 16 bytes with no length prefix, which is what ReadGuid expects.
        /// </summary>
        public static void Write(this BinaryWriter writer, Guid id)
        {
            writer.Write(id.ToByteArray());
        }

        public static void Write(this BinaryWriter writer, Bounds b)
        {
            writer.Write(b.center);
            writer.Write(b.extends);
        }
        
        /// <summary>
        /// i is the row and j the column, matching the row-major order of ReadTransform.
        /// </summary>
        public static void Write(this BinaryWriter writer, Transform t)
        {
            for (var i = 0; i < 4; i++)
                for (var j = 0; j < 4; j++)
                    writer.Write(t[i, j]);
        }

        public static void Write(this BinaryWriter writer, Vector2 v)
        {
            writer.Write(v.x);
            writer.Write(v.y);
        }

        public static void Write(this BinaryWriter writer, Vector3 v)
        {
            writer.Write(v.x);
            writer.Write(v.y);
            writer.Write(v.z);
        }

        public static void Write(this BinaryWriter writer, Vector4 v)
        {
            writer.Write(v.x);
            writer.Write(v.y);
            writer.Write(v.z);
            writer.Write(v.w);
        }

        public static void Write(this BinaryWriter writer, Color c)
        {
            writer.Write(c.r);
            writer.Write(c.g);
            writer.Write(c.b);
            writer.Write(c.a);
        }
        
        /// <summary>
        /// The value must not be null, because Encoding.UTF8.GetBytes throws on null.
        /// </summary>
        public static void WriteUTF8String(this BinaryWriter writer, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }

        public static void WriteByteArray(this BinaryWriter writer, byte[] data)
        {
            // Null and empty both collapse to a bare count of 0, which ReadByteArray turns into
            // null.
            if (data == null || data.Length == 0)
            {
                writer.Write(0);
                return;
            }

            writer.Write(data.Length);
            writer.Write(data);
        }

        public static void Write(this BinaryWriter writer, List<int> entitySet)
        {
            // A null or empty list writes only a 0 count, and the reader restores it as an empty
            // list.
            if(entitySet == null || entitySet.Count == 0)
            {
                writer.Write(0);
                return;
            }

            writer.Write(entitySet.Count);
            foreach (var element in entitySet)
                writer.Write(element);
        }

        public static void Write(this BinaryWriter writer, List<Vector2> entitySet)
        {
            if (entitySet == null || entitySet.Count == 0)
            {
                writer.Write(0);
                return;
            }
            writer.Write(entitySet.Count);
            foreach (var element in entitySet)
                writer.Write(element);
        }

        public static void Write(this BinaryWriter writer, List<Vector3> entitySet)
        {
            if (entitySet == null || entitySet.Count == 0)
            {
                writer.Write(0);
                return;
            }

            writer.Write(entitySet.Count);
            foreach (var element in entitySet)
                writer.Write(element);
        }
    }
}
