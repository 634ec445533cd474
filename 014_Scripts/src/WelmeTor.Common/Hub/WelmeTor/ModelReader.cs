/*
 * Loads a model scene made of a manifest, a binary geometry file, a SQLite material database and a
 * folder of texture files. The files come either from a downloaded zip stream, extracted under the
 * client's persistent data path, or from a directory that is already extracted. Both constructors
 * read manifest.json to fix the scene directory and the scene name. Read then fills a new
 * ModelScene in three background steps, one after another: texture bytes, then geometry and
 * fragments, then materials.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using SQLite;
using WelmeTor.Common.IMF;

namespace WelmeTor.Common.Hub.WelmeTor
{
    /// <summary>
    /// Shape of manifest.json. Only Guid and FileName are read here: Guid names the extraction
    /// folder and FileName becomes the scene name.
    /// </summary>
    public class ModelManifest
    {
        public string CreatedTime;
        public string FileName;
        public string Guid;
        public string Version;
    }

    /// <summary>
    /// Unified model reader to load from zip or directory
    /// </summary>
    public class ModelReader
    {
        public readonly string SceneDirPath;
        public readonly string SceneName;

        /// <summary>
        /// Reads manifest.json straight from the archive and checks its Guid with ResolveSceneDir
        /// before anything is extracted. Then it unzips the whole archive into that folder, so Read
        /// later works on files on disk.
        /// </summary>
        public ModelReader(WelmeTorHubClient client, Stream data)
        {
            ZipFile zipFile = new ZipFile(data);

            ModelManifest manifest = JsonConvert.DeserializeObject<ModelManifest>(zipFile.ReadEntryAsString("manifest.json"));

            SceneDirPath = ResolveSceneDir(client.PersistentDataPath, manifest.Guid);
            SceneName = manifest.FileName;

            zipFile.Unzip(SceneDirPath);
        }

        /// <summary>
        /// Uses scenePath as given, with no check, and expects manifest.json and the other scene
        /// files to be there already.
        /// </summary>
        public ModelReader(string scenePath)
        {
            SceneDirPath = scenePath;

            ModelManifest manifest =
                JsonConvert.DeserializeObject<ModelManifest>(
                    File.ReadAllText(Path.Combine(scenePath, "manifest.json")));

            SceneName = manifest.FileName;
        }

        /// <summary>
        /// Accepts the folder only if its full path lies strictly inside basePath, compared without
        /// regard to case; a null or empty basePath means the current directory. For base /data,
        /// guid "abc" gives /data/abc and passes, while ".." gives / and "" gives /data itself, so
        /// both throw. The combined path is returned, not the full one.
        /// </summary>
        private static string ResolveSceneDir(string basePath, string guid)
        {
            string sceneDir = Path.Combine(basePath, guid);
            // Trailing separators are trimmed and exactly one is appended, so a sibling such as
            // /database cannot pass the prefix test against /data/.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string sceneFull = Path.GetFullPath(sceneDir);

            if (!sceneFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase) || sceneFull.Length <= baseFull.Length)
            {
                throw new InvalidDataException($"Invalid model identifier in manifest: {guid}");
            }

            return sceneDir;
        }

        /// <summary>
        /// Each step runs on the thread pool and is awaited before the next one starts, so only one
        /// step writes to the scene's lists and dictionaries at a time.
        /// </summary>
        public async UniTask<ModelScene> Read()
        {
            var scene = new ModelScene(SceneName);

            await Task.Run(() => { ReadAllTextureBytes(scene); });

            await Task.Run(() =>
            {
                ParseGeometry(scene, File.ReadAllBytes(Path.Combine(SceneDirPath, "geometry.vrc")));
            });

            await Task.Run(() => { ParseMaterials(scene); });

            return scene;
        }

        /// <summary>
        /// Layout of geometry.vrc: an Int32 mesh count. Each mesh has a name string, a sub-mesh
        /// count, then for each sub-mesh a material ID, a triangle count and three Int32 indices
        /// per triangle. Then come a vertex count with eight floats per vertex (position, normal,
        /// UV) and a fragment count, where each fragment has a database ID and 16 matrix floats.
        /// </summary>
        private void ParseGeometry(ModelScene scene, byte[] data)
        {
            using MemoryStream stream = new(data);
            using BinaryReader reader = new(stream);
            int meshCount = reader.ReadInt32();
            Logger.Log($"[ModelReader] Mesh Count: {meshCount}");
            for (int meshId = 0; meshId < meshCount; meshId++)
            {
                // ReadString
                reader.ReadUTF8String();

                int subMeshCount = reader.ReadInt32();
                MeshGeometry[] subMeshes = new MeshGeometry[subMeshCount];
                GeometryMetadata[] geometryMetadatas = new GeometryMetadata[subMeshCount];
                int[] materialIds = new int[subMeshCount];

                for (var subMeshId = 0; subMeshId < subMeshCount; subMeshId++)
                {
                    subMeshes[subMeshId] = new MeshGeometry();
                    materialIds[subMeshId] = reader.ReadInt32();

                    int triangleCount = reader.ReadInt32();

                    for (int triangleId = 0; triangleId < triangleCount; triangleId++)
                    {
                        subMeshes[subMeshId].Indices.Add(reader.ReadInt32());
                        subMeshes[subMeshId].Indices.Add(reader.ReadInt32());
                        subMeshes[subMeshId].Indices.Add(reader.ReadInt32());
                    }

                    // PackId equals the index this sub-mesh will get in scene.Geometries, and
                    // ModelScene.GetGeometry relies on that; EntityId is always 0 here.
                    geometryMetadatas[subMeshId] = new GeometryMetadata
                    {
                        EntityId = 0, PackId = scene.Geometries.Count + subMeshId, PrimitiveCount = triangleCount
                    };
                }

                int vertCount = reader.ReadInt32();
                Vec3[] vertices = new Vec3[vertCount];
                Vec3[] normals = new Vec3[vertCount];
                Vec2[] uvs = new Vec2[vertCount];

                for (int vertId = 0; vertId < vertCount; vertId++)
                {
                    vertices[vertId] = new Vec3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    normals[vertId] = new Vec3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    uvs[vertId] = new Vec2(reader.ReadSingle(), reader.ReadSingle());
                }

                // Every sub-mesh receives all of the mesh's vertices, normals and UVs, so its
                // indices address the mesh's vertex table unchanged.
                for (int subMeshId = 0; subMeshId < subMeshCount; subMeshId++)
                {
                    subMeshes[subMeshId].Vertices.AddRange(vertices);
                    subMeshes[subMeshId].Normals.AddRange(normals);
                    subMeshes[subMeshId].UVs.AddRange(uvs);
                }

                int fragmentCount = reader.ReadInt32();
                var fragments = new List<Fragment>();

                for (int fragmentId = 0; fragmentId < fragmentCount; fragmentId++)
                {
                    int databaseId = reader.ReadInt32();
                    var transform = new Matrix4();

                    // Float j goes to [j / 4, j % 4]; for example the sixth float (j = 5) lands at
                    // [1, 1].
                    for (int j = 0; j < 16; j++)
                    {
                        transform[j / 4, j % 4] = reader.ReadSingle();
                    }

                    // One fragment is made per sub-mesh for each stored fragment. The scene lists
                    // grow only after the whole mesh is read, so their counts act as a fixed base:
                    // with 5 existing fragments and 2 sub-meshes, fragment 1, sub-mesh 0 gets ID 5
                    // + 1 * 2 + 0 = 7.
                    for (int subMeshId = 0; subMeshId < subMeshCount; subMeshId++)
                    {
                        Fragment fragment = new()
                        {
                            Id = scene.Fragments.Count + fragmentId * subMeshCount + subMeshId,
                            DatabaseId = databaseId,
                            GeometryId = scene.Geometries.Count + subMeshId,
                            MaterialId = materialIds[subMeshId],
                            Transform = new Transform(transform)
                        };

                        fragments.Add(fragment);
                    }
                }

                // Must run after both loops, because appending any earlier would shift the counts
                // used to build the IDs above.
                scene.Fragments.AddRange(fragments);
                scene.GeometryMetadata.AddRange(geometryMetadatas);
                scene.Geometries.AddRange(subMeshes);
            }
        }

        /// <summary>
        /// Reads only the top-level files of the assets folder and keys them by bare file name, the
        /// same name ModelScene.GetTexture looks up. If the folder is missing, the scene has no
        /// textures.
        /// </summary>
        private void ReadAllTextureBytes(ModelScene scene)
        {
            var texturePath = Path.Combine(SceneDirPath, "assets");
            if (!Directory.Exists(texturePath))
            {
                return;
            }

            var textureFilePaths = Directory.GetFiles(texturePath);
            foreach (var path in textureFilePaths)
            {
                byte[] bytes = File.ReadAllBytes(path);
                var fileName = new FileInfo(path).Name;
                scene.TextureBytes[fileName] = bytes;
            }
        }

        /// <summary>
        /// Row of MaterialTable in data.vrc; its Id becomes the key in scene.Materials.
        /// </summary>
        public class MaterialTable
        {
            [PrimaryKey] public int Id { get; set; }
            public string Name { get; set; }
            public string StandardData { get; set; }
            public string Data { get; set; }
        }

        private void ParseMaterials(ModelScene scene)
        {
            using var conn = new SQLiteConnection(Path.Combine(SceneDirPath, "data.vrc"), true);

            var results = conn.Query<MaterialTable>("select * from MaterialTable");
            Logger.Log(results.Count.ToString());
            foreach (var materialTable in results)
            {
                // The StandardData JSON is first read as a Material. If that throws, the same JSON
                // is read as a LegacyMaterial and converted. If both throw, the row is skipped and
                // GetMaterial returns null for its Id.
                try
                {
                    var material = JsonConvert.DeserializeObject<Material>(materialTable.StandardData);

                    scene.Materials[materialTable.Id] = material;
                }
                catch
                {
                    Logger.Log("Unable to parse into standard material, try use legacy format");

                    try
                    {
                        var legacyMaterial = JsonConvert.DeserializeObject<LegacyMaterial>(materialTable.StandardData);
                        scene.Materials[materialTable.Id] = legacyMaterial.ConvertToNewMaterial();
                    }
                    catch
                    {
                        Logger.Log("Unable to parse into legacy standard material, give up");
                    }
                }
            }
        }
    }
}
