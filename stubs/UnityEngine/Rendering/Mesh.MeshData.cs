// Stand-in for UnityEngine.Mesh.MeshData / MeshDataArray: read-only views of meshes, and writable vertex/index
// buffers (vertex streams laid out by VertexAttributeDescriptor) that ApplyAndDisposeWritableMeshData turns into meshes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed partial class Mesh
    {
        private sealed class WritableBuffers
        {
            public int VertexCount;
            public VertexAttributeDescriptor[] Attributes = new VertexAttributeDescriptor[0];
            public byte[][] Streams = new byte[0][];
            public int[] Strides = new int[0];
            public byte[] Indices = new byte[0];
            public IndexFormat IndexFormat;
            public List<SubMeshDescriptor> SubMeshes = new List<SubMeshDescriptor>();
        }

        private static int SizeOf(VertexAttributeFormat format)
        {
            switch (format)
            {
                case VertexAttributeFormat.Float32: case VertexAttributeFormat.UInt32: case VertexAttributeFormat.SInt32: return 4;
                case VertexAttributeFormat.Float16: case VertexAttributeFormat.UNorm16: case VertexAttributeFormat.SNorm16: case VertexAttributeFormat.UInt16: case VertexAttributeFormat.SInt16: return 2;
                default: return 1;
            }
        }

        public struct MeshData
        {
            internal Mesh m_Source;
            private WritableBuffers m_Writable;

            internal MeshData(Mesh source) { m_Source = source; m_Writable = null; }
            internal MeshData(bool writable) { m_Source = null; m_Writable = new WritableBuffers(); }

            internal bool IsWritable => m_Writable != null;

            public int vertexCount => m_Source != null ? m_Source.vertexCount : m_Writable.VertexCount;
            public IndexFormat indexFormat => m_Source != null ? m_Source.indexFormat : m_Writable.IndexFormat;

            public int subMeshCount
            {
                get => m_Source != null ? m_Source.subMeshCount : m_Writable.SubMeshes.Count;
                set
                {
                    var list = m_Writable.SubMeshes;
                    while (list.Count < value) list.Add(new SubMeshDescriptor());
                    if (list.Count > value) list.RemoveRange(value, list.Count - value);
                }
            }

            public SubMeshDescriptor GetSubMesh(int index) => m_Source != null ? m_Source.GetSubMesh(index) : m_Writable.SubMeshes[index];

            public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default) => m_Writable.SubMeshes[index] = desc;

            public bool HasVertexAttribute(VertexAttribute attr)
            {
                if (m_Writable != null) return m_Writable.Attributes.Any(a => a.attribute == attr);
                switch (attr)
                {
                    case VertexAttribute.Position: return m_Source.vertexCount > 0;
                    case VertexAttribute.Normal: return m_Source.m_Normals.Length > 0;
                    case VertexAttribute.Tangent: return m_Source.m_Tangents.Length > 0;
                    case VertexAttribute.Color: return m_Source.m_Colors.Length > 0;
                    default: return attr >= VertexAttribute.TexCoord0 && attr <= VertexAttribute.TexCoord7 && m_Source.m_UVs[attr - VertexAttribute.TexCoord0].Length > 0;
                }
            }

            public void GetVertices(NativeArray<Vector3> outVertices) => CopyInto(m_Source.m_Vertices, outVertices);
            public void GetNormals(NativeArray<Vector3> outNormals) => CopyInto(m_Source.m_Normals, outNormals);
            public void GetUVs(int channel, NativeArray<Vector2> outUVs) => CopyInto(m_Source.m_UVs[channel], outUVs);

            private static void CopyInto<T>(T[] source, NativeArray<T> target) where T : struct
            {
                for (var i = 0; i < source.Length && i < target.Length; i++) target[i] = source[i];
            }

            public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes)
            {
                var w = m_Writable;
                w.VertexCount = vertexCount;
                w.Attributes = attributes;
                var streamCount = attributes.Length == 0 ? 0 : attributes.Max(a => a.stream) + 1;
                w.Strides = new int[streamCount];
                foreach (var a in attributes) w.Strides[a.stream] += SizeOf(a.format) * a.dimension;
                w.Streams = w.Strides.Select(s => new byte[s * vertexCount]).ToArray();
            }

            public void SetIndexBufferParams(int indexCount, IndexFormat format)
            {
                m_Writable.IndexFormat = format;
                m_Writable.Indices = new byte[indexCount * (format == IndexFormat.UInt16 ? 2 : 4)];
            }

            public NativeArray<T> GetVertexData<T>(int stream = 0) where T : struct
            {
                var buffer = m_Writable.Streams[stream];
                return new NativeArray<T>(buffer, 0, buffer.Length / Unsafe.SizeOf<T>());
            }

            public NativeArray<T> GetIndexData<T>() where T : struct
            {
                if (m_Writable != null) return new NativeArray<T>(m_Writable.Indices, 0, m_Writable.Indices.Length / Unsafe.SizeOf<T>());
                var all = m_Source.m_Indices.SelectMany(i => i).ToArray();
                if (m_Source.indexFormat == IndexFormat.UInt16)
                {
                    var shorts = new NativeArray<ushort>(all.Length, Allocator.Temp);
                    for (var i = 0; i < all.Length; i++) shorts[i] = (ushort)all[i];
                    return shorts.Reinterpret<T>();
                }
                return new NativeArray<int>(all, Allocator.Temp).Reinterpret<T>();
            }

            /// <summary>Reads the float attributes out of the vertex streams and the sub-meshes out of the index buffer.</summary>
            internal void ApplyTo(Mesh mesh, MeshUpdateFlags flags)
            {
                var w = m_Writable;
                mesh.Clear();
                mesh.indexFormat = w.IndexFormat;
                var offsets = new int[w.Strides.Length];
                foreach (var a in w.Attributes)
                {
                    var offset = offsets[a.stream];
                    offsets[a.stream] += SizeOf(a.format) * a.dimension;
                    if (a.format != VertexAttributeFormat.Float32) continue;
                    var values = new Vector4[w.VertexCount];
                    var stream = w.Streams[a.stream];
                    for (var v = 0; v < w.VertexCount; v++)
                    {
                        for (var d = 0; d < a.dimension; d++) values[v][d] = BitConverter.ToSingle(stream, v * w.Strides[a.stream] + offset + d * 4);
                    }
                    switch (a.attribute)
                    {
                        case VertexAttribute.Position: mesh.m_Vertices = values.Select(x => (Vector3)x).ToArray(); break;
                        case VertexAttribute.Normal: mesh.m_Normals = values.Select(x => (Vector3)x).ToArray(); break;
                        case VertexAttribute.Tangent: mesh.m_Tangents = values; break;
                        case VertexAttribute.Color: mesh.m_Colors = values.Select(x => (Color)x).ToArray(); break;
                        default:
                            if (a.attribute >= VertexAttribute.TexCoord0 && a.attribute <= VertexAttribute.TexCoord7)
                                mesh.m_UVs[a.attribute - VertexAttribute.TexCoord0] = values.Select(x => new Vector2(x.x, x.y)).ToArray();
                            break;
                    }
                }
                var indices = w.IndexFormat == IndexFormat.UInt16
                    ? Enumerable.Range(0, w.Indices.Length / 2).Select(i => (int)BitConverter.ToUInt16(w.Indices, i * 2)).ToArray()
                    : Enumerable.Range(0, w.Indices.Length / 4).Select(i => BitConverter.ToInt32(w.Indices, i * 4)).ToArray();
                mesh.subMeshCount = Math.Max(1, w.SubMeshes.Count);
                for (var i = 0; i < w.SubMeshes.Count; i++) mesh.SetSubMeshFromBuffer(i, w.SubMeshes[i], indices, flags);
                if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) mesh.RecalculateBounds();
            }
        }

        public struct MeshDataArray : IDisposable
        {
            private MeshData[] m_Data;

            internal MeshDataArray(MeshData[] data) { m_Data = data; }

            public int Length => m_Data.Length;
            public MeshData this[int index] => m_Data[index];
            public void Dispose() { m_Data = new MeshData[0]; }
        }

        public static MeshDataArray AcquireReadOnlyMeshData(Mesh mesh) => new MeshDataArray(new[] { new MeshData(mesh) });
        public static MeshDataArray AcquireReadOnlyMeshData(Mesh[] meshes) => new MeshDataArray(meshes.Select(m => new MeshData(m)).ToArray());
        public static MeshDataArray AcquireReadOnlyMeshData(List<Mesh> meshes) => new MeshDataArray(meshes.Select(m => new MeshData(m)).ToArray());
        public static MeshDataArray AllocateWritableMeshData(int meshCount) => new MeshDataArray(Enumerable.Range(0, meshCount).Select(_ => new MeshData(true)).ToArray());

        public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, Mesh mesh, MeshUpdateFlags flags = MeshUpdateFlags.Default) =>
            ApplyAndDisposeWritableMeshData(data, new[] { mesh }, flags);

        public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, List<Mesh> meshes, MeshUpdateFlags flags = MeshUpdateFlags.Default) =>
            ApplyAndDisposeWritableMeshData(data, meshes.ToArray(), flags);

        public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, Mesh[] meshes, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            if (data.Length != meshes.Length) throw new ArgumentException("Mesh data array length and mesh array length must match.");
            for (var i = 0; i < meshes.Length; i++) data[i].ApplyTo(meshes[i], flags);
            data.Dispose();
        }
    }
}
