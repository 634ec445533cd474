/*
 * Turns a zipped model package, or an already unpacked cache folder, into a ModelScene. The
 * package constructor reads manifest.json first, since its Guid names the folder under
 * SceneCaches, and checks that this folder stays inside the cache root before unpacking; the
 * legacy constructor reads the manifest from a given folder. Read then fills the scene in awaited
 * thread-pool stages: asset files, binary geometry.vrc, materials and BIM tables from the SQLite
 * file data.vrc, and finally a category tree built from the parsed properties. Table parsers log
 * and skip bad rows.
 */
using Cysharp.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using WelmeTor.Common.IMF;

namespace WelmeTor.Common.Hub.WelmeTor
{
    /// <summary>
    /// Deserialized from manifest.json; Guid names the scene's cache folder and FileName becomes
    /// SceneName.
    /// </summary>
    public class ModelManifest
    {
        public string CreatedTime;
        public string FileName;
        public string Guid;
        public string Version;
        public Source Source;
    }

    /// <summary>
    /// Manifest source entry holding a type and a version string.
    /// </summary>
    public class Source
    {
        public string Type;
        public string Version;
    }

    public class ModelReader
    {
        /// <summary>
        /// Folder from which Read loads geometry.vrc, data.vrc and the assets folder.
        /// </summary>
        public readonly string SceneDirPath;
        public readonly string SceneName;
        public readonly ModelManifest Manifest;

        // Constructor for deserializing data
        public ModelReader(WelmeTorHubClient client, Stream data)
        {
            ZipFile zip = new ZipFile(data);
            Manifest = JsonConvert.DeserializeObject<ModelManifest>(zip.ReadEntryAsString("manifest.json"));
            string cacheRoot = Path.Combine(client.PersistentDataPath, "SceneCaches");
            SceneDirPath = Path.Combine(cacheRoot, Manifest.Guid);
            // Normalizes the root to an absolute path ending in one separator so the prefix test
            // cannot match a sibling folder. Example: root /data/SceneCaches becomes
            // /data/SceneCaches/; a Guid of ../SceneCaches2 resolves to /data/SceneCaches2, which
            // would pass a test without the separator but fails this one and throws.
            string fullCacheRoot = Path.GetFullPath(cacheRoot).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // A rooted Guid also fails here, because Path.Combine returns a rooted second argument
            // unchanged.
            if (!Path.GetFullPath(SceneDirPath).StartsWith(fullCacheRoot, StringComparison.Ordinal))
            {
                throw new InvalidDataException($"Invalid model identifier in manifest: {Manifest.Guid}");
            }
            SceneName = Manifest.FileName; // Scene file name
            // Runs only after the containment check, so nothing is unpacked for a rejected
            // manifest.
            zip.Unzip(SceneDirPath);
        }

        // Constructor for legacy cache model
        public ModelReader(string scenePath)
        {
            // No containment check or unpacking here: the folder is used as given and must already
            // hold manifest.json and the files Read expects.
            SceneDirPath = scenePath;
            string manifestPath = Path.Combine(scenePath, "manifest.json");
            Manifest = JsonConvert.DeserializeObject<ModelManifest>(File.ReadAllText(manifestPath));
            SceneName = Manifest.FileName;
        }

        /// <summary>
        /// Each stage is awaited before the next starts, so stages run one after another and never
        /// touch the scene concurrently. Missing or truncated geometry.vrc and an unreadable
        /// MaterialTable throw out of Read; failures in the BIM table parsers are only logged.
        /// </summary>
        public async UniTask<ModelScene> Read()
        {
            var scene = new ModelScene(SceneName);
            await UniTask.RunOnThreadPool(() =>
            {
                ReadAllTextureBytes(scene);
            });
            // insert in sequence. sub-objects must be created before parent objects
            await UniTask.RunOnThreadPool(() =>
            {
                ParseGeometry(scene, File.ReadAllBytes(Path.Combine(SceneDirPath, "geometry.vrc")));
            });
            await UniTask.RunOnThreadPool(() =>
            {
                ParseMaterials(scene);
            });
            await UniTask.RunOnThreadPool(() =>
            {
                ParseBIMData(scene);
            });
            await UniTask.RunOnThreadPool(() =>
            {
                // Must follow ParseBIMData, which fills scene.Properties that the tree is built
                // from.
                scene.Tree = ParseSceneTree(scene.Properties);
            });
            scene.Manifest = Manifest; // Manifest is not in parallel task
            return scene;
        }

        
        /// <summary>
        /// Adds GridLineTable rows to the scene's BIM data. A failed query logs a warning and adds
        /// no grid lines; a row whose Data does not parse is logged and skipped without affecting
        /// other rows.
        /// </summary>
        void ParseGridLines(ModelScene scene, SQLiteConnection sql)
        {
            Logger.Log($"Parsing Gridlines");
            List<GridLineTable> gridLineTable = new List<GridLineTable>();
            try
            {
                // Load property table
                gridLineTable = sql.Query<GridLineTable>("select * from GridLineTable");
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Unable to load gridlineTable: {e.Message}");
                return;
            }

            // Counts rows added so far, named ones included: for rows [named A, unnamed, unnamed]
            // the unnamed ones become "1" and "2".
            int defaultName = 0;

            foreach (var g in gridLineTable)
            {
                try
                {
                    // Json.NET leaves nested objects as JObject and plain strings as string in an
                    // object dictionary, which the type checks below rely on.
                    var gridLineIMF = JsonConvert.DeserializeObject<Dictionary<string, object>>(g.Data);
                    // Accepts X/Y/Z keys in either case, uppercase first. A missing key, a
                    // non-object value or a missing component returns the default new Vec3(); a
                    // component that cannot convert to float throws and drops the row.
                    Func<string, Vec3> readVec3 = (key) =>
                    {
                        Vec3 vec3 = new Vec3();
                        if (gridLineIMF.TryGetValue(key, out object vec))
                        {
                            if (vec is JObject vecJObj)
                            {
                                if (vecJObj.TryGetValue("X", out JToken x) || vecJObj.TryGetValue("x", out x))
                                {
                                    if (vecJObj.TryGetValue("Y", out JToken y) || vecJObj.TryGetValue("y", out y))
                                    {
                                        if (vecJObj.TryGetValue("Z", out JToken z) || vecJObj.TryGetValue("z", out z))
                                        {
                                            vec3 = new(x.ToObject<float>(), y.ToObject<float>(), z.ToObject<float>());
                                        }
                                    }
                                }
                            }
                        }
                        return vec3;
                    };

                    // ExternalId is the integer key as text, e.g. row 42 gives "42".
                    var gridLine = new GridLine
                    {
                        DatabaseId = g.Id,
                        ExternalId = g.Id.ToString(),
                        Name = gridLineIMF.TryGetValue("Name", out var name) && name is string gridLineName ? gridLineName : $"{defaultName}",
                        End1 = readVec3("End1"),
                        End2 = readVec3("End2"),
                        Type = BimDataType.GridLine
                    };
                    scene.AddOrUpdateBIMData(gridLine);
                    defaultName++;
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"Unable to parse {g.Data} into gridline: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Shares one connection to data.vrc among the four parsers and closes it on return. Each
        /// parser catches its own query failure, so one missing table does not stop the others.
        /// </summary>
        private void ParseBIMData(ModelScene scene)
        {
            string dataFilePath = Path.Combine(SceneDirPath, "data.vrc");
            using SQLiteConnection sql = new SQLiteConnection(dataFilePath, true);
            ParseGridLines(scene, sql);
            ParseProperties(scene, sql);
            ParseViewports(scene, sql);
            ParseBackendData(scene, sql);
        }

        /// <summary>
        /// Builds the tree: id 0 Scene Root, id 1 named SceneName, then one node per distinct
        /// category under it and one leaf per property under its category, with ids in creation
        /// order. Leaves pass the property key where structural nodes pass -1; null or empty
        /// categories share one Uncategorized node.
        /// </summary>
        private SceneTree ParseSceneTree(Dictionary<int, Properties> properties)
        {
            int id = 0;
            var root = new Node(null, id, "Scene Root", -1, true, false);
            id++;
            var modelRoot = new Node(root, id, SceneName, -1, true, false);
            id++;

            // category of the properties
            var categoryToPropertyHolder = new Dictionary<string, Node>();
            // Example in enumeration order {5: Walls/W1, 7: no category/X, 9: Walls/W2}: Walls
            // gets id 2, W1 3, Uncategorized 4, X 5, W2 6. With no properties only ids 0 and 1
            // exist.
            foreach (var prop in properties)
            {
                var category = prop.Value.Category; // category of the properties
                if (string.IsNullOrEmpty(category))
                {
                    category = "Uncategorized";
                }
                if (!categoryToPropertyHolder.TryGetValue(category, out Node categoryNode))
                {
                    categoryNode = new Node(modelRoot, id, category, -1, true, false);
                    id++;
                    categoryToPropertyHolder[category] = categoryNode;
                }
                new Node(categoryNode, id, prop.Value.Name, prop.Key, true, false);
                id++;
            }
            return new SceneTree(root);
        }

        /// <summary>
        /// Fills scene.Properties keyed by row Id, the same key the tree leaves carry. A failed
        /// query adds nothing; a row whose Parameters fail to parse is logged and skipped.
        /// </summary>
        void ParseProperties(ModelScene scene, SQLiteConnection sql)
        {
            Logger.Log($"Parsing Properties");
            List<PropertyTable> beamPropTable = new List<PropertyTable>();
            try
            {
                // Load property table
                beamPropTable = sql.Query<PropertyTable>("select * from PropertyTable");
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Unable to load property table: {e.Message}");
                return;
            }

            foreach (var pt in beamPropTable)
            {
                try
                {
                    // Currently the parse method will load all data as string        
                    var dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(pt.Parameters);
                    var properties = new Properties
                    {
                        Category = pt.Category,
                        Name = pt.Name,
                        DatabaseId = pt.Id,
                        ExternalId = pt.ResourceId
                    };
                    
                    // Parameters is a two-level object: {"Dimensions":{"Width":"200"}} gives
                    // PropValues["Dimensions"]["Width"] = "200".
                    foreach (var d in dict)
                    {
                        properties.PropValues[d.Key] = d.Value;
                    }

                    scene.Properties[properties.DatabaseId] = properties;
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"Unable to parse into property: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Stores each row's BackendData, wrapped in BackendData, under its GUID. Rows with null or
        /// empty GUID are skipped silently, a later row with the same GUID replaces the earlier
        /// one, and a wrapper failure logs the full exception.
        /// </summary>
        void ParseBackendData(ModelScene scene, SQLiteConnection sql)
        {
            Logger.Log($"Parsing BackendData");
            List<BackendTable> backendDataTable = new List<BackendTable>();
            try
            {
                // Load backendData table
                backendDataTable = sql.Query<BackendTable>("select * from BackendTable");
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Unable to load backendData table: {e.Message}");
                return;
            }

            foreach (var bt in backendDataTable)
            {
                if (bt != null && !string.IsNullOrEmpty(bt.GUID))
                {
                    try
                    {
                        scene.BackendDB[bt.GUID] = new BackendData(bt.BackendData);
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning($"Unable to get backend data for {bt.GUID}. {e}");
                    }                    
                }
            }
        }

        /// <summary>
        /// Fills scene.Views keyed by row Id; the name comes from the Data JSON, defaulting to
        /// "View", not from the Name column.
        /// </summary>
        void ParseViewports(ModelScene scene, SQLiteConnection sql)
        {
            Logger.Log($"Parsing Viewports");
            List<ViewportTable> viewportDataTable = new List<ViewportTable>();
            try
            {
                // Load viewport table
                viewportDataTable = sql.Query<ViewportTable>("select * from ViewportTable");
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Unable to load viewport table: {e.Message}");
                return;
            }

            foreach (var bt in viewportDataTable)
            {
                try
                {
                    var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(bt.Data);
                    Func<string, Vec3> readVec3 = (key) =>
                    {
                        Vec3 vec3 = new Vec3();
                        if (dict.TryGetValue(key, out object vec))
                        {
                            if (vec is JObject vecJObj)
                            {
                                if (vecJObj.TryGetValue("X", out JToken x) || vecJObj.TryGetValue("x", out x))
                                {
                                    if (vecJObj.TryGetValue("Y", out JToken y) || vecJObj.TryGetValue("y", out y))
                                    {
                                        if (vecJObj.TryGetValue("Z", out JToken z) || vecJObj.TryGetValue("z", out z))
                                        {
                                            vec3 = new(x.ToObject<float>(), y.ToObject<float>(), z.ToObject<float>());
                                        }
                                    }
                                }
                            }
                        }
                        return vec3;
                    };

                    // Viewport is the tuple (position, forward, up); absent vectors become the
                    // default Vec3 instead of failing the row.
                    var view = new View()
                    {
                        DatabaseId = bt.Id,
                        Name = dict.TryGetValue("Name", out var name) && name is string viewName ? viewName : "View",
                        BoundingBox = new BoundingBox
                        {
                            MAX = readVec3("BoundingBoxMax"),
                            MIN = readVec3("BoundingBoxMin"),
                        },
                        Viewport = (readVec3("WorldPosition"), readVec3("ForwardDirection"), readVec3("UpDirection"))
                    };
                    // Read only when present as a JSON array. Each entry needs Direction and
                    // Location arrays of at least three numbers; otherwise indexing throws and the
                    // row-level catch drops the whole view.
                    if (dict.TryGetValue("ClippingPlanes", out var clippingPlanes) && clippingPlanes is JArray clippingPlanesJObj)
                    {
                        view.ClippingPlanes = new List<ClippingPlane>();
                        foreach (var cp in clippingPlanesJObj)
                        {
                            view.ClippingPlanes.Add(new ClippingPlane()
                            {
                                Direction = new float[] { cp["Direction"][0].ToObject<float>(), cp["Direction"][1].ToObject<float>(), cp["Direction"][2].ToObject<float>() },
                                Location = new float[] { cp["Location"][0].ToObject<float>(), cp["Location"][1].ToObject<float>(), cp["Location"][2].ToObject<float>() },
                            });
                        }
                    }

                    scene.Views[view.DatabaseId] = view;
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"Unable to parse into view: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Decodes geometry.vrc with BinaryReader, which reads little-endian int32 and float32
        /// values. Layout: mesh count; per mesh a name and a submesh count; per submesh a material
        /// id and a triangle count followed by three int32 indices per triangle; then a vertex
        /// count with eight floats per vertex (position, normal, UV); then an instance count with
        /// an int32 id and sixteen floats per instance. Truncated data throws EndOfStreamException.
        /// </summary>
        void ParseGeometry(ModelScene scene, byte[] data)
        {
            using var ms = new MemoryStream(data);
            using var reader = new BinaryReader(ms);

            int meshCount = reader.ReadInt32();
            Logger.Log($"[ModelReader] Mesh Count: {meshCount}");
            for (int i = 0; i < meshCount; i++)
            {
                /* SceneDBMesh */
                var meshName = reader.ReadUTF8String();

                int submeshCount = reader.ReadInt32();
                var geometries = new MeshGeometry[submeshCount];
                var metadatas = new GeometryMetadata[submeshCount];
                int[] materialIds = new int[submeshCount];
                
                for (int j = 0; j < submeshCount; j++)
                {
                    geometries[j] = new MeshGeometry();

                    /* SubMesh */
                    materialIds[j] = reader.ReadInt32();
                    int indexCount = reader.ReadInt32();
                    // indexCount counts triangles, not indices: a value of 4 reads 12 ints and
                    // records PrimitiveCount 4.
                    for (int k = 0; k < indexCount; k++)
                    {
                        geometries[j].Indices.Add(reader.ReadInt32());
                        geometries[j].Indices.Add(reader.ReadInt32());
                        geometries[j].Indices.Add(reader.ReadInt32());
                    }

                    // PackId is the index this geometry will get when the mesh's geometries are
                    // appended after the mesh is read; with 3 geometries already present,
                    // submeshes 0 and 1 get 3 and 4.
                    metadatas[j] = new GeometryMetadata
                    {
                        EntityId = 0,
                        PackId = scene.Geometries.Count + j,
                        PrimitiveCount = indexCount
                    };
                }

                int vertexCount = reader.ReadInt32();
                var vertices = new Vec3[vertexCount];
                var normals = new Vec3[vertexCount];
                var UVs = new Vec2[vertexCount];

                /* SceneDBVertBuffer */
                for (int j = 0; j < vertexCount; j++)
                {
                    vertices[j] = new Vec3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    normals[j] = new Vec3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    UVs[j] = new Vec2(reader.ReadSingle(), reader.ReadSingle());
                }

                // Each submesh receives the mesh's full vertex, normal and UV arrays, so its
                // indices address the whole shared vertex list.
                for (int j = 0; j < submeshCount; j++)
                {
                    geometries[j].Vertices.AddRange(vertices);
                    geometries[j].Normals.AddRange(normals);
                    geometries[j].UVs.AddRange(UVs);
                }

                int instanceCount = reader.ReadInt32();

                var fragments = new List<Fragment>();
                /* SceneDBInstance */
                for (int j = 0; j < instanceCount; j++)
                {
                    int instanceId = reader.ReadInt32();
                    Matrix4 matrix = new Matrix4();
                    // The first index is k / 4 and the second k % 4; the sixth value, k = 5, goes
                    // to [1, 1].
                    for (int k = 0; k < 16; k++)
                    {
                        matrix[k / 4, k % 4] = reader.ReadSingle();
                    }

                    // One fragment per instance per submesh, numbered instance-major from the
                    // current fragment count: with 10 fragments already and 2 submeshes, instance
                    // 1 submesh 0 gets 10 + 1*2 + 0 = 12. GeometryId matches the submesh's PackId.
                    for (int k = 0; k < submeshCount; k++)
                    {
                        var fragment = new Fragment
                        {
                            Id = scene.Fragments.Count + j * submeshCount + k,
                            DatabaseId = instanceId,
                            GeometryId = scene.Geometries.Count + k,
                            MaterialId = materialIds[k],
                            Transform = new Transform(matrix)
                        };
                        fragments.Add(fragment);
                    }
                }
                // Appending only after the mesh is fully read keeps Fragments.Count and
                // Geometries.Count fixed while the ids above are computed.
                scene.Fragments.AddRange(fragments);
                scene.GeometryMetadata.AddRange(metadatas);
                scene.Geometries.AddRange(geometries);
            }
        }

        /// <summary>
        /// Reads each file directly inside assets, not in subfolders, fully into memory, keyed by
        /// file name with extension; without an assets folder no textures are added.
        /// </summary>
        void ReadAllTextureBytes(ModelScene scene)
        {
            string assetsDir = Path.Combine(SceneDirPath, "assets");
            if (!Directory.Exists(assetsDir))
            {
                return; // No assets directory
            }
            foreach (var assetPath in Directory.GetFiles(assetsDir))
            {
                byte[] bytes = File.ReadAllBytes(assetPath);
                string assetName = new FileInfo(assetPath).Name;
                scene.TextureBytes[assetName] = bytes;
            }
        }

        /// <summary>
        /// Opens its own connection to data.vrc, and the query is not caught, so a missing
        /// MaterialTable throws out of Read. Each row's StandardData is tried as Material; if that
        /// throws, it is tried as LegacyMaterial and converted, and if that also throws the row is
        /// logged and left out of scene.Materials.
        /// </summary>
        void ParseMaterials(ModelScene scene)
        {
            string dataFilePath = Path.Combine(SceneDirPath, "data.vrc");
            using SQLiteConnection sql = new SQLiteConnection(dataFilePath, true);

            var materials = sql.Query<MaterialTable>("select * from MaterialTable");
            Logger.Log(materials.Count.ToString());
            foreach (var mat in materials)
            {
                try
                {
                    var material = JsonConvert.DeserializeObject<Material>(mat.StandardData);
                    scene.Materials[mat.Id] = material;
                }
                catch
                {
                    Logger.Log("Unable to parse into standard material, try use legacy format");

                    try
                    {
                        var legacyMaterial = JsonConvert.DeserializeObject<LegacyMaterial>(mat.StandardData);
                        scene.Materials[mat.Id] = legacyMaterial.ConvertToNewMaterial();
                    }
                    catch
                    {
                        Logger.Log("Unable to parse into legacy standard material, give up");
                    }                    
                }
            }
        }

        /// <summary>
        /// Row shape for MaterialTable queries; Id keys scene.Materials and StandardData holds the
        /// material JSON.
        /// </summary>
        public class MaterialTable
        {
            [PrimaryKey]
            public int Id { get; set; }
            public string Name { get; set; }
            public string StandardData { get; set; }
            public string Data { get; set; }            
        }
    }
}
