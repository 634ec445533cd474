/*
 * Reads a packed binary container from a byte array after passing it through
 * GetUncompressedBuffer. The constructor reads a header type string and version, then takes two
 * uint32 offsets from the last 8 bytes to load an entry-offset table and a class/type/version
 * table. Afterwards callers call SeekEntry to jump to an entry and learn its type, then use the
 * Get* readers, which read at a shared Offset cursor in the machine's byte order and advance it.
 * Malformed table records are skipped rather than reported.
 */
using System;
using System.Collections.Generic;
using WelmeTor.Common.IMF;

namespace WelmeTor.Common.Hub.BIM360
{
    public class PackFileType
    {
        /// <summary>
        /// Class, type name and version identify how an entry's body is laid out. SeekEntry returns
        /// this to callers.
        /// </summary>
        public readonly string Class;
        public readonly string Type;
        public readonly int Version;

        public PackFileType(string @class, string type, int version)
        {
            Class = @class;
            Type = type;
            Version = version;
        }
    }

    public class PackFileReader
    {
        private readonly byte[] _buffer;
        /// <summary>
        /// Byte offset of each entry, in file order. SeekEntry indexes into this list.
        /// </summary>
        private readonly List<int> _entries;
        private readonly List<PackFileType> _types;
        public readonly string Type;
        public readonly int Version;

        public PackFileReader(byte[] buffer)
        {
            _buffer = buffer.GetUncompressedBuffer();
            // The header is a varint-length string followed by an int32 version, read from offset
            // 0.
            Type = GetString(GetVarInt());
            Version = GetInt32();

            // The cursor is reset to 0 here, so initOffset is 0 and the constructor finishes with
            // Offset at the start of the buffer, not after the header.
            Offset = 0;
            var initOffset = Offset;
            // The footer is the final 8 bytes: entries-table offset, then types-table offset.
            Seek(Length - 8);

            var entriesOffset = GetUInt32();
            var typesOffset = GetUInt32();

            _entries = new List<int>();
            Seek((int)entriesOffset);
            var entryCount = GetVarInt();
            for (var i = 0; i < entryCount; i++)
            {
                // Stops early if the declared count runs past the buffer. GetInt32 advances the
                // cursor even when it throws, so a failed read still moves forward and the loop
                // continues.
                if (Offset >= Length) break;
                try
                {
                    _entries.Add(GetInt32());
                }
                catch
                {
                    // ignored
                }
            }

            _types = new List<PackFileType>();
            Seek((int)typesOffset);
            var typeCount = GetVarInt();
            for (var i = 0; i < typeCount; i++)
            {
                if (Offset >= Length) break;
                try
                {
                    // A type record is class string, type string, then varint version. A record
                    // that throws is dropped and the next one is tried from wherever the cursor
                    // ended.
                    var className = GetString(GetVarInt());
                    var typeName = GetString(GetVarInt());
                    var version = GetVarInt();
                    _types.Add(new PackFileType(className, typeName, version));
                }
                catch
                {
                    // ignored
                }
            }

            Seek(initOffset);
        }

        public int Offset { get; private set; }
        public int Length => _buffer.Length;
        public int EntriesCount => _entries.Count;
        public int TypesCount => _types.Count;

        /// <summary>
        /// Returns null for an out-of-range index or a type index outside the table. Otherwise the
        /// cursor is left just after the 4-byte type index, at the start of the entry's body.
        /// </summary>
        public PackFileType SeekEntry(int i)
        {
            if (i < 0 || i >= EntriesCount) return null;

            var offset = _entries[i];
            Seek(offset);
            var typeIndex = GetUInt32();
            if (typeIndex < TypesCount) return _types[(int)typeIndex];

            return null;
        }

        public Vec3 GetVec3()
        {
            var x = GetFloat32();
            var y = GetFloat32();
            var z = GetFloat32();

            return new Vec3(x, y, z);
        }

        /// <summary>
        /// Reads three doubles and narrows them to float, so large coordinates lose precision.
        /// </summary>
        public Vec3 GetVec3d()
        {
            var x = (float)GetFloat64();
            var y = (float)GetFloat64();
            var z = (float)GetFloat64();

            return new Vec3(x, y, z);
        }

        public Quaternion GetQuaternion()
        {
            var x = GetFloat32();
            var y = GetFloat32();
            var z = GetFloat32();
            var w = GetFloat32();

            return new Quaternion(x, y, z, w);
        }

        public BoundingBox GetBoundingBox()
        {
            var min = GetVec3();
            var max = GetVec3();

            return new BoundingBox(min, max);
        }

        public float[] GetMatrix3X3()
        {
            var m = new float[9];
            for (var i = 0; i < 3; i++)
            for (var j = 0; j < 3; j++)
                m[i * 3 + j] = GetFloat32();

            return m;
        }

        /// <summary>
        /// The first byte selects the layout: 0 position only, 1 rotation and position, 2 uniform
        /// scale, rotation and position, 3 a 3×3 matrix plus translation. Any other code consumes
        /// only that byte and yields the identity. Quaternions are normalized on read.
        /// </summary>
        public Transform GetTransform()
        {
            var trsCode = GetUInt8();
            switch (trsCode)
            {
                case 0:
                    return new Transform { Position = GetVec3d() };
                case 1:
                    return new Transform
                        { Rotation = GetQuaternion().Normalized, Position = GetVec3d() };
                case 2:
                    return new Transform
                    {
                        Scale = Vec3.One * GetFloat32(), Rotation = GetQuaternion().Normalized,
                        Position = GetVec3d()
                    };
                case 3:
                {
                    var m = new Matrix4();
                    var mat = GetMatrix3X3();
                    var translation = GetVec3d();

                    // The nine floats are stored column by column, so element k goes to row k % 3,
                    // column k / 3. For example, mat[3] is row 0, column 1.
                    m[0, 0] = mat[0];
                    m[0, 1] = mat[3];
                    m[0, 2] = mat[6];
                    m[1, 0] = mat[1];
                    m[1, 1] = mat[4];
                    m[1, 2] = mat[7];
                    m[2, 0] = mat[2];
                    m[2, 1] = mat[5];
                    m[2, 2] = mat[8];
                    m[0, 3] = translation.X;
                    m[1, 3] = translation.Y;
                    m[2, 3] = translation.Z;
                    m[3, 3] = 1;
                    return new Transform(m);
                }
                default:
                    return Transform.Identity;
            }
        }

        /// <summary>
        /// Clamps rather than throws: negative offsets become 0 and offsets at or past the end
        /// become Length - 1.
        /// </summary>
        public void Seek(int offset)
        {
            if (offset < 0)
                offset = 0;
            if (offset >= Length)
                offset = Length - 1;
            Offset = offset;
        }

        public byte GetUInt8()
        {
            var ret = _buffer[Offset];
            Offset += 1;
            return ret;
        }

        public ushort GetUInt16()
        {
            var ret = BitConverter.ToUInt16(_buffer, Offset);
            Offset += 2;
            return ret;
        }

        public uint GetUInt32()
        {
            var ret = BitConverter.ToUInt32(_buffer, Offset);
            Offset += 4;
            return ret;
        }

        public short GetInt16()
        {
            var ret = BitConverter.ToInt16(_buffer, Offset);
            Offset += 2;
            return ret;
        }

        /// <summary>
        /// The cursor advances by 4 even when the read fails, then the exception is rethrown. The
        /// table loops in the constructor rely on this to keep moving forward.
        /// </summary>
        public int GetInt32()
        {
            Exception ex = null;
            var ret = 0;
            try
            {
                ret = BitConverter.ToInt32(_buffer, Offset);
            }
            catch (Exception exe)
            {
                ex = exe;
            }
            finally
            {
                Offset += 4;
            }

            if (ex != null) throw ex;
            return ret;
        }

        public float GetFloat32()
        {
            float ret = BitConverter.ToSingle(_buffer, Offset);
            Offset += 4;
            return ret;
        }

        public double GetFloat64()
        {
            var ret = BitConverter.ToDouble(_buffer, Offset);
            Offset += 8;
            return ret;
        }

        /// <summary>
        /// Little-endian base-128: each byte adds its low 7 bits at the next 7-bit position while
        /// the high bit is set. Example: 0xAC 0x02 gives 0x2C | (0x02 &lt;&lt; 7) = 44 + 256 = 300.
        /// </summary>
        public int GetVarInt()
        {
            int b;
            var value = 0;
            var shift = 0;

            do
            {
                b = _buffer[Offset++];
                value |= (b & 0x7f) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);

            return value;
        }

        public string GetString(int len)
        {
            // Rejects negative lengths and lengths that would run past the buffer before copying.
            if (len < 0 || Offset < 0 || len > Length - Offset)
                throw new ArgumentOutOfRangeException(nameof(len));
            var tmp = new byte[len];
            Array.Copy(_buffer, Offset, tmp, 0, len);
            var ret = tmp.GetUTF8String();
            Offset += len;
            return ret;
        }
    }
}
