using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Resources.Geometry;
using WelmeTor.Json;

namespace WelmeTor.Format.Cli
{
    /// <summary>
    /// Converts a Wavefront .obj file (and the .mtl libraries it names) into a WelmeTor project:
    /// one mesh and one layer per group/object, polygons triangulated, faces sorted by material.
    /// </summary>
    class ObjConverter
    {
        private readonly bool _flipYZ;
        private readonly float _scale;

        private readonly List<float[]> _positions = new List<float[]>();
        private readonly List<float[]> _normals = new List<float[]>();
        private readonly List<float[]> _uvs = new List<float[]>();
        private readonly Dictionary<string, int> _materialIds = new Dictionary<string, int>();
        private readonly List<Material> _materials = new List<Material>();
        private readonly Dictionary<string, string> _textures = new Dictionary<string, string>();

        private readonly Document _document = new Document();
        private readonly Dictionary<string, Layer> _layers = new Dictionary<string, Layer>();
        private Mesh _mesh;
        private Dictionary<string, int> _vertexIndices;
        private string _groupName;
        private int _materialId;

        public ObjConverter(bool flipYZ, float scale)
        {
            _flipYZ = flipYZ;
            _scale = scale;
        }

        public bool Convert(string inputFile, string outputDir)
        {
            var objDirectory = Path.GetDirectoryName(Path.GetFullPath(inputFile));
            StartGroup("default");

            foreach (var rawLine in File.ReadLines(inputFile))
            {
                var tokens = Split(rawLine);
                if (tokens.Length == 0)
                    continue;

                var rest = RestOfLine(rawLine, tokens[0]);
                switch (tokens[0])
                {
                    case "v":
                        _positions.Add(Floats(tokens, 3));
                        break;
                    case "vn":
                        _normals.Add(Floats(tokens, 3));
                        break;
                    case "vt":
                        _uvs.Add(Floats(tokens, 2));
                        break;
                    case "f":
                        AddFace(tokens);
                        break;
                    case "g":
                    case "o":
                        StartGroup(rest.Length > 0 ? rest : "default");
                        break;
                    case "usemtl":
                        _materialId = MaterialId(rest);
                        break;
                    case "mtllib":
                        foreach (var library in tokens.Skip(1))
                            ReadMaterialLibrary(Path.Combine(objDirectory, library));
                        break;
                }
            }
            EndGroup();

            if (_document.Meshes.Count == 0)
            {
                Console.Error.WriteLine("No faces found in " + inputFile);
                return false;
            }
            if (_normals.Count == 0)
                _document.RecalculateNormals();

            var error = WelmeTor.NewObj(Path.GetFileNameWithoutExtension(inputFile), new DirectoryInfo(outputDir), out var welmetor);
            if (error != null)
            {
                Console.Error.WriteLine(error.ToString());
                return false;
            }

            foreach (var material in _materials)
            {
                material.Source = welmetor.Manifest.Source;
                material.GetStandardData(material.Id);
                error = error ?? welmetor.AddMaterial(material);
            }
            foreach (var texture in _textures)
                error = error ?? welmetor.AddAsset(texture.Key, texture.Value);
            foreach (var layer in _layers.Values)
                error = error ?? welmetor.AddLayer(layer);
            error = error ?? welmetor.AddGeometry(_document);
            welmetor.Close();

            if (error != null)
            {
                Console.Error.WriteLine(error.ToString());
                return false;
            }
            Console.WriteLine($"Converted {_document.Meshes.Count} meshes and {_materials.Count} materials into {outputDir}");
            return true;
        }

        private void StartGroup(string name)
        {
            EndGroup();
            _groupName = name;
            _mesh = new Mesh { Category = name };
            _vertexIndices = new Dictionary<string, int>();
        }

        private void EndGroup()
        {
            if (_mesh == null || _mesh.FacesByMaterial.Count == 0)
                return;

            var meshIndex = _document.Meshes.Count;
            _document.Meshes.Add(_mesh);
            _mesh.Instances.Add(new MeshInstance(meshIndex + 1, Transform.Identity));

            if (!_layers.TryGetValue(_groupName, out var layer))
                _layers[_groupName] = layer = new Layer(_groupName, true);
            layer.AddMeshInstance(meshIndex, 0);
            _mesh = null;
        }

        private void AddFace(string[] tokens)
        {
            var corners = tokens.Skip(1).Select(AddVertex).ToList();
            if (_materialId == 0)
                _materialId = MaterialId("default");
            if (!_mesh.FacesByMaterial.TryGetValue(_materialId, out var faces))
                _mesh.FacesByMaterial[_materialId] = faces = new List<Face>();

            // Fan triangulation of the polygon.
            for (var i = 1; i + 1 < corners.Count; i++)
                faces.Add(new Face(corners[0], corners[i], corners[i + 1]));
        }

        // A face corner "v", "v/vt", "v//vn" or "v/vt/vn"; each distinct corner becomes one mesh vertex.
        private int AddVertex(string corner)
        {
            if (_vertexIndices.TryGetValue(corner, out var index))
                return index;

            var parts = corner.Split('/');
            var vertex = new Vertex();
            var p = _positions[Index(parts[0], _positions.Count)];
            vertex.SetPosition(p[0] * _scale, (_flipYZ ? p[2] : p[1]) * _scale, (_flipYZ ? p[1] : p[2]) * _scale);
            if (parts.Length > 1 && parts[1].Length > 0)
            {
                var uv = _uvs[Index(parts[1], _uvs.Count)];
                vertex.SetUV(uv[0], uv[1]);
            }
            if (parts.Length > 2 && parts[2].Length > 0)
            {
                var n = _normals[Index(parts[2], _normals.Count)];
                vertex.SetNormal(n[0], _flipYZ ? n[2] : n[1], _flipYZ ? n[1] : n[2]);
            }

            index = _mesh.Vertices.Count;
            _mesh.Vertices.Add(vertex);
            _vertexIndices[corner] = index;
            return index;
        }

        // OBJ indices start at 1; negative ones count back from the last element read.
        private static int Index(string value, int count)
        {
            var index = int.Parse(value, CultureInfo.InvariantCulture);
            return index < 0 ? count + index : index - 1;
        }

        private int MaterialId(string name)
        {
            if (_materialIds.TryGetValue(name, out var id))
                return id;

            // A material that no .mtl defines gets the default white one, once.
            return NewMaterial(name).Id;
        }

        private Material NewMaterial(string name)
        {
            var data = new JsonObject();
            data["DiffuseColor"] = Color(new[] { "", "1", "1", "1" });
            data["SpecularColor"] = Color(new[] { "", "0", "0", "0" });
            data["AlphaScale"] = new JsonValue(1f);
            data["Textures"] = new JsonObject();

            var material = new Material { Id = _materials.Count + 1, Name = name, Data = data };
            _materials.Add(material);
            _materialIds[name] = material.Id;
            return material;
        }

        private void ReadMaterialLibrary(string path)
        {
            if (!File.Exists(path))
            {
                Console.Error.WriteLine("Material library not found: " + path);
                return;
            }

            var directory = Path.GetDirectoryName(path);
            JsonObject data = null;
            foreach (var rawLine in File.ReadLines(path))
            {
                var tokens = Split(rawLine);
                if (tokens.Length == 0)
                    continue;

                var rest = RestOfLine(rawLine, tokens[0]);
                if (tokens[0] == "newmtl")
                {
                    data = NewMaterial(rest).Data;
                    continue;
                }
                if (data == null)
                    continue;

                switch (tokens[0])
                {
                    case "Kd":
                        data["DiffuseColor"] = Color(tokens);
                        break;
                    case "Ks":
                        data["SpecularColor"] = Color(tokens);
                        break;
                    case "d":
                        data["AlphaScale"] = new JsonValue(Floats(tokens, 1)[0]);
                        break;
                    case "Tr":
                        data["AlphaScale"] = new JsonValue(1 - Floats(tokens, 1)[0]);
                        break;
                    case "map_Kd":
                        AddTexture(data, "Kd_Diffuse", tokens, directory);
                        break;
                    case "map_bump":
                    case "map_Bump":
                    case "bump":
                        AddTexture(data, "bump_Bump", tokens, directory);
                        break;
                    case "map_d":
                        AddTexture(data, "d_Alpha", tokens, directory);
                        break;
                }
            }
        }

        // "map_Kd [-s u v w] [-o u v w] [-bm mult] [other options] file"; the texture file goes into the project's assets.
        private void AddTexture(JsonObject data, string map, string[] tokens, string directory)
        {
            var texture = new JsonObject();
            var i = 1;
            while (i < tokens.Length - 1 && tokens[i].StartsWith("-"))
            {
                var option = tokens[i++];
                var values = new JsonArray();
                while (i < tokens.Length - 1 && values.Count < 3 && float.TryParse(tokens[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                {
                    values.Add(new JsonValue(value));
                    i++;
                }
                if (values.Count == 0 && i < tokens.Length - 1)
                    i++; // an option with a word value, such as "-clamp on"

                if (option == "-s" || option == "-o")
                {
                    while (values.Count < 3)
                        values.Add(new JsonValue(option == "-s" ? 1f : 0f));
                    texture[option == "-s" ? "Scale" : "OriginOffset"] = values;
                }
                else if (option == "-bm" && values.Count > 0)
                    texture["BumpMultiplier"] = values[0];
            }

            var file = string.Join(" ", tokens.Skip(i));
            var path = Path.Combine(directory, file);
            var name = Path.GetFileName(file);
            texture["Filename"] = new JsonValue(name);
            if (!texture.ContainsKey("BumpMultiplier"))
                texture["BumpMultiplier"] = new JsonValue(1f);
            data["Textures"][map] = texture;

            if (File.Exists(path))
                _textures[name] = path;
            else
                Console.Error.WriteLine("Texture not found: " + path);
        }

        private static JsonArray Color(string[] tokens)
        {
            var rgb = Floats(tokens, 3);
            return new JsonArray { new JsonValue(rgb[0]), new JsonValue(rgb[1]), new JsonValue(rgb[2]) };
        }

        private static float[] Floats(string[] tokens, int count)
        {
            var values = new float[count];
            for (var i = 0; i < count && i + 1 < tokens.Length; i++)
                values[i] = float.Parse(tokens[i + 1], CultureInfo.InvariantCulture);
            return values;
        }

        private static string[] Split(string line)
        {
            var hash = line.IndexOf('#');
            if (hash >= 0)
                line = line.Substring(0, hash);
            return line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string RestOfLine(string line, string keyword)
        {
            var hash = line.IndexOf('#');
            if (hash >= 0)
                line = line.Substring(0, hash);
            return line.Trim().Substring(keyword.Length).Trim();
        }
    }
}
