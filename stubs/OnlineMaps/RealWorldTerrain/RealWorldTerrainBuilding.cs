// Stand-in for Real World Terrain's building component (absent from the repository): a building's outline (base
// vertices), height and roof, from which Generate makes its mesh (walls as quads along the outline, a flat roof).
using System.Collections.Generic;
using UnityEngine;

namespace SylaRa.RealWorldTerrain
{
    public partial class RealWorldTerrainBuilding : MonoBehaviour
    {
        public Vector3[] baseVertices;
        public float baseHeight = 10;
        public float startHeight;

        public void Generate()
        {
            if (baseVertices == null || baseVertices.Length < 3) return;
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            for (int i = 0; i < baseVertices.Length; i++)
            {
                Vector3 a = baseVertices[i], b = baseVertices[(i + 1) % baseVertices.Length];
                int s = vertices.Count;
                vertices.Add(a + Vector3.up * startHeight);
                vertices.Add(b + Vector3.up * startHeight);
                vertices.Add(b + Vector3.up * baseHeight);
                vertices.Add(a + Vector3.up * baseHeight);
                triangles.AddRange(new[] { s, s + 2, s + 1, s, s + 3, s + 2 });
            }
            List<Vector2> roof = new List<Vector2>();
            int r = vertices.Count;
            foreach (Vector3 v in baseVertices) { roof.Add(new Vector2(v.x, v.z)); vertices.Add(v + Vector3.up * baseHeight); }
            foreach (int index in GeoUtils.EarClipTriangulate(roof)) triangles.Add(r + index);
            MeshFilter filter = GetComponent<MeshFilter>() ?? gameObject.AddComponent<MeshFilter>();
            Mesh mesh = new Mesh { name = name };
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            filter.sharedMesh = mesh;
        }
    }
}
