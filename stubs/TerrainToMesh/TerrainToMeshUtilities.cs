// Stand-in for Terrain To Mesh's utilities: the render pipeline in use, a grass quad, and combining a hierarchy's
// meshes into one mesh per material.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace AmazingAssets.TerrainToMesh
{
    public static class TerrainToMeshUtilities
    {
        public enum RenderPipeline { BuiltInDefault, Universal, HighDefinition }

        public static RenderPipeline GetCurrentRenderPipeline()
        {
            RenderPipelineAsset asset = GraphicsSettings.renderPipelineAsset;
            if (asset == null) return RenderPipeline.BuiltInDefault;
            return asset.GetType().Name.Contains("HD") ? RenderPipeline.HighDefinition : RenderPipeline.Universal;
        }

        /// <summary>A vertical quad of the height, standing on its base, for grass cards.</summary>
        public static Mesh CreateGrassMesh(float height)
        {
            Mesh mesh = new Mesh { name = "Grass" };
            mesh.vertices = new[] { new Vector3(-0.5f, 0, 0), new Vector3(0.5f, 0, 0), new Vector3(0.5f, height, 0), new Vector3(-0.5f, height, 0) };
            mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
            mesh.colors = new[] { Color.white, Color.white, Color.white, Color.white };
            mesh.normals = new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
            mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            return mesh;
        }

        /// <summary>Combines the meshes under root drawn with the material into meshes in root's space, split where the index format's vertex limit is reached.</summary>
        public static Mesh[] CombineGameObjects(GameObject root, Material material, string name, string suffix, IndexFormat indexFormat)
        {
            int limit = indexFormat == IndexFormat.UInt16 ? 65535 : int.MaxValue;
            List<Mesh> result = new List<Mesh>();
            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<Color> colors = new List<Color>();
            List<int> triangles = new List<int>();
            Matrix4x4 toRoot = root.transform.worldToLocalMatrix;

            void Flush()
            {
                if (vertices.Count == 0) return;
                Mesh mesh = new Mesh { name = name + " " + suffix + " " + result.Count, indexFormat = indexFormat };
                mesh.SetVertices(vertices);
                mesh.SetNormals(normals);
                mesh.SetUVs(0, uvs);
                mesh.SetColors(colors);
                mesh.SetTriangles(triangles, 0);
                result.Add(mesh);
                vertices.Clear(); normals.Clear(); uvs.Clear(); colors.Clear(); triangles.Clear();
            }

            foreach (MeshFilter filter in root.GetComponentsInChildren<MeshFilter>())
            {
                MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
                Mesh source = filter.sharedMesh;
                if (source == null || renderer == null || renderer.sharedMaterial != material) continue;
                if (vertices.Count + source.vertexCount > limit) Flush();
                Matrix4x4 m = toRoot * filter.transform.localToWorldMatrix;
                int start = vertices.Count;
                Vector3[] v = source.vertices, n = source.normals;
                Vector2[] uv = source.uv;
                Color[] c = source.colors;
                for (int i = 0; i < v.Length; i++)
                {
                    vertices.Add(m.MultiplyPoint3x4(v[i]));
                    normals.Add(i < n.Length ? m.MultiplyVector(n[i]).normalized : Vector3.up);
                    uvs.Add(i < uv.Length ? uv[i] : Vector2.zero);
                    colors.Add(i < c.Length ? c[i] : Color.white);
                }
                foreach (int t in source.triangles) triangles.Add(start + t);
            }
            Flush();
            return result.ToArray();
        }
    }
}
