// Stand-in for UnityEngine.Mesh: vertex channels, sub-meshes of indices, normals and bounds computed for real.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed partial class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Color[] m_Colors = new Color[0];
        private readonly Vector2[][] m_UVs = Enumerable.Range(0, 8).Select(_ => new Vector2[0]).ToArray();
        private List<int[]> m_Indices = new List<int[]> { new int[0] };
        private List<MeshTopology> m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };
        private List<int> m_BaseVertices = new List<int> { 0 };

        public Mesh() { name = string.Empty; }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Bounds bounds { get; set; }
        public bool isReadable => true;
        public int vertexCount => m_Vertices.Length;

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = Copy(value); RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = Copy(value); }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = Copy(value); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = Copy(value); }
        public Color32[] colors32 { get => m_Colors.Select(c => (Color32)c).ToArray(); set => m_Colors = value == null ? new Color[0] : value.Select(c => (Color)c).ToArray(); }
        public Vector2[] uv { get => GetUVArray(0); set => m_UVs[0] = Copy(value); }
        public Vector2[] uv2 { get => GetUVArray(1); set => m_UVs[1] = Copy(value); }
        public Vector2[] uv3 { get => GetUVArray(2); set => m_UVs[2] = Copy(value); }
        public Vector2[] uv4 { get => GetUVArray(3); set => m_UVs[3] = Copy(value); }
        public Vector2[] uv5 { get => GetUVArray(4); set => m_UVs[4] = Copy(value); }

        private static T[] Copy<T>(T[] value) => value == null ? new T[0] : (T[])value.Clone();
        private Vector2[] GetUVArray(int channel) => (Vector2[])m_UVs[channel].Clone();

        public int subMeshCount
        {
            get => m_Indices.Count;
            set
            {
                while (m_Indices.Count < value) { m_Indices.Add(new int[0]); m_Topologies.Add(MeshTopology.Triangles); m_BaseVertices.Add(0); }
                if (m_Indices.Count > value)
                {
                    m_Indices.RemoveRange(value, m_Indices.Count - value);
                    m_Topologies.RemoveRange(value, m_Topologies.Count - value);
                    m_BaseVertices.RemoveRange(value, m_BaseVertices.Count - value);
                }
            }
        }

        /// <summary>All sub-meshes' triangles, as one list (with their base vertex added).</summary>
        public int[] triangles
        {
            get => Enumerable.Range(0, m_Indices.Count).Where(i => m_Topologies[i] == MeshTopology.Triangles).SelectMany(i => GetTriangles(i)).ToArray();
            set { subMeshCount = 1; SetTriangles(value, 0); }
        }

        public void Clear() => Clear(true);

        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Colors = new Color[0];
            for (var i = 0; i < m_UVs.Length; i++) m_UVs[i] = new Vector2[0];
            m_Indices = new List<int[]> { new int[0] };
            m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };
            m_BaseVertices = new List<int> { 0 };
            bounds = default;
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(m_Vertices); }
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void SetNormals(Vector3[] inNormals) => normals = inNormals;
        public void GetNormals(List<Vector3> result) { result.Clear(); result.AddRange(m_Normals); }
        public void SetTangents(List<Vector4> inTangents) => tangents = inTangents.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        public void SetColors(Color[] inColors) => colors = inColors;
        public void SetColors(List<Color32> inColors) => colors32 = inColors.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => m_UVs[channel] = uvs.ToArray();
        public void SetUVs(int channel, Vector2[] uvs) => m_UVs[channel] = Copy(uvs);
        public void GetUVs(int channel, List<Vector2> result) { result.Clear(); result.AddRange(m_UVs[channel]); }

        public void SetTriangles(int[] triangles, int submesh) => SetIndices(triangles, MeshTopology.Triangles, submesh, true, 0);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds, int baseVertex = 0) => SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh, calculateBounds, baseVertex);

        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetIndices(indices, topology, submesh, true, 0);
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndices(indices.ToArray(), topology, submesh, calculateBounds, baseVertex);

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds, int baseVertex = 0)
        {
            if (submesh < 0 || submesh >= subMeshCount)
            {
                Debug.LogError(string.Format("Failed setting triangles. Submesh index is out of bounds."));
                return;
            }
            indices = indices ?? new int[0];
            if (indices.Any(i => i + baseVertex < 0 || i + baseVertex >= m_Vertices.Length))
            {
                Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                return;
            }
            m_Indices[submesh] = (int[])indices.Clone();
            m_Topologies[submesh] = topology;
            m_BaseVertices[submesh] = baseVertex;
            if (calculateBounds) RecalculateBounds();
        }

        public int[] GetTriangles(int submesh) => GetIndices(submesh);
        public void GetTriangles(List<int> triangles, int submesh) { triangles.Clear(); triangles.AddRange(GetIndices(submesh)); }
        public int[] GetIndices(int submesh) => m_Indices[submesh].Select(i => i + m_BaseVertices[submesh]).ToArray();
        public void GetIndices(List<int> indices, int submesh) { indices.Clear(); indices.AddRange(GetIndices(submesh)); }
        public MeshTopology GetTopology(int submesh) => m_Topologies[submesh];
        public uint GetIndexCount(int submesh) => (uint)m_Indices[submesh].Length;
        public uint GetIndexStart(int submesh) => (uint)m_Indices.Take(submesh).Sum(i => i.Length);
        public uint GetBaseVertex(int submesh) => (uint)m_BaseVertices[submesh];

        public SubMeshDescriptor GetSubMesh(int index)
        {
            var indices = GetIndices(index);
            var descriptor = new SubMeshDescriptor((int)GetIndexStart(index), indices.Length, m_Topologies[index]) { baseVertex = m_BaseVertices[index] };
            if (indices.Length > 0)
            {
                var first = indices.Min();
                descriptor.firstVertex = first;
                descriptor.vertexCount = indices.Max() - first + 1;
                descriptor.bounds = BoundsOf(indices.Distinct().Select(i => m_Vertices[i]));
            }
            return descriptor;
        }

        /// <summary>Sets a sub-mesh from a range of the whole index buffer (the sub-meshes' indices in order).</summary>
        public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            var all = m_Indices.SelectMany(i => i).ToArray();
            SetSubMeshFromBuffer(index, desc, all, flags);
        }

        internal void SetSubMeshFromBuffer(int index, SubMeshDescriptor desc, int[] buffer, MeshUpdateFlags flags)
        {
            if (index >= subMeshCount) subMeshCount = index + 1;
            var range = new int[desc.indexCount];
            Array.Copy(buffer, desc.indexStart, range, 0, desc.indexCount);
            m_Indices[index] = range;
            m_Topologies[index] = desc.topology;
            m_BaseVertices[index] = desc.baseVertex;
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) RecalculateBounds();
        }

        public void RecalculateBounds() => bounds = BoundsOf(m_Vertices);

        private static Bounds BoundsOf(IEnumerable<Vector3> points)
        {
            var any = false;
            Vector3 min = default, max = default;
            foreach (var p in points)
            {
                if (!any) { min = max = p; any = true; continue; }
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            var b = new Bounds();
            if (any) b.SetMinMax(min, max);
            return b;
        }

        /// <summary>Each vertex gets the normalized sum of the (area-weighted) normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[m_Vertices.Length];
            for (var s = 0; s < subMeshCount; s++)
            {
                if (m_Topologies[s] != MeshTopology.Triangles) continue;
                var t = GetIndices(s);
                for (var i = 0; i + 2 < t.Length; i += 3)
                {
                    var n = Vector3.Cross(m_Vertices[t[i + 1]] - m_Vertices[t[i]], m_Vertices[t[i + 2]] - m_Vertices[t[i]]);
                    sums[t[i]] += n;
                    sums[t[i + 1]] += n;
                    sums[t[i + 2]] += n;
                }
            }
            m_Normals = sums.Select(n => n.normalized).ToArray();
        }

        public void RecalculateTangents()
        {
            m_Tangents = m_Normals.Select(n =>
            {
                var t = Vector3.Cross(n, Math.Abs(n.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
                return new Vector4(t.x, t.y, t.z, 1f);
            }).ToArray();
        }

        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void Optimize() { }
        public void OptimizeIndexBuffers() { }
        public void OptimizeReorderVertexBuffer() { }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var subs = new List<int[]>();
            foreach (var c in combine)
            {
                var offset = verts.Count;
                var m = useMatrices ? c.transform : Matrix4x4.identity;
                verts.AddRange(c.mesh.m_Vertices.Select(v => m.MultiplyPoint3x4(v)));
                norms.AddRange(c.mesh.m_Normals.Length == c.mesh.m_Vertices.Length ? c.mesh.m_Normals.Select(n => m.MultiplyVector(n).normalized) : c.mesh.m_Vertices.Select(_ => Vector3.zero));
                uvs.AddRange(c.mesh.m_UVs[0].Length == c.mesh.m_Vertices.Length ? c.mesh.m_UVs[0] : c.mesh.m_Vertices.Select(_ => Vector2.zero));
                subs.Add(c.mesh.GetIndices(c.subMeshIndex).Select(i => i + offset).ToArray());
            }
            Clear();
            if (verts.Count > 65535) indexFormat = IndexFormat.UInt32;
            vertices = verts.ToArray();
            normals = norms.ToArray();
            uv = uvs.ToArray();
            if (mergeSubMeshes) { subMeshCount = 1; SetTriangles(subs.SelectMany(s => s).ToArray(), 0); }
            else { subMeshCount = subs.Count; for (var i = 0; i < subs.Count; i++) SetTriangles(subs[i], i); }
        }

        internal override Object CloneObject()
        {
            var copy = (Mesh)base.CloneObject();
            copy.m_Indices = m_Indices.Select(i => (int[])i.Clone()).ToList();
            copy.m_Topologies = m_Topologies.ToList();
            copy.m_BaseVertices = m_BaseVertices.ToList();
            var uvField = typeof(Mesh).GetField(nameof(m_UVs), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            uvField.SetValue(copy, m_UVs.Select(u => (Vector2[])u.Clone()).ToArray());
            return copy;
        }

        internal Vector3[] VerticesRaw => m_Vertices;
        internal Vector3[] NormalsRaw => m_Normals;
        internal Vector2[] UVsRaw(int channel) => m_UVs[channel];
    }
}
