/*
 * Builds a flat ribbon mesh along a fixed polyline of map points and textures it so the material
 * repeats along the line's length. Start creates the mesh object and hooks the map's position and
 * zoom events. OnChangePosition rebuilds all vertices, UVs and texture tiling from the current
 * world positions of the points. Update rebuilds when size no longer matches the thickness of the
 * last build.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/DottedLineExample")]
    public class DottedLineExample : MonoBehaviour
    {
        public Material material;
        public float size = 10;
        public Vector2 uvScale = new Vector2(2, 1);

        private Vector2[] line;
        private MeshFilter mf;
        private MeshRenderer mr;
        private Mesh mesh;
        /// <summary>
        /// Holds the size used in the last rebuild, so Update can detect inspector edits.
        /// </summary>
        private float thickness;

        private void OnChangePosition()
        {
            thickness = size;

            float distance = 0;
            Vector3 prev = Vector3.zero;
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<Vector3> normals = new List<Vector3>();
            List<int> triangles = new List<int>();

            List<Vector3> vector3s = new List<Vector3>();

            for (int i = 0; i < line.Length; i++)
            {
                Vector3 pos = OnlineMapsTileSetControl.instance.GetWorldPosition(line[i]);

                vector3s.Add(pos);

                // Each pair of consecutive points gets its own quad of four vertices that are not
                // shared with neighbouring segments.
                if (i > 0)
                {
                    float a = MapGeometry.HeadingRadians(prev, pos, 90);
                    // Offset lies in the XZ plane with length size, so the ribbon's full width is
                    // twice size.
                    Vector3 offset = new Vector3(Mathf.Cos(a) * size, 0, Mathf.Sin(a) * size);

                    int ind = vertices.Count;

                    vertices.Add(prev + offset);
                    vertices.Add(prev - offset);
                    vertices.Add(pos + offset);
                    vertices.Add(pos - offset);

                    normals.Add(Vector3.up);
                    normals.Add(Vector3.up);
                    normals.Add(Vector3.up);
                    normals.Add(Vector3.up);

                    // Two triangles, (0,3,1) and (0,2,3), cover the quad.
                    triangles.Add(ind);
                    triangles.Add(ind + 3);
                    triangles.Add(ind + 1);
                    triangles.Add(ind);
                    triangles.Add(ind + 2);
                    triangles.Add(ind + 3);

                    distance += (prev - pos).magnitude;
                }

                prev = pos;
            }

            float dashUV = 0;

            // UVs follow the vertex order per segment; u is the cumulative length over the total,
            // so segments of lengths 3 and 1 get u values 0, 0.75 and 1.
            for (int i = 1; i < vector3s.Count; i++)
            {
                float d = (vector3s[i] - vector3s[i - 1]).magnitude;

                uv.Add(new Vector2(dashUV / distance, 0));
                uv.Add(new Vector2(dashUV / distance, 1));
                dashUV += d;
                uv.Add(new Vector2(dashUV / distance, 0));
                uv.Add(new Vector2(dashUV / distance, 1));
            }

            mesh.vertices = vertices.ToArray();
            mesh.normals = normals.ToArray();
            mesh.uv = uv.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateBounds();

            // The texture repeats distance / size times, multiplied by uvScale; with distance 40,
            // size 10 and uvScale.x 2, that is 8 repeats.
            Vector2 mainTextureScale = new Vector2(distance / size, 1);
            mainTextureScale.Scale(uvScale);
            // Reading mr.material gives this renderer its own material instance, so the shared
            // material asset keeps its scale.
            mr.material.mainTextureScale = mainTextureScale;
        }

        private void Start()
        {
            GameObject go = new GameObject("Dotted Line");
            mf = go.AddComponent<MeshFilter>();
            mr = go.AddComponent<MeshRenderer>();
            mesh = mf.sharedMesh = new Mesh();
            mesh.name = "Dotted Line";
            mesh.MarkDynamic();
            mr.sharedMaterial = material;

            line = new []
            {
                Vector2.zero,
                new Vector2(3, 0),
                new Vector2(3, 3),
                new Vector2(4, 4),
                new Vector2(1, 6)
            };
            OnlineMaps.instance.OnChangePosition += OnChangePosition;
            OnlineMaps.instance.OnChangeZoom += OnChangePosition;
            // No event has fired yet, so the first build runs here.
            OnChangePosition();
        }

        private void Update()
        {
            if (Math.Abs(size - thickness) > float.Epsilon)
            {
                OnChangePosition();
            }
        }
    }
}
