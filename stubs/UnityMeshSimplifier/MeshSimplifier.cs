// Stand-in for UnityMeshSimplifier's MeshSimplifier: reduces a mesh to about quality x its vertex count by vertex
// clustering (vertices in one cell of a grid over the bounds merge at their mean; triangles that collapse go).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityMeshSimplifier
{
    public class MeshSimplifier
    {
        private readonly List<int[]> m_SubMeshes = new List<int[]>();
        public Vector3[] Vertices { get; set; } = new Vector3[0];

        public void AddSubMeshTriangles(int[] triangles) => m_SubMeshes.Add(triangles);

        public int[] GetSubMeshTriangles(int subMeshIndex) => m_SubMeshes[subMeshIndex];

        public void SimplifyMesh(float quality)
        {
            quality = Mathf.Clamp01(quality);
            var vertices = Vertices;
            if (vertices.Length < 4 || quality >= 1f) return;
            var min = vertices[0]; var max = vertices[0];
            foreach (var v in vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            var size = max - min;
            var target = Math.Max(4, (int)(vertices.Length * quality));
            var perAxis = Math.Max(1, (int)Math.Ceiling(Math.Pow(target, 1.0 / 3.0)));
            var cell = Mathf.Max(Mathf.Max(size.x, size.y), size.z) / perAxis;
            if (cell <= 0f) return;
            var cells = new Dictionary<(int, int, int), int>();
            var remap = new int[vertices.Length];
            var sums = new List<Vector3>();
            var counts = new List<int>();
            for (var i = 0; i < vertices.Length; i++)
            {
                var d = vertices[i] - min;
                var key = ((int)(d.x / cell), (int)(d.y / cell), (int)(d.z / cell));
                if (!cells.TryGetValue(key, out var index))
                {
                    index = sums.Count;
                    cells[key] = index;
                    sums.Add(Vector3.zero);
                    counts.Add(0);
                }
                sums[index] += vertices[i];
                counts[index]++;
                remap[i] = index;
            }
            var merged = new Vector3[sums.Count];
            for (var i = 0; i < merged.Length; i++) merged[i] = sums[i] / counts[i];
            for (var s = 0; s < m_SubMeshes.Count; s++)
            {
                var source = m_SubMeshes[s];
                var kept = new List<int>(source.Length);
                for (var t = 0; t + 2 < source.Length; t += 3)
                {
                    int a = remap[source[t]], b = remap[source[t + 1]], c = remap[source[t + 2]];
                    if (a == b || b == c || a == c) continue;
                    kept.Add(a); kept.Add(b); kept.Add(c);
                }
                m_SubMeshes[s] = kept.ToArray();
            }
            Vertices = merged;
        }
    }
}
