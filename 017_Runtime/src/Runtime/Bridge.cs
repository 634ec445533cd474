/*
 * Wraps a native model handle and turns what it exposes into Unity data: geometry is streamed from
 * a binary file whose path the native side reports, while properties and materials arrive as JSON
 * and textures as encoded image bytes. Open must succeed before any other call, and Dispose closes
 * the handle. Properties, textures and materials are cached in dictionaries after their first
 * read, so repeated lookups do not go back to the native side. Materials are built through the
 * material importer held in the import settings. The texture cache starts with a black and a white
 * 1x1 texture that can be looked up by name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using WelmeTor.UnityApp.Common;

namespace WelmeTor.UnityApp.Bridge
{
    public class Bridge : IDisposable
    {

        /// <summary>
        /// Handle returned by BridgeNative.CsOpen; every native call on this instance passes it
        /// back.
        /// </summary>
        readonly int _handle;
        public readonly ModelImportSettings modelImportSettings;
        /// <summary>
        /// Stays null until a ReadGeometry enumeration has run to its end.
        /// </summary>
        private BridgeModelInfo _modelInfo;
        /// <summary>
        /// Keyed by the material id from the materials JSON, the same key used for _materials.
        /// </summary>
        private readonly Dictionary<int, BridgeMaterial> _materialInfos = new Dictionary<int, BridgeMaterial>();
        private readonly Dictionary<int, Material> _materials = new Dictionary<int, Material>();
        private readonly Dictionary<int, BridgePropertyInfo> _propertyInfos = new Dictionary<int, BridgePropertyInfo>();
        /// <summary>
        /// Keyed by texture name; entries whose names start with "internal:" are built in code and
        /// never requested from the native side.
        /// </summary>
        private readonly Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();

        private Bridge(int handle, ModelImportSettings modelImportSettings)
        {
            _handle = handle;
            this.modelImportSettings = modelImportSettings;
            _modelInfo = null;
            // The "internal:" prefix keeps these two entries out of native lookups in
            // TryReadTexture.
            Texture2D black = new Texture2D(1, 1) { name = "internal:Black1X1" };
            black.SetPixel(0, 0, Color.black); black.Apply();
            _textures.Add(black.name, black);
            Texture2D white = new Texture2D(1, 1) { name = "internal:White1X1" };
            white.SetPixel(0, 0, Color.white); white.Apply();
            _textures.Add(white.name, white);
        }

        public Texture2D TextureBlack1X1 { get => _textures["internal:Black1X1"]; }
        public Texture2D TextureWhite1X1 { get => _textures["internal:White1X1"]; }

        public void Dispose()
        {
            _propertyInfos?.Clear();
            BridgeNative.Close(_handle);
        }

        public BridgeModelInfo GetModelInfo()
        {
            // Logs but still returns null, so callers must handle a null result when geometry has
            // not been fully enumerated.
            if (_modelInfo == null)
            {
                Debug.LogError("Model info is empty. Run ReadGeometry first to query the model info.");
            }
            return _modelInfo;
        }

        public static Bridge Open(string path, ModelImportSettings modelImportSettings)
        {
            // The path is made absolute before it goes to the native Open.
            string dllPath = Path.GetFullPath(path);

            int handle = BridgeNative.CsOpen(dllPath);
            // A negative handle means the native side could not open the model, so no Bridge is
            // created and the caller gets null.
            if (handle < 0)
            {
                return null;
            }
            return new Bridge(handle, modelImportSettings);
        }

        public int ReadGeometryCount()
        {
            string bridgeGeometryPath = BridgeNative.CsReadGeometryPath(_handle);
            // Returns -1 when the native side reports a path that does not exist; the first Int32
            // of the file is the mesh count that ReadGeometry loops over.
            if (!File.Exists(bridgeGeometryPath)) return -1;
            using (System.IO.FileStream fs = File.OpenRead(bridgeGeometryPath))
            using (BinaryReader br = new BinaryReader(fs))
            {
                return br.ReadInt32();
            }
        }

        /// <summary>
        /// Lazy iterator: nothing is read until the caller enumerates, the file stays open for the
        /// whole enumeration, and each mesh group is yielded as soon as its bytes are read.
        /// </summary>
        public IEnumerable<BridgeMeshGroup> ReadGeometry()
        {
            var modelInfo = new BridgeModelInfo();
            string bridgeGeometryPath = BridgeNative.CsReadGeometryPath(_handle);
            if (!File.Exists(bridgeGeometryPath)) yield break;
            using (System.IO.FileStream fs = File.OpenRead(bridgeGeometryPath))
            using (BinaryReader br = new BinaryReader(fs))
            {
                int meshes = br.ReadInt32();
                modelInfo.meshesCount = meshes;
                for (int j = 0; j < meshes; j++)
                {

                    BridgeMesh bridgeMesh = new BridgeMesh() { MeshId = j };

                    // The mesh name is not used, but it must still be read to move the stream to
                    // the submesh count.
                    SerializationHelper.ReadUTF8String(br);

                    int subMeshes = br.ReadInt32();
                    bridgeMesh.SubMeshTriangles = new List<int>[subMeshes];
                    bridgeMesh.SubMeshMaterialIds = new int[subMeshes];
                    for (int k = 0; k < subMeshes; k++)
                    {
                        int subMeshMaterialId = br.ReadInt32();
                        bridgeMesh.SubMeshMaterialIds[k] = subMeshMaterialId;

                        int subMeshVerticesCount = br.ReadInt32();
                        var subMeshTriangles = new List<int>();
                        // Each counted entry reads three indices, so a count of 2 leaves six ints
                        // in the submesh list.
                        for (int t = 0; t < subMeshVerticesCount; t++)
                        {
                            subMeshTriangles.Add(br.ReadInt32());
                            subMeshTriangles.Add(br.ReadInt32());
                            subMeshTriangles.Add(br.ReadInt32());
                        }
                        bridgeMesh.SubMeshTriangles[k] = subMeshTriangles;
                    }

                    int meshVerticesCount = br.ReadInt32();
                    // The lists are created at full length so the loop below can assign by index.
                    bridgeMesh.Vertices = Enumerable.ToList(new Vector3[meshVerticesCount]);
                    bridgeMesh.Normals = Enumerable.ToList(new Vector3[meshVerticesCount]);
                    bridgeMesh.UV = Enumerable.ToList(new Vector2[meshVerticesCount]);
                    for (int k = 0; k < meshVerticesCount; k++)
                    {
                        // Each vertex takes eight floats in this order: position xyz, normal xyz,
                        // then uv.
                        bridgeMesh.Vertices[k] = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                        bridgeMesh.Normals[k] = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                        bridgeMesh.UV[k] = new Vector2(br.ReadSingle(), br.ReadSingle());
                    }

                    int meshInstancesCount = br.ReadInt32();

                    modelInfo.meshInstancesCount += meshInstancesCount;
                    modelInfo.meshVerticesCount += meshVerticesCount;
                    modelInfo.meshTrianglesCount += bridgeMesh.SubMeshTriangles.Sum(t => t.Count) / 3;
                    modelInfo.totalVerticesCount += meshVerticesCount * meshInstancesCount;
                    modelInfo.totalTrianglesCount += (bridgeMesh.SubMeshTriangles.Sum(t => t.Count) / 3) * meshInstancesCount;
                    if (meshVerticesCount > modelInfo.biggestMeshVerticesCount)
                    {
                        modelInfo.biggestMeshVerticesCount = meshVerticesCount;
                    }
                    if (meshInstancesCount > modelInfo.biggestMeshInstancesCount)
                    {
                        modelInfo.biggestMeshInstancesCount = meshInstancesCount;
                    }

                    BridgeMeshInstance[] bridgeMeshInstances = new BridgeMeshInstance[meshInstancesCount];
                    for (int k = 0; k < meshInstancesCount; k++)
                    {
                        // MeshId comes from the loop position, while InstanceId is read from the
                        // file.
                        bridgeMeshInstances[k] = new BridgeMeshInstance() { MeshId = j, InstanceId = br.ReadInt32() };
                        Matrix4x4 m = new Matrix4x4();
                        for (int t = 0; t < 16; t++)
                        {
                            // The 16 floats fill the matrix row by row: t = 6 goes to row 1,
                            // column 2.
                            m[t / 4, t % 4] = br.ReadSingle();
                        }
                        bridgeMeshInstances[k].Matrix = m;
                    }

                    yield return new BridgeMeshGroup()
                    {
                        Mesh = bridgeMesh,
                        MeshInstances = Enumerable.ToList(bridgeMeshInstances)
                    };
                }
                // Assigned only after the last mesh is read, so an enumeration stopped early
                // leaves the previous value in place.
                _modelInfo = modelInfo;
            }
        }

        public Dictionary<int, BridgePropertyInfo> ReadPropertyInfos()
        {
            // The JSON is fetched only while the cache is empty, so a model with no properties
            // asks the native side again on every call.
            if (_propertyInfos.Count == 0)
            {
                string propertyJson = BridgeNative.CsReadPropertiesJson(_handle);
                var propertyInfos = JsonConvert.DeserializeObject<BridgePropertyInfo[]>(propertyJson);

                foreach (var propertyInfo in propertyInfos)
                {
                    // If two entries share an id, the later one replaces the earlier.
                    _propertyInfos[propertyInfo.id] = propertyInfo;
                }
            }
            return _propertyInfos;
        }

        public BridgePropertyInfo ReadPropertyInfo(int id)
        {
            TryReadPropertyInfo(id, out var propertyInfo);
            return propertyInfo;
        }

        public bool TryReadPropertyInfo(int id, out BridgePropertyInfo bridgePropertyInfo)
        {
            // Loads the property cache on first use, so this can be called without calling
            // ReadPropertyInfos first.
            ReadPropertyInfos();
            return _propertyInfos.TryGetValue(id, out bridgePropertyInfo);
        }

        public Dictionary<string, Texture2D> ReadTextures()
        {
            // ReadMaterials runs first, so the material importer, which gets this bridge in its
            // context, can add textures before the cache is returned.
            ReadMaterials();
            return _textures;
        }

        public byte[] ReadTextureRaw(string name)
        {
            TryReadTextureRaw(name, out var data);
            return data;
        }

        public bool TryReadTextureRaw(string name, out byte[] data)
        {
            // An empty or null name fails at once, without a native call.
            if (string.IsNullOrEmpty(name))
            {
                data = null;
                return false;
            }
            data = BridgeNative.CsReadTexture(_handle, name);
            // A zero-length result counts as failure, just like null.
            if (data == null || data.Length == 0)
            {
                return false;
            }
            return true;
        }

        public Texture2D ReadTexture(string name)
        {
            TryReadTexture(name, out Texture2D texture);
            return texture;
        }

        public bool TryReadTexture(string name, out Texture2D texture)
        {
            texture = null;
            // The cache is checked first, so built-in, replaced and already loaded textures never
            // go back to the native side.
            if (_textures.ContainsKey(name))
            {
                texture = _textures[name];
                return true;
            }
            if (name.StartsWith("internal:"))
            {
                return false;
            }
            var data = ReadTextureRaw(name);
            if (data == null || data.Length == 0)
            {
                return false;
            }
            // LoadImage replaces the 1x1 placeholder size with the decoded image's size; caching
            // the result under its name makes the next lookup a cache hit.
            texture = new Texture2D(1, 1) { name = name };
            texture.LoadImage(data);
            texture.Apply();
            _textures[name] = texture;
            return true;
        }

        public void SetOrReplaceTexture(string name, Texture2D texture)
        {
            // A null texture is ignored, so this can add or overwrite an entry but never remove
            // one.
            if (texture != null)
            {
                _textures[name] = texture;
            }
        }

        public Dictionary<int, Material> ReadMaterials(bool reload = false)
        {
            // Returns the cache unless reload is set; with reload both material dictionaries are
            // rebuilt from the native JSON.
            if (_materials.Count > 0 && !reload)
            {
                return _materials;
            }

            _materials.Clear();
            _materialInfos.Clear();

            var context = new MaterialImporterContext() { bridge = this };
            // OnInit runs once before any material is parsed, and OnFinish runs once after the
            // loop.
            modelImportSettings.materialImporter.OnInit(context);

            string materialsJson = BridgeNative.CsReadMaterialsJson(_handle);
            var materialJsons = JsonConvert.DeserializeObject<BridgeMaterialJson[]>(materialsJson);
            for (int i = 0; i < materialJsons.Length; i++)
            {
                BridgeMaterialJson materialJson = materialJsons[i];
                // Null entries in the JSON array are skipped and get no material or info.
                if (materialJson == null) continue;
                // Only letters and digits of the JSON name are kept; "Oak Wood #2" with id 7
                // becomes "OakWood2_7" below.
                string rawMaterialName = string.Concat(materialJson.name.Where(char.IsLetterOrDigit).ToArray());
                var materialInfo = modelImportSettings.materialImporter.Parse(this, materialJson);
                if (materialInfo != null)
                {
                    materialInfo.MaterialId = materialJson.id;
                    materialInfo.Name = $"{rawMaterialName}_{materialInfo.MaterialId}";
                    _materialInfos[materialInfo.MaterialId] = materialInfo;
                    context.materialInfo = materialInfo;
                    context.materialJson = materialJson;
                    // The importer reports its result through this callback. A null result becomes
                    // a fallback copy when useFallbackMaterial is set and stays null otherwise.
                    // Because "as Material" is used, an object that is not a Material is stored as
                    // null. The callback captures this loop pass's own materialInfo and
                    // materialJson, so a later call still targets the right id.
                    context.importedAsset = (UnityEngine.Object m) =>
                    {
                        if (m == null)
                        {
                            if (modelImportSettings.useFallbackMaterial)
                            {
                                var fm = new UnityEngine.Material(modelImportSettings.materialImporter.GetFallbackMaterialTemplate()) { name = $"{materialInfo.Name}_Fallback" };
                                m = fm;
                            }
                        }
                        else
                        {
                            m.name = materialInfo.Name;
                        }
                        _materials[materialJson.id] = m as Material;
                    };
                    modelImportSettings.materialImporter.Import(context);
                }
                else
                {
                    // When Parse returns null, a fallback info is recorded, and the stored
                    // material is null unless useFallbackMaterial is set.
                    materialInfo = new BridgeMaterial(materialJson.id, $"{rawMaterialName}_Fallback");
                    _materialInfos[materialInfo.MaterialId] = materialInfo;
                    Material fallbackMaterial = null;
                    if (modelImportSettings.useFallbackMaterial)
                    {
                        var fm = new UnityEngine.Material(modelImportSettings.materialImporter.GetFallbackMaterialTemplate()) { name = materialInfo.Name };
                        fallbackMaterial = fm;
                    }
                    _materials[materialJson.id] = fallbackMaterial;
                }
            }

            // Clearing the per-material fields and installing a no-op callback means OnFinish sees
            // no current material and cannot overwrite a stored one through importedAsset.
            context.materialInfo = null;
            context.materialJson = null;
            context.importedAsset = (UnityEngine.Object o) => { };
            modelImportSettings.materialImporter.OnFinish(context);

            return _materials;
        }

        public Material ReadMaterial(int id)
        {
            TryReadMaterial(id, out Material material);
            return material;
        }

        public bool TryReadMaterial(int id, out Material material)
        {
            // Reads only the cache and does not call ReadMaterials, so it fails until materials
            // have been loaded.
            return _materials.TryGetValue(id, out material);
        }

        public void SetOrReplaceMaterial(int id, Material material)
        {
            if (material != null)
            {
                _materials[id] = material;
            }
        }

        public BridgeMaterial ReadMaterialInfo(int id)
        {
            TryReadMaterialInfo(id, out var material);
            return material;
        }

        public bool TryReadMaterialInfo(int id, out BridgeMaterial material)
        {
            // Like TryReadMaterial, this finds entries only after ReadMaterials has filled the
            // cache.
            return _materialInfos.TryGetValue(id, out material);
        }
    }
}
