/*
 * Defines mesh data and its related records: an axis-aligned box, an instance placing a mesh with
 * a transform and material, a row describing a stored mesh, and a material row. TriangleMesh
 * writes itself to and reads itself from one little-endian binary layout: a 16-byte id, the vertex
 * and index counts, then positions, normals and UVs per vertex, then the indices. GetBinarySize
 * gives that layout's length, which ToByteArray uses as the stream's starting capacity.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using WelmeTor.SQLite;

namespace WelmeTor.FileStream
{
    public struct BoundingBox
    {
        public readonly Vector3 Min;
        public readonly Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// Packs Min X, Y, Z then Max X, Y, Z with BitConverter, so the bytes follow the machine's
        /// byte order rather than a fixed one.
        /// </summary>
        public byte[] ToByteArray()
        {
            var data = new List<byte>();
            data.AddRange(BitConverter.GetBytes(Min.X));
            data.AddRange(BitConverter.GetBytes(Min.Y));
            data.AddRange(BitConverter.GetBytes(Min.Z));
            data.AddRange(BitConverter.GetBytes(Max.X));
            data.AddRange(BitConverter.GetBytes(Max.Y));
            data.AddRange(BitConverter.GetBytes(Max.Z));
            return data.ToArray();
        }

        public override string ToString()
        {
            return $"(Min: {Min}, Max: {Max})";
        }
    }

    public class TriangleMeshInstance
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid MeshId { get; set; }
        public Transform Transform { get; set; } = new Transform();
        public Guid MaterialId { get; set; }
        public Guid ElementId { get; set; }

        public TriangleMeshInstance() : this(Guid.Empty, Guid.Empty, Guid.Empty) {}
        public TriangleMeshInstance(Guid id, Guid meshId, Guid materialId) : this(id, meshId, materialId, Guid.Empty) {}
        /// <summary>
        /// The other two constructors chain here, passing Guid.Empty for any id they omit; the four
        /// diagonal cells of Transform are then set to 1.
        /// </summary>
        public TriangleMeshInstance(Guid id, Guid meshId, Guid materialId, Guid elementId)
        {
            Id = id;
            MeshId = meshId;
            MaterialId = materialId;
            ElementId = elementId;
            Transform[0,0] = 1; Transform[1,1] = 1; Transform[2,2] = 1; Transform[3,3] = 1;
        }
    }
    
    /// <summary>
    /// Describes a serialized mesh by its counts plus a byte length and a long position, DataPos,
    /// which has the same type as the offset BinaryArchive.AppendToEnd returns.
    /// </summary>
    public class TriangleMeshEntry
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public int NVertices { get; set; }
        public int NIndices { get; set; }
        public int DataLength { get; set; }
        public long DataPos { get; set; }

        public TriangleMeshEntry() {}
    }

    public class TriangleMesh
    {
        public Guid Id;
        /// <summary>
        /// Normals and UV run parallel to Vertices: serialization indexes all three with the same i
        /// over NVertices.
        /// </summary>
        public readonly List<Vector3> Vertices = new List<Vector3>();
        public readonly List<Vector3> Normals = new List<Vector3>();
        public readonly List<Vector2> UV = new List<Vector2>();
        public readonly List<int> Indices = new List<int>();

		public TriangleMesh() : this(Guid.NewGuid()) {}
		public TriangleMesh(Guid id)
        {
            Id = id;
        }

        /// <summary>
        /// Parses the layout ToByteArray writes, starting at offset pos inside data; each of the
        /// three per-vertex blocks reads nVertices entries, and a buffer too short for the counts
        /// makes the reads throw.
        /// </summary>
        public TriangleMesh(byte[] data, int pos)
        {
            using (var stream = new MemoryStream(data))
            using (var reader = new BinaryReader(stream))
            {
                reader.BaseStream.Seek(pos, SeekOrigin.Begin);
                Id = new Guid(reader.ReadBytes(16));

                var nVertices = reader.ReadInt32();
                var nIndices = reader.ReadInt32();

                for (var i = 0; i < nVertices; ++ i)
                {
                    Vertices.Add(new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
                }

                for (var i = 0; i < nVertices; ++ i)
                {
                    Normals.Add(new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
                }

                for (var i = 0; i < nVertices; ++ i)
                {
                    UV.Add(new Vector2(reader.ReadSingle(), reader.ReadSingle()));
                }

                for (var i = 0; i < nIndices; ++ i)
                {
                    Indices.Add(reader.ReadInt32());
                }
            }
        }

        public int NVertices { get { return Vertices.Count; } }
        public int NIndices { get { return Indices.Count; } }

        /// <summary>
        /// Takes the per-axis minimum and maximum over all vertices; Enumerable.Min and Max throw
        /// InvalidOperationException when Vertices is empty.
        /// </summary>
        public BoundingBox CalculateBoundingBox()
        {
            return new BoundingBox(
                new Vector3(Vertices.Min(v => v.x), Vertices.Min(v => v.y), Vertices.Min(v => v.z)),
                new Vector3(Vertices.Max(v => v.x), Vertices.Max(v => v.y), Vertices.Max(v => v.z)));
        }

        /// <summary>
        /// Byte count of the layout ToByteArray writes; for example 3 vertices and 3 indices give
        /// 16 + 8 + 36 + 36 + 24 + 12 = 132.
        /// </summary>
        public int GetBinarySize()
        {
            return (
                16 + // id
                (4 * 2) + // number of vertices + indices
                (NVertices * 3 * 4) + // vertices
                (NVertices * 3 * 4) + // normals
                (NVertices * 2 * 4) + // uvs
                (NIndices * 4)); // indicies
        }

        /// <summary>
        /// Counts come from Vertices and Indices, so Normals and UV need at least NVertices entries
        /// or indexing them throws ArgumentOutOfRangeException.
        /// </summary>
        public byte[] ToByteArray()
        {
            using (var stream = new MemoryStream(GetBinarySize()))
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Id.ToByteArray());
                writer.Write(NVertices);
                writer.Write(NIndices);

                for (var i = 0; i < NVertices; ++ i)
                {
                    writer.Write(Vertices[i].x);
                    writer.Write(Vertices[i].y);
                    writer.Write(Vertices[i].z);
                }

                for (var i = 0; i < NVertices; ++ i)
                {
                    writer.Write(Normals[i].x);
                    writer.Write(Normals[i].y);
                    writer.Write(Normals[i].z);
                }

                for (var i = 0; i < NVertices; ++ i)
                {
                    writer.Write(UV[i].x);
                    writer.Write(UV[i].y);
                }

                for (var i = 0; i < NIndices; ++ i)
                {
                    writer.Write(Indices[i]);
                }
                
                return stream.ToArray();
            }
        }
    }

    public class MaterialTable
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public string StandardData { get; set; }
        public string Data { get; set; }

        public MaterialTable()
        {
        }
    }
}
