using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using AmazingAssets.TerrainToMesh.Example;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// 005's Terrain To Mesh examples: the part makes a terrain (hills on a 33 x 33 heightmap of 100 x 20 x 100, one
    /// terrain layer, a grass and a detail-mesh prototype with instances, two trees) and the scene holds the example's
    /// component (--example=ExportMesh, ExportMeshAndSplatmap, ExportMeshAndBasemapByPositionIndex, ExportTrees,
    /// ExportGrass, ExportDetailMesh) given that terrain. After its Start the part writes what the example exported into
    /// --out=DIR (default ./TerrainToMesh): each mesh as an OBJ file and the textures of its material as PNG files; it
    /// lists the objects the example placed (trees, rocks) with their places.
    /// </summary>
    public class TerrainToMeshPart : IPart
    {
        private string _out;
        private GameObject _example;

        public string Name => "TerrainToMesh";

        public void Start(string[] args)
        {
            var name = Program.Arg(args, "--example") ?? "ExportMesh";
            _out = Path.GetFullPath(Program.Arg(args, "--out") ?? "TerrainToMesh");
            var type = typeof(ExportMesh).Assembly.GetTypes().FirstOrDefault(t => t.Namespace == typeof(ExportMesh).Namespace && t.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("No Terrain To Mesh example " + name + "; examples: " +
                    string.Join(", ", typeof(ExportMesh).Assembly.GetTypes().Where(t => t.Namespace == typeof(ExportMesh).Namespace && typeof(MonoBehaviour).IsAssignableFrom(t)).Select(t => t.Name).OrderBy(n => n)));
            _example = new GameObject(type.Name, typeof(MeshFilter), typeof(MeshRenderer));
            _example.SetActive(false);
            var component = _example.AddComponent(type);
            type.GetField("terrainData").SetValue(component, CreateTerrain());
            type.GetField("createFallbackTextures")?.SetValue(component, true);
            type.GetField("vertexCountHorizontal").SetValue(component, 33);
            type.GetField("vertexCountVertical").SetValue(component, 33);
            _example.SetActive(true);
        }

        public bool Update(int frame)
        {
            if (frame < 2) return false;
            Directory.CreateDirectory(_out);
            foreach (var filter in _example.GetComponentsInChildren<MeshFilter>(true).Where(f => f.sharedMesh != null).GroupBy(f => f.sharedMesh).Select(g => g.First()))
            {
                var file = Path.Combine(_out, Safe(_example.name + (filter.gameObject == _example ? "" : "_" + filter.name)) + ".obj");
                if (File.Exists(file)) continue;
                WriteObj(filter.sharedMesh, file);
                Console.WriteLine("Mesh {0}: {1} vertices, {2} triangles, bounds {3}", file, filter.sharedMesh.vertexCount, filter.sharedMesh.triangles.Length / 3, filter.sharedMesh.bounds);
            }
            var material = _example.GetComponent<Renderer>().sharedMaterial;
            foreach (var property in material?.GetTexturePropertyNames() ?? new string[0])
            {
                if (!(material.GetTexture(property) is Texture2D texture)) continue;
                var file = Path.Combine(_out, Safe(_example.name + property) + ".png");
                File.WriteAllBytes(file, texture.EncodeToPNG());
                Console.WriteLine("Texture {0} ({1}): {2}x{3}", file, texture.name, texture.width, texture.height);
            }
            Console.WriteLine("Children: {0}", _example.transform.childCount);
            foreach (Transform child in _example.transform)
                Console.WriteLine("  {0} at {1}, scale {2}", child.name, child.localPosition, child.localScale);
            return true;
        }

        /// <summary>The terrain the examples export: hills, one layer, grass and detail-mesh instances, two trees.</summary>
        public static TerrainData CreateTerrain()
        {
            var data = new TerrainData { name = "Hills", heightmapResolution = 33, size = new Vector3(100, 20, 100) };
            var heights = new float[33, 33];
            for (var y = 0; y < 33; y++)
                for (var x = 0; x < 33; x++)
                    heights[y, x] = 0.5f + 0.25f * Mathf.Sin(x / 32f * Mathf.PI * 2f) * Mathf.Cos(y / 32f * Mathf.PI);
            data.SetHeights(0, 0, heights);
            var ground = new Texture2D(4, 4) { name = "Ground" };
            ground.SetPixels(Enumerable.Repeat(new Color(0.35f, 0.5f, 0.2f), 16).ToArray());
            ground.Apply();
            data.terrainLayers = new[] { new TerrainLayer { diffuseTexture = ground, tileSize = new Vector2(10, 10) } };
            var grass = new Texture2D(4, 4) { name = "Grass" };
            var rock = Placeholder("Rock (prefab)", PrimitiveType.Cube);
            data.SetDetailResolution(16, 16);
            data.detailPrototypes = new[] { new DetailPrototype { prototypeTexture = grass }, new DetailPrototype { prototype = rock, usePrototypeMesh = true, prototypeTexture = grass } };
            var counts = new int[16, 16];
            counts[4, 4] = 3;
            counts[10, 12] = 2;
            data.SetDetailLayer(0, 0, 0, counts);
            data.SetDetailLayer(0, 0, 1, counts);
            var tree = Placeholder("Tree (prefab)", PrimitiveType.Cylinder);
            data.treePrototypes = new[] { new TreePrototype { prefab = tree } };
            data.treeInstances = new[]
            {
                new TreeInstance { position = new Vector3(0.25f, 0, 0.5f), widthScale = 1, heightScale = 2 },
                new TreeInstance { position = new Vector3(0.75f, 0, 0.25f), widthScale = 1.5f, heightScale = 1.5f },
            };
            return data;
        }

        /// <summary>A tree or rock prefab's placeholder: active, with a blank mesh.</summary>
        private static GameObject Placeholder(string name, PrimitiveType shape)
        {
            var prefab = GameObject.CreatePrimitive(shape);
            prefab.name = name;
            return prefab;
        }

        private static string Safe(string name) => string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == ' ' ? '_' : c));

        /// <summary>Writes the mesh as a Wavefront OBJ file: positions, normals, texture coordinates, faces.</summary>
        public static void WriteObj(Mesh mesh, string file)
        {
            var text = new StringBuilder();
            var ci = CultureInfo.InvariantCulture;
            foreach (var v in mesh.vertices) text.AppendLine(string.Format(ci, "v {0} {1} {2}", v.x, v.y, v.z));
            foreach (var n in mesh.normals) text.AppendLine(string.Format(ci, "vn {0} {1} {2}", n.x, n.y, n.z));
            foreach (var uv in mesh.uv) text.AppendLine(string.Format(ci, "vt {0} {1}", uv.x, uv.y));
            var t = mesh.triangles;
            var face = mesh.normals.Length > 0 && mesh.uv.Length > 0 ? "f {0}/{0}/{0} {1}/{1}/{1} {2}/{2}/{2}" : "f {0} {1} {2}";
            for (var i = 0; i < t.Length; i += 3)
                text.AppendLine(string.Format(face, t[i] + 1, t[i + 1] + 1, t[i + 2] + 1));
            File.WriteAllText(file, text.ToString());
        }
    }
}
