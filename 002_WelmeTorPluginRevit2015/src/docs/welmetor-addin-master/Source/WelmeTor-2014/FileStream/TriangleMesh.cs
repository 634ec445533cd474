/*
 * Holds one untransformed triangle mesh as parallel per-vertex lists of positions, normals and UVs
 * plus an index list, and converts it to and from a flat binary record. The record is a 16-byte
 * id, then the vertex and index counts as 32-bit ints, then all positions, all normals, all UVs
 * and all indices. BinaryWriter writes it little-endian, and the byte-array constructor reads it
 * back the same way. GetBinarySize predicts the record length so ToByteArray can presize its
 * buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace WelmeTor.FileStream
{
    /// <summary>
    /// Represents a single triangle mesh geometry,
    /// and does not have any transformation infomation.
    /// </summary>
    public class TriangleMesh
    {
        public Guid Id;
        public TriangleMesh() : this(Guid.NewGuid()) { }

        public readonly List<Vector3> Vertices = new List<Vector3>();
        public readonly List<Vector3> Normals = new List<Vector3>();
        public readonly List<Vector2> UV = new List<Vector2>();
        public readonly List<int> Indices = new List<int>();

        public TriangleMesh(Guid id)
        {
            Id = id;
        }
        /// <summary>
        /// Parses one record starting at pos in data; the field initializers have already created
        /// the empty lists this fills. A record that is cut short throws EndOfStreamException.
        /// </summary>
        public TriangleMesh(byte[] data, int pos)
        {
            using (var ms = new MemoryStream(data))
                using (var bw = new BinaryReader(ms))
                {
                    bw.BaseStream.Seek(pos, SeekOrigin.Begin);
                    Id = new Guid(bw.ReadBytes(16));

                    var nv = bw.ReadInt32();
                    var ni = bw.ReadInt32();

                    for (var i=0; i<nv; i++)
                        Vertices.Add(new Vector3(bw.ReadSingle(), bw.ReadSingle(), bw.ReadSingle()));
                    for (var i=0; i<nv; i++)
                        Normals.Add(new Vector3(bw.ReadSingle(), bw.ReadSingle(), bw.ReadSingle()));
                    for (var i = 0; i < nv; i++)
                        UV.Add(new Vector2(bw.ReadSingle(), bw.ReadSingle()));
                    for (var i = 0; i < ni; i++)
                        Indices.Add(bw.ReadInt32());
                }
        }

        public int NVertices
        {
            get { return Vertices.Count; }
        }

        public int NIndices
        {
            get { return Indices.Count; }
        }

        public BoundingBox CalculateBoundingBox()
        {
            // Takes the minimum and maximum of each axis separately over all vertices; with no
            // vertices, Min and Max on the empty list throw.
            return new BoundingBox(
                new Vector3(Vertices.Min(v => v.x), Vertices.Min(v => v.y), Vertices.Min(v => v.z)),
                new Vector3(Vertices.Max(v => v.x), Vertices.Max(v => v.y), Vertices.Max(v => v.z)));
        }

        public int GetBinarySize()
        {
            // Example: one triangle with 3 vertices and 3 indices gives 16 + 4 + 4 + 36 + 36 + 24
            // + 12 = 132 bytes.
            return 16 + // ID
                4 + // nVert
                4 + // nElem
                NVertices*3*4 + // size of verts
                NVertices*3*4 + // size of normals
                NVertices*2*4 + // size of UVs
                NIndices*4; // size of indices
        }

        public byte[] ToByteArray()
        {
            using (var ms = new MemoryStream(GetBinarySize()))
                using (var bw = new BinaryWriter(ms))
                {
                    bw.Write(Id.ToByteArray());
                    bw.Write(NVertices);
                    bw.Write(NIndices);

                    // Normals and UV must each hold at least NVertices entries, because they are
                    // indexed by the vertex count.
                    for (var i = 0; i < NVertices; i++)
                    {
                        bw.Write(Vertices[i].x);
                        bw.Write(Vertices[i].y);
                        bw.Write(Vertices[i].z);
                    }
                    for (var i = 0; i < NVertices; i++)
                    {
                        bw.Write(Normals[i].x);
                        bw.Write(Normals[i].y);
                        bw.Write(Normals[i].z);
                    }
                    for (var i = 0; i < NVertices; i++)
                    {
                        bw.Write(UV[i].x);
                        bw.Write(UV[i].y);
                    }
                    for (var i = 0; i < NIndices; i++)
                        bw.Write(Indices[i]);

                    return ms.ToArray();
                }
        }
    }
}
