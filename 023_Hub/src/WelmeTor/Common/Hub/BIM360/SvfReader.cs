/*
 * Downloads and decodes a model package held as a zip: the constructor reads manifest.json from
 * it, and Read fetches the property database, fragment list, geometry metadata, materials,
 * textures and numbered geometry packs through the hub client. Each result is cached as a file
 * under a per-model folder, so later calls with forceReload false reuse it. Read runs the
 * downloads as thread-pool tasks in two waves, the second fetching packs ten at a time while the
 * scene tree is built. The remaining methods parse binary pack-file entries into fragments,
 * meshes, lines, points and metadata, and the material JSON into IMF materials.
 */
using Cysharp.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using ZipFile = ICSharpCode.SharpZipLib.Zip.ZipFile;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using WelmeTor.Common.HTTP;
using WelmeTor.Common.Hub.BIM360.SvfInternal;
using WelmeTor.Common.IMF;
using WelmeTor.FileStream;
using Material = WelmeTor.Common.IMF.Material;

namespace WelmeTor.Common.Hub.BIM360
{
    /// <summary>
    /// SVF reader using SharpZipLib.
    /// Read http://extract.autodesk.io/design/SVF_Format_Specification.pdf for more details.
    /// </summary>
    public class SvfReader
    {
        /// <summary>
        /// Hub client used for every network request and for SceneCachesDataPath, the root under
        /// which the per-model cache folder is placed.
        /// </summary>
        readonly BIM360HubClient _client;

        /// <summary>
        /// Zip opened over the bytes given to the constructor; manifest.json and metadata.json are
        /// read from it on demand, so it must stay open for the reader's lifetime.
        /// </summary>
        readonly ZipFile _zipFile;

        /// <summary>
        /// The SVF base uri
        /// </summary>        
        public readonly string BaseUri;

        /// <summary>
        /// The encoded base urn
        /// </summary>
        public readonly string BaseUrn;

        /// <summary>
        /// The GUID of the selected master view.
        /// </summary>
        public readonly string SvfGuid;

        /// <summary>
        /// Total geometry packs count.
        /// </summary>        
        public readonly int GeometryPackCount;

        /// <summary>
        /// The parsed manifest.
        /// </summary> 
        public readonly SvfManifest Manifest;

        /// <summary>
        /// The cache data path.
        /// </summary>
        public readonly string SceneDirPath;

        /// <summary>
        /// Builds the cache folder, opens the zip and parses the manifest. The cache folder name is
        /// the SHA-1 hex of BaseUrn followed by BaseUri, so each urn and uri pair gets its own
        /// folder. GeometryPackCount counts only manifest assets of pack-file type whose uri ends
        /// in ".pf"; those packs are later fetched by index from 0 to GeometryPackCount - 1.
        /// </summary>
        public SvfReader(string baseUrn, string baseUri, byte[] bytes, BIM360HubClient client, string svfGuid = null)
        {
            _client = client;
            BaseUrn = baseUrn;
            BaseUri = baseUri;
            SvfGuid = svfGuid;
            // client must be set first because the cache root comes from it; a null client throws
            // here.
            SceneDirPath = Path.Combine(_client.SceneCachesDataPath, HashString(BaseUrn + BaseUri));

            if (!Directory.Exists(SceneDirPath))
            {
                Directory.CreateDirectory(SceneDirPath);
            }

            // The zip is read from memory, so bytes must hold the complete archive; a truncated or
            // non-zip buffer makes the ZipFile constructor throw.
            _zipFile = new ZipFile(new MemoryStream(bytes));

            var manifestJsonString = _zipFile.ReadEntryAsString("manifest.json");
            // A copy of manifest.json is written to the cache folder next to the downloaded
            // assets.
            File.WriteAllText(Path.Combine(SceneDirPath, "manifest.json"), manifestJsonString);

            Manifest = JsonConvert.DeserializeObject<SvfManifest>(manifestJsonString);
            // Counts only pack files; fragment lists, metadata and materials have other types and
            // are excluded. Read adds this count to its progress total.
            GeometryPackCount = Manifest.Assets.Count(asset => asset.Type == "Autodesk.CloudPlatform.PackFile" && asset.Uri.EndsWith(".pf"));
        }

        /// <summary>
        /// Turns a string into uppercase hex of its SHA-1 digest. BitConverter gives "AB-CD-..."
        /// and the dashes are removed, so the result is always 40 characters, suitable as a folder
        /// name whatever characters the urn or uri contain.
        /// </summary>
        string HashString(string str)
        {
            using var sha1 = System.Security.Cryptography.SHA1.Create();
            var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(str));
            return BitConverter.ToString(hash).Replace("-", "");
        }

        /// <summary>
        /// Find an asset in the manifest that has the specified type and/or uri
        /// </summary>
        /// <param name="type">Asset type</param>
        /// <param name="uri">Asset uri</param>
        /// <returns>Asset, or null if no such asset found</returns>
        public SvfManifestAsset FindAsset(string type, string uri)
        {
            // A null or empty type or uri acts as a wildcard, so FindAsset(type, "") returns the
            // first asset of that type whatever its uri. Uri comparison is exact, so "3.pf" does
            // not match "pack/3.pf". Returns null when nothing matches.
            return Manifest.Assets.FirstOrDefault(asset =>
                     (string.IsNullOrEmpty(type) || asset.Type == type) &&
                     (string.IsNullOrEmpty(uri) || asset.Uri == uri));
        }

        /// <summary>
        /// Only BaseUri is escaped; the relative uri is appended after a slash as given, so callers
        /// pass it in the form stored in the manifest or material data.
        /// </summary>
        public async UniTask<byte[]> GetAsset(string uri)
        {
            return await _client.GetDerivative(BaseUrn, Uri.EscapeUriString(BaseUri) + "/" + uri);
        }

        /// <summary>
        /// Reports finishedTasks divided by totalTasks, for example 3 of 12 reports 0.25. A
        /// totalTasks of zero gives infinity or NaN by float division rather than an exception.
        /// </summary>
        public void ReportProgress(IProgress<float> progress, float finishedTasks, float totalTasks)
        {
            var v = finishedTasks / totalTasks;
            progress.Report(v);
        }

        /// <summary>
        /// Entry point that fetches or reuses every asset and returns the assembled SvfScene. The
        /// first wave downloads database, fragments, geometry metadata, materials with their
        /// textures and, when no cached tree exists, the scene hierarchy and object-to-external id
        /// map. The second wave fetches geometry packs while building the scene tree. Exceptions
        /// thrown by the download methods, such as a missing fragment list, propagate out of the
        /// WhenAll calls.
        /// </summary>
        public async UniTask<SvfScene> Read(IProgress<float> progress, string name = null, bool forceReload = false)
        {
            // The folder is created again in case it was removed after the constructor ran.
            if (!Directory.Exists(SceneDirPath))
            {
                Directory.CreateDirectory(SceneDirPath);
            }
            Logger.Log($"[SvfReader] Saving to '{SceneDirPath}' [forceReload: {forceReload}]");

            // These arrays start empty and are replaced by the first-wave tasks; they are read
            // only after the first WhenAll, so no task reads another's result early.
            var fragments = new Fragment[0];
            var metadata = new GeometryMetadata[0];
            var materials = new Material[0];
            var finishedTasks = new ConcurrentValue<float>(0);
            // The fixed 5 counts the first-wave progress steps: database, fragments, geometry
            // meta, materials and textures, the materials task reporting twice. With 12 packs and
            // a cached tree, progress goes up to 17 of 17.
            var totalTasks = (float)this.GeometryPackCount + 5f;

            // When a usable sceneTree.dat exists, tree is filled from it and the hierarchy
            // download, id mapping and tree parsing are all skipped.
            var needToRebuildTree = !TryGetSceneTreeFromCache(out SceneTree tree, forceReload);
            // Two more progress steps are added for the scene hierarchy and object-to-external id
            // downloads; with 12 packs the total becomes 19. Tree parsing itself reports no
            // progress.
            if (needToRebuildTree) { totalTasks += 2f; }

            var downloads = new List<UniTask>
            {
                UniTask.RunOnThreadPool(async () =>
                {
                    await DownloadDatabase(forceReload);
                    finishedTasks.Value += 1;
                    progress.Report(finishedTasks.Value / totalTasks);
                }),
                UniTask.RunOnThreadPool(async () =>
                {
                    fragments = await DownloadFragments(forceReload);
                    finishedTasks.Value += 1;
                    progress.Report(finishedTasks.Value / totalTasks);
                }),
                UniTask.RunOnThreadPool(async () =>
                {
                    metadata = await DownloadGeometryMeta(forceReload);
                    finishedTasks.Value += 1;
                    progress.Report(finishedTasks.Value / totalTasks);
                }),
                UniTask.RunOnThreadPool(async () =>
                {
                    // Textures can only be listed after materials are parsed, so they are fetched
                    // in this same task, in sequence.
                    materials = await DownloadMaterials(forceReload);

                    // Get all textures that the materials use
                    finishedTasks.Value += 1;
                    progress.Report(finishedTasks.Value / totalTasks);

                    // Collects diffuse or alpha texture names from MainTex and bump texture names
                    // from BumpMap. Null entries, which ParseMaterials yields for unsupported
                    // definitions, are filtered out. A name used by several materials appears
                    // several times, but DownloadTexture skips files that already exist.
                    var textureUris = materials
                        .Where(x => x != null && x.MainTex != null && !string.IsNullOrEmpty(x.MainTex.TextureName))
                        .Select(x => x.MainTex.TextureName)
                        .ToList();
                    textureUris.AddRange(materials
                        .Where(x => x != null && x.BumpMap != null && !string.IsNullOrEmpty(x.BumpMap.TextureName))
                        .Select(x => x.BumpMap.TextureName)
                        .ToList());

                    await DownloadTexture(textureUris);
                    finishedTasks.Value += 1;
                    progress.Report(finishedTasks.Value / totalTasks);
                })
            };

            // sceneMeta stays null if the hierarchy task does not run or fails;
            // ParseSceneHierarchy then returns null when an id map is available.
            JObject sceneMeta = null;
            var objToExtIdMap = new Dictionary<int, string>();
            if (needToRebuildTree)
            {
                downloads.Add(UniTask.RunOnThreadPool(async () =>
                {
                    sceneMeta = await DownloadSceneMeta(forceReload);
                    finishedTasks.Value += 1;
                    progress.Report(finishedTasks.Value / totalTasks);
                }));

                downloads.Add(UniTask.RunOnThreadPool(async () =>
                {
                    // This may replace the empty dictionary with null when scene properties cannot
                    // be fetched or parsed, which later selects the database-only tree build.
                    objToExtIdMap = await GetObjIdToExtIdMap(forceReload);
                    finishedTasks.Value += 1;
                    progress.Report(finishedTasks.Value / totalTasks);
                }));
            }

            // The first wave must finish first: the tree-building step reads properties.dat
            // written by DownloadDatabase and uses sceneMeta and objToExtIdMap set by the tasks
            // above.
            await UniTask.WhenAll(downloads);

            var downloadPacks = UniTask.RunOnThreadPool(async () =>
            {
                Logger.Log("[SvfReader] Start downloading pack files.");
                int eachBatch = 10;
                // Number of batches of ten, for example 23 packs give Math.Ceiling(2.3) = 3
                // batches: 0 to 9, 10 to 19 and 20 to 22. No more than ten pack downloads run at
                // once.
                double batchCount = Math.Ceiling((float)GeometryPackCount / eachBatch);
                for (var i = 0; i < batchCount; i++)
                {
                    Logger.Log($"[SvfReader] Start downloading pack files batch {i}.");
                    // The downloads list is reused for each batch; the first-wave tasks it held
                    // have already completed at this point.
                    downloads.Clear();
                    for (var j = i * eachBatch; j < ((i + 1) * eachBatch) && j < GeometryPackCount; j++)
                    {
                        // Copies j because a for-loop variable is shared by every lambda created
                        // in the loop; without the copy, tasks could read a later j value and
                        // fetch the wrong or a nonexistent pack.
                        int idx = j;
                        downloads.Add(UniTask.RunOnThreadPool(async () =>
                        {
                            await DownloadGeometryPack(idx);
                            finishedTasks.Value += 1;
                            progress.Report(finishedTasks.Value / totalTasks);
                        }));
                    }
                    await UniTask.WhenAll(downloads);
                }
            });

            // The pack downloads and the tree build run concurrently; both must finish before the
            // scene is assembled.
            var afterDownload = new List<UniTask> { downloadPacks };
            if (needToRebuildTree)
            {
                afterDownload.Add(UniTask.RunOnThreadPool(async () =>
                {
                    var sw = new Stopwatch();
                    sw.Start();

                    // A non-null objToExtIdMap means scene properties were available, so the tree
                    // is built from the metadata hierarchy with database ids attached. If the
                    // object-to-database map comes back null, ParseSceneHierarchy itself falls
                    // back to the database-only build.
                    if (objToExtIdMap != null)
                    {
                        var idMap = await GetObjIdToDBIdMap(objToExtIdMap, forceReload);
                        tree = await ParseSceneHierarchy(name, sceneMeta, idMap);
                    }
                    else
                    {
                        tree = await ParseSceneHierarchyUseDBOnly(name);
                    }

                    sw.Stop();
                    Logger.LogWarning($"[SvfReader] Parse scene tree uses {sw.ElapsedMilliseconds} ms");

                    return;
                }));
            }

            await UniTask.WhenAll(afterDownload);

            Logger.Log("[SvfReader] Writing metadata to file.");
            // Copies metadata.json from the zip into the cache folder; any failure is ignored.
            WriteMetadataToFile();

            Logger.Log("[SvfReader] Finish downloading resources.");
            // Root transform and views are computed after all downloads; ParseAllViews and
            // ParseDefaultView each request the manifest from the client again.
            var rootTransform = ParseRootTransform();
            var views = await ParseAllViews();
            var defaultView = await ParseDefaultView();

            // tree is either the cached tree, the freshly parsed one, or null when every tree
            // build failed.
            return new SvfScene(this, fragments, metadata, materials, rootTransform, defaultView, views, name, tree);
        }

        /// <summary>
        /// Downloads each texture one after another into the cache folder, under the path produced
        /// by Utils.EncodePath, creating subfolders as needed. An existing file is never
        /// re-downloaded, even when Read was asked to reload. A null or empty response writes
        /// nothing, so that texture is retried on the next call.
        /// </summary>
        public async UniTask DownloadTexture(List<string> uris)
        {
            foreach (var uri in uris)
            {
                var encodedUri = Utils.EncodePath(uri);
                var filePath = new FileInfo(Path.Combine(SceneDirPath, encodedUri));

                if (!filePath.Exists)
                {
                    var dirInfo = filePath.Directory;
                    if (!dirInfo.Exists)
                    {
                        dirInfo.Create();
                    }

                    byte[] bits = await GetAsset(uri);
                    if (bits != null && bits.Length != 0)
                    {
                        File.WriteAllBytes(filePath.FullName, bits);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the property database derivative into properties.dat unless it is already
        /// cached. The manifest is requested from the client and saved as manifest.dat before the
        /// database child is looked up. If no property database is listed or the download is empty,
        /// only a log line is written and properties.dat stays absent, which later makes the id and
        /// database-only tree builds return empty results or null.
        /// </summary>
        public async UniTask DownloadDatabase(bool forceReload = false)
        {
            var filePath = Path.Combine(SceneDirPath, "properties.dat");

            if (File.Exists(filePath) && !forceReload)
            {
                Logger.Log("[SvfReader] Use cached properties...");
                return;
            }

            Logger.Log("[SvfReader] Downloading properties...");

            var manifest = await _client.GetManifest(BaseUrn);
            File.WriteAllText(Path.Combine(SceneDirPath, "manifest.dat"), JsonConvert.SerializeObject(manifest.Results));

            DerivativeChild dbChild = manifest.Results.FindPropertyDatabase();
            if (dbChild == null)
            {
                Logger.Log("[DownloadDatabase] FindPropertyDatabase cannot be found");
                return;
            }

            var bytes = await _client.GetDerivative(BaseUrn, dbChild.Urn);
            if (bytes == null || bytes.Length == 0)
            {
                Logger.Log("[DownloadDatabase] Data is null or data.length is 0");
                return;
            }

            File.WriteAllBytes(filePath, bytes);
        }

        /// <summary>
        /// Returns parsed fragments from fragments.dat, downloading the fragment-list asset first
        /// when it is not cached or forceReload is true. ToArray forces the lazy ParseFragments
        /// iterator to run here, on the calling task. Throws when the manifest lists no fragment
        /// list.
        /// </summary>
        public async UniTask<Fragment[]> DownloadFragments(bool forceReload = false)
        {
            var filePath = Path.Combine(SceneDirPath, "fragments.dat");

            if (File.Exists(filePath) && !forceReload)
            {
                Logger.Log("[SvfReader] Use cached fragments...");
                return ParseFragments(File.ReadAllBytes(filePath)).ToArray();
            }

            Logger.Log("[SvfReader] Downloading fragments...");
            var asset = FindAsset("Autodesk.CloudPlatform.FragmentList", "");

            if (asset == null)
            {
                throw new Exception("Fragment list not found.");
            }
            var buffer = await GetAsset(asset.Uri);

            Logger.Log("[SvfReader] Downloading fragments done");
            // The raw bytes are cached, not the parsed result, so the same parser handles both
            // paths.
            File.WriteAllBytes(filePath, buffer);

            return ParseFragments(buffer).ToArray();
        }

        /// <summary>
        /// Same cache-or-download pattern as DownloadFragments, for the geometry metadata list
        /// stored as geometryMeta.dat. Throws when the manifest lists no such asset.
        /// </summary>
        public async UniTask<GeometryMetadata[]> DownloadGeometryMeta(bool forceReload = false)
        {
            var filePath = Path.Combine(SceneDirPath, "geometryMeta.dat");

            if (File.Exists(filePath) && !forceReload)
            {
                Logger.Log("[SvfReader] Use cached geometry meta...");
                return ParseGeometryMetadata(File.ReadAllBytes(filePath)).ToArray();
            }

            Logger.Log("[SvfReader] Downloading geometry meta...");
            var asset = FindAsset("Autodesk.CloudPlatform.GeometryMetadataList", "");

            if (asset == null)
            {
                throw new Exception("Geometry metadata not found.");
            }
            var buffer = await GetAsset(asset.Uri);

            Logger.Log("[SvfReader] Downloading geometry meta done");
            File.WriteAllBytes(filePath, buffer);

            return ParseGeometryMetadata(buffer).ToArray();
        }

        /// <summary>
        /// Same cache-or-download pattern, for the material asset whose uri is exactly
        /// "Materials.json.gz", cached as materials.dat in its compressed form; ParseMaterials
        /// decompresses it on every call.
        /// </summary>
        public async UniTask<Material[]> DownloadMaterials(bool forceReload = false)
        {
            var filePath = Path.Combine(SceneDirPath, "materials.dat");

            if (File.Exists(filePath) && !forceReload)
            {
                Logger.Log("[SvfReader] use cached materials...");
                return ParseMaterials(File.ReadAllBytes(filePath)).ToArray();
            }

            Logger.Log("[SvfReader] Downloading materials...");
            var asset = FindAsset("ProteinMaterials", "Materials.json.gz");

            if (asset == null)
            {
                throw new Exception("Materials not found.");
            }

            var buffer = await GetAsset(asset.Uri);

            Logger.Log("[SvfReader] Downloading materials done");
            File.WriteAllBytes(filePath, buffer);

            return ParseMaterials(buffer).ToArray();
        }

        /// <summary>
        /// Writes pack packNumber to packN.dat, for example pack 4 to pack4.dat, where
        /// ParseGeometries(int) later reads it. Packs are only stored here, not parsed. The asset
        /// is looked up by the exact uri "N.pf" and a missing asset throws; an empty response only
        /// logs, leaves no file and so is fetched again next time.
        /// </summary>
        public async UniTask DownloadGeometryPack(int packNumber, bool forceReload = false)
        {
            var filePath = Path.Combine(SceneDirPath, $"pack{packNumber}.dat");

            if (File.Exists(filePath) && !forceReload)
            {
                Logger.Log($"[SvfReader] Use cached geometry pack {packNumber}/{GeometryPackCount - 1}...");
                return;
            }

            Logger.Log($"[SvfReader] Downloading geometry pack {packNumber}/{GeometryPackCount - 1}...");
            var asset = FindAsset("Autodesk.CloudPlatform.PackFile", $"{packNumber}.pf");

            if (asset == null)
            {
                throw new Exception($"Mesh packfile {packNumber}.pf not found.");
            }

            var bits = await GetAsset(asset.Uri);
            if (bits == null || bits.Length == 0)
            {
                Logger.LogWarning($"[SvfReader] Geometry pack {packNumber} data is null or data.length is 0");
                return;
            }

            Logger.Log($"[SvfReader] Downloading geometry pack {packNumber}/{GeometryPackCount - 1} done");
            File.WriteAllBytes(filePath, bits);
        }

        /// <summary>
        /// Returns the object hierarchy as JSON, from sceneMeta.dat when that parses to a non-null
        /// object, otherwise from the client's metadata request for SvfGuid. A corrupt cache file
        /// is logged and replaced by a new download. Returns null when SvfGuid is empty; when the
        /// request produced no object, the write throws and the catch returns null.
        /// </summary>
        public async UniTask<JObject> DownloadSceneMeta(bool forceReload = false)
        {
            var sceneTreeFileName = "sceneMeta.dat";
            var cachePath = Path.Combine(SceneDirPath, sceneTreeFileName);
            if (File.Exists(cachePath) && !forceReload)
            {
                try
                {
                    var tree = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(cachePath));
                    if (tree == null) { throw new NullReferenceException(); }
                    Logger.Log("[SvfReader] Use cached hierarchy...");
                    return tree;
                }
                catch (Exception e)
                {
                    Logger.LogWarning("[SvfReader] Cached hierarchy corrupted due to " + e.Message + ", reload...");
                }
            }

            Logger.Log("[SvfReader] Downloading scene hierarchy...");

            if (string.IsNullOrEmpty(SvfGuid))
            {
                Logger.LogWarning("[SvfReader] Failed download scene hierarchy...Svf Guid is empty");
                return null;
            }

            var hierarchy = await _client.GetMetadata(BaseUrn, SvfGuid);
            if (hierarchy?.Results == null)
            {
                Logger.LogWarning("[SvfReader] Failed download scene hierarchy..." + (hierarchy?.ErrorMessage));
            }

            try
            {
                // If Results is null but the response object exists, the text "null" is cached and
                // null returned; reading that cache later gives null, which is treated as corrupt
                // and triggers a new download.
                File.WriteAllText(Path.Combine(SceneDirPath, sceneTreeFileName), JsonConvert.SerializeObject(hierarchy.Results));
                return hierarchy.Results;
            }
            catch (Exception e)
            {
                Logger.LogWarning("[SvfReader] Failed parse scene hierarchy..." + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the scene property JSON, from sceneProperties.dat when it parses to a non-null
        /// object, otherwise from the client's properties request for SvfGuid, and caches it.
        /// Returns null when SvfGuid is empty. This method has no catch around the write, so when
        /// the request returns no object the exception reaches GetObjIdToExtIdMap, which catches it
        /// and returns null.
        /// </summary>
        public async UniTask<JObject> DownloadSceneProperties(bool forceReload = false)
        {
            string scenePropertiesFileName = "sceneProperties.dat";
            var cachePath = Path.Combine(SceneDirPath, scenePropertiesFileName);

            if (File.Exists(cachePath) && !forceReload)
            {
                try
                {
                    var cachedProperties = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(cachePath));
                    if (cachedProperties == null) { throw new NullReferenceException(); }
                    Logger.Log("[SvfReader] Use cached properties...");
                    return cachedProperties;
                }
                catch (Exception e)
                {
                    Logger.LogWarning("[SvfReader] Cached properties corrupted due to " + e.Message + ", reload...");
                }
            }

            Logger.Log("[SvfReader] Downloading scene properties...");

            if (string.IsNullOrEmpty(SvfGuid))
            {
                Logger.LogWarning("[SvfReader] Failed download scene properties...Svf Guid is empty");
                return null;
            }

            var properties = await _client.GetProperties(BaseUrn, SvfGuid);
            if (properties?.Results == null)
            {
                Logger.LogWarning("[SvfReader] Failed download scene properties..." + (properties?.ErrorMessage));
            }

            File.WriteAllText(Path.Combine(SceneDirPath, scenePropertiesFileName), JsonConvert.SerializeObject(properties.Results));
            return properties.Results;
        }

        /// <summary>
        /// Reads metadata.json from the zip and returns its "metadata" member; the as cast yields
        /// null when that member exists but is not a JSON object.
        /// </summary>
        public JObject GetMetadata()
        {
            var jsonString = _zipFile.ReadEntryAsString("metadata.json");
            var metadata = JObject.Parse(jsonString)["metadata"] as JObject;
            return metadata;
        }

        /// <summary>
        /// Builds the default camera from the manifest's view child. Only camera arrays of exactly
        /// 13 numbers are used; elements 0 to 2 are position, 3 to 5 target and 6 to 8 up. Position
        /// and target go through the full root transform, while up uses a matrix with zero
        /// translation and unit scale, so it is only rotated. Without a usable view it returns
        /// origin, target (0,0,1) and up (0,1,0).
        /// </summary>
        private async UniTask<(Vec3 pos, Vec3 target, Vec3 up)> ParseDefaultView()
        {
            var manifest = await _client.GetManifest(BaseUrn);
            if (manifest.Results != null)
            {
                var viewChild = manifest.Results.FindView();
                if (viewChild != null && viewChild.Camera != null && viewChild.Camera.Length == 13)
                {
                    var pos = new Vec3((float)viewChild.Camera[0], (float)viewChild.Camera[1], (float)viewChild.Camera[2]);
                    var rootTransform = ParseRootTransform();
                    var mat = rootTransform.GetMatrix();
                    var transformedPos = mat * pos;

                    var target = new Vec3((float)viewChild.Camera[3], (float)viewChild.Camera[4], (float)viewChild.Camera[5]);
                    var transformedTarget = mat * target;

                    var up = new Vec3((float)viewChild.Camera[6], (float)viewChild.Camera[7], (float)viewChild.Camera[8]);

                    var transformedUp = new Transform(Vec3.Zero, Vec3.One, rootTransform.Rotation).GetMatrix() * up;

                    // Here scale doesn't matter, as we are not actually transforming any object, we are just getting the result of x * some vectoer
                    return (transformedPos, transformedTarget, transformedUp);
                }
            }
            return (Vec3.Zero, new Vec3(0, 0, 1), new Vec3(0, 1, 0));
        }

        /// <summary>
        /// Same camera decoding as ParseDefaultView, applied to every view child, with the root
        /// matrix computed once. Views without a 13-element camera are skipped, so the list can be
        /// shorter than the manifest's view list or empty.
        /// </summary>
        private async UniTask<List<(string name, Vec3 pos, Vec3 target, Vec3 up)>> ParseAllViews()
        {
            var manifest = await _client.GetManifest(BaseUrn);
            var output = new List<(string name, Vec3 pos, Vec3 target, Vec3 up)>();
            if (manifest.Results != null)
            {
                var rootTransform = ParseRootTransform();
                var mat = rootTransform.GetMatrix();

                foreach (DerivativeChild viewChild in manifest.Results.FindViews())
                {
                    if (viewChild != null && viewChild.Camera != null && viewChild.Camera.Length == 13)
                    {
                        var pos = new Vec3((float)viewChild.Camera[0], (float)viewChild.Camera[1], (float)viewChild.Camera[2]);
                        var transformedPos = mat * pos;

                        var target = new Vec3((float)viewChild.Camera[3], (float)viewChild.Camera[4], (float)viewChild.Camera[5]);
                        var transformedTarget = mat * target;

                        var up = new Vec3((float)viewChild.Camera[6], (float)viewChild.Camera[7], (float)viewChild.Camera[8]);

                        var transformedUp = new Transform(Vec3.Zero, Vec3.One, rootTransform.Rotation).GetMatrix() * up;

                        // Here scale doesn't matter, as we are not actually transforming any object, we are just getting the result of x * some vectoer
                        output.Add((viewChild.Name, transformedPos, transformedTarget, transformedUp));
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Builds the transform that places the model into the scene from metadata.json: the front
        /// and up vectors and their cross product form the axes, and the translation is minus the
        /// bounding-box centre. For min (0,0,0) and max (10,4,2), the centre is (5,2,1) and the
        /// translation (-5,-2,-1). The matrix is decomposed and position and scale are multiplied
        /// by the unit factor, so with "mm" that translation becomes (-0.005,-0.002,-0.001). Any
        /// failure outside the bounding-box block returns Transform.Identity.
        /// </summary>
        private Transform ParseRootTransform()
        {
            try
            {
                var jsonString = _zipFile.ReadEntryAsString("metadata.json");
                var metadata = JObject.Parse(jsonString)["metadata"];
                Logger.Log(metadata.ToString());

                var xRaw = metadata["world front vector"]["XYZ"];
                var xVec = new Vec3(Convert.ToSingle(xRaw[0]), Convert.ToSingle(xRaw[1]), Convert.ToSingle(xRaw[2]));

                var yRaw = metadata["world up vector"]["XYZ"];
                var yVec = new Vec3(Convert.ToSingle(yRaw[0]), Convert.ToSingle(yRaw[1]), Convert.ToSingle(yRaw[2]));
                var zVec = Vec3.Cross(xVec, yVec);

                var position = Vec3.Zero;
                // A missing or malformed bounding box is logged and leaves the translation at
                // zero, while the rotation and unit scaling are still applied.
                try
                {
                    var min = metadata["world bounding box"]["minXYZ"];
                    var max = metadata["world bounding box"]["maxXYZ"];
                    var minDBL = new[] { Convert.ToDouble(min[0]), Convert.ToDouble(min[1]), Convert.ToDouble(min[2]) };
                    var maxDBL = new[] { Convert.ToDouble(max[0]), Convert.ToDouble(max[1]), Convert.ToDouble(max[2]) };
                    position = new Vec3((float)((maxDBL[0] + minDBL[0]) / 2), (float)((maxDBL[1] + minDBL[1]) / 2), (float)((maxDBL[2] + minDBL[2]) / 2)) * -1;
                }
                catch (Exception e)
                {
                    Logger.LogError($"[CreateRootTransform] Unable to get world bounding box. {e}");
                }

                var mat = new Matrix4().Compose(yVec, xVec, zVec, position);

                var unit = metadata["distance unit"]["value"];
                var scale = 1.0f;
                mat.Decompose(out Vec3 unusedPos, out Quaternion rotation, out Vec3 unusedScale);

                // Units not listed here, such as meters or a missing value, keep scale 1; a
                // missing "distance unit" entry throws and the outer catch returns identity.
                switch (Convert.ToString(unit))
                {
                    case "centimeter":
                    case "cm":
                        scale = 0.01f;
                        break;
                    case "millimeter":
                    case "mm":
                        scale = 0.001f;
                        break;
                    case "foot":
                    case "ft":
                        scale = 0.3048f;
                        break;
                    case "inch":
                    case "in":
                        scale = 0.0254f;
                        break;
                }
                return new Transform(scale * unusedPos, unusedScale * scale, rotation);
            }
            catch
            {
                return Transform.Identity;
            }
        }

        /// <summary>
        /// Loads sceneTree.dat into tree and returns true only when the file exists and
        /// deserializes to a non-null tree. forceReload returns false without touching the file. A
        /// corrupt file is logged and false returned, so Read rebuilds and overwrites it.
        /// </summary>
        private bool TryGetSceneTreeFromCache(out SceneTree tree, bool forceReload = false)
        {
            tree = null;

            if (forceReload) { return false; }

            var sceneTreeFileName = "sceneTree.dat";

            Logger.Log($"[Svf Reader] Try Get scene tree from cache...");
            var cachePath = Path.Combine(SceneDirPath, sceneTreeFileName);
            if (!File.Exists(cachePath))
            {
                return false;
            }

            try
            {
                tree = JsonConvert.DeserializeObject<SceneTree>(File.ReadAllText(cachePath));
                if (tree == null) { throw new NullReferenceException(); }
                Logger.Log("[SvfReader] Use cached tree...");
                return true;
            }
            catch (Exception e)
            {
                Logger.LogWarning("[SvfReader] Cached tree corrupted due to " + e.Message + ", require reload...");
            }

            return false;
        }

        /// <summary>
        /// Joins object id to external id with external id to database id, giving object id to
        /// database id, and caches it as objToDB.dat. A valid cache is returned without reading
        /// objToExtIdMap. Objects whose external id has no database row are skipped with a warning.
        /// Returns null when the input is null, when nothing could be joined or on any exception,
        /// which makes ParseSceneHierarchy build the tree from the database instead.
        /// </summary>
        private async UniTask<Dictionary<int, int>> GetObjIdToDBIdMap(Dictionary<int, string> objToExtIdMap, bool forceReload = false)
        {
            Logger.Log("[SvfReader] Get obj to db ID map...");

            var idMapFileName = "objToDB.dat";

            var cachePath = Path.Combine(SceneDirPath, idMapFileName);
            var map = new Dictionary<int, int>();
            if (File.Exists(cachePath) && !forceReload)
            {
                try
                {
                    map = JsonConvert.DeserializeObject<Dictionary<int, int>>(File.ReadAllText(cachePath));
                    if (map == null) { throw new NullReferenceException(); }
                    Logger.Log("[SvfReader] Use cached obj to db ID map...");
                    return map;
                }
                catch (Exception e)
                {
                    Logger.LogWarning("[SvfReader] Cached obj to db ID map corrupted due to " + e.Message + ", reload...");
                }
            }

            try
            {
                map = new Dictionary<int, int>();

                if (objToExtIdMap == null)
                {
                    Logger.LogWarning("[SvfReader] Failed populate obj to extId map s, build scene tree use database id later");
                    return null;
                }
                // Always reads the database itself; this map is not cached.
                var extToDBMap = await GetExtIdToDBIdMap(false);

                if (extToDBMap == null)
                {
                    Logger.LogWarning("[SvfReader] Failed get ext to dbId map, build scene tree use database id later");
                    return null;
                }

                foreach (var objExternalId in objToExtIdMap)
                {
                    if (!extToDBMap.TryGetValue(objExternalId.Value, out var databaseId))
                    {
                        Logger.LogWarning($"[Svf Reader] DB ID record not found for with ext Id {objExternalId.Value} from obj id {objExternalId.Key}");
                        continue;
                    }

                    if (map.TryGetValue(objExternalId.Key, out var oldValue))
                    {
                        Logger.LogWarning($"[Svf Reader] Duplicated record found for obj ID {objExternalId.Key} to old dbID {oldValue}, overwrite");
                    }

                    map[objExternalId.Key] = databaseId;
                }

                // An empty result is not cached and returns null. For example, when the database
                // read times out, the external-id map is empty, every lookup fails and the
                // database-only tree build is used.
                if (map.Count == 0)
                {
                    Logger.LogWarning($"[SvfReader] Failed populate obj to dbid map, build scene tree use database id later");
                    return null;
                }
                else
                {
                    File.WriteAllText(Path.Combine(SceneDirPath, idMapFileName), JsonConvert.SerializeObject(map));
                }
                return map;
            }
            catch (Exception e)
            {
                Logger.LogWarning("[SvfReader] Failed populate obj to db ID maps..." + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Row type for sqlite-net's Table query; the library maps it to the table named after the
        /// class, so the class and property names must match the property database's table and
        /// column names.
        /// </summary>
        public class _objects_id
        {
            [PrimaryKey]
            public int id { get; set; }
            public string external_id { get; set; }
            public string viewable_id { get; set; }
        }

        /// <summary>
        /// Reads every row of the object id table from properties.dat and maps external id to
        /// database id; when an external id appears twice the later row wins. The read runs on
        /// another thread with a one-minute limit; on timeout, a missing database file or an
        /// exception, an empty map is returned, never null.
        /// </summary>
        private async UniTask<Dictionary<string, int>> GetExtIdToDBIdMap(bool forceReload = false)
        {
            Logger.Log("[SvfReader] Get ext to db ID map...");

            var map = new Dictionary<string, int>();
            try
            {
                var dbPath = Path.Combine(SceneDirPath, "properties.dat");
                if (!File.Exists(dbPath))
                {
                    Logger.LogWarning("[SvfReader] The property data base is not found");
                    return map;
                }

                var sw = new Stopwatch();
                sw.Start();

                var (isTimeout, result) = await UniTask.Run(() =>
                {
                    var local = new Dictionary<string, int>();
                    using (var database = new SQLiteConnection(dbPath))
                    {
                        var objectIdList = database.Table<_objects_id>().ToList();

                        foreach (var objectIdRecord in objectIdList)
                        {
                            local[objectIdRecord.external_id] = objectIdRecord.id;
                        }
                    }
                    return local;
                }).TimeoutWithoutException(TimeSpan.FromMinutes(1));
                // TimeoutWithoutException reports a timeout through isTimeout instead of throwing,
                // in which case result is ignored and map stays empty.
                if (!isTimeout) { map = result; }


                sw.Stop();
                Logger.Log($"[SvfReader] The ext to db id map parsed in {sw.ElapsedMilliseconds} ms");
                return map;
            }
            catch (Exception e)
            {
                Logger.LogWarning("[SvfReader] Failed populate ext to db ID maps..." + e.Message);
                return map;
            }
        }

        /// <summary>
        /// Gets the scene properties through DownloadSceneProperties and turns them into an object
        /// id to external id map. Returns null when properties are unavailable, their shape is
        /// wrong or any exception occurs, including the one DownloadSceneProperties throws after a
        /// failed request.
        /// </summary>
        private async UniTask<Dictionary<int, string>> GetObjIdToExtIdMap(bool forceReload = false)
        {
            Logger.Log("[SvfReader] Get obj to ext ID map...");

            try
            {
                var properties = await DownloadSceneProperties(forceReload);

                if (properties == null) { return null; }
                var sw = new Stopwatch();
                sw.Start();
                var map = ParseObjToExtIdMap(properties);

                sw.Stop();
                Logger.Log($"[SvfReader] Parsed scene properties in {sw.ElapsedMilliseconds} ms");
                return map;
            }
            catch (Exception e)
            {
                Logger.LogWarning("[SvfReader] Failed parse scene properties..." + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Expects a root "data" object whose "type" is "properties" and which holds a "collection"
        /// array, and returns null otherwise. An element such as {"objectid": 5, "externalId":
        /// "abc"} adds 5 → "abc". Elements missing either value are skipped; a repeated object id
        /// is overwritten by the later element. ToObject throws on a non-numeric objectid, which
        /// the caller's catch turns into null.
        /// </summary>
        private Dictionary<int, string> ParseObjToExtIdMap(JObject properties)
        {
            var objIdToExtIdMap = new Dictionary<int, string>();
            Logger.Log("[Svf Reader] Parsing scene properties");
            if (!properties.TryGetValue("data", out var data))
            {
                Logger.LogWarning($"[Svf Reader] Parse properties failed, raw data is empty \n {properties}");
                return null;
            }
            if (data["type"]?.ToObject<string>() != "properties" || data["collection"] == null)
            {
                Logger.LogWarning($"[Svf Reader] Parse properties failed, raw data has no properties \n{properties}");
                return null;
            }
            var collection = (JArray)data["collection"];
            for (var i = 0; i < collection.Count; i++)
            {
                var objId = collection[i]["objectid"]?.ToObject<int>();
                var extId = collection[i]["externalId"]?.ToObject<string>();

                if (!objId.HasValue)
                {
                    Logger.LogWarning($"[Svf Reader] Property idx {i} missing object id");
                    continue;
                }

                if (string.IsNullOrEmpty(extId))
                {
                    Logger.LogWarning($"[Svf Reader] Property {objId.Value} missing external id");
                    continue;
                }

                if (objIdToExtIdMap.TryGetValue(objId.Value, out var oldValue))
                {
                    Logger.LogWarning($"[Svf Reader] Property {objId.Value} already mapped to {oldValue}, overwrite");
                }

                objIdToExtIdMap[objId.Value] = extId;
            }

            return objIdToExtIdMap;
        }

        /// <summary>
        /// Builds the scene tree from the SQLite property database alone and caches it as
        /// sceneTree.dat. Every property row is joined with its object, attribute and value, and
        /// the rows are grouped by database id into Properties, from which each object's category
        /// and name are taken. Returns null when properties.dat is absent or on any exception.
        /// </summary>
        private async UniTask<SceneTree> ParseSceneHierarchyUseDBOnly(string fileName)
        {
            Logger.LogWarning("[SvfReader] Parse scene hierarchy using db");
            try
            {
                var sceneTreeFileName = "sceneTree.dat";
                var dbPath = Path.Combine(SceneDirPath, "properties.dat");

                if (!File.Exists(dbPath))
                {
                    Logger.LogWarning("[SvfReader] The property data base is not found");
                    return null;
                }

                var propertiesDatabase = new Dictionary<int, Properties>();

                var sw = new Stopwatch();
                sw.Start();
                await UniTask.RunOnThreadPool(() =>
                {
                    using (var database = new SQLiteConnection(dbPath))
                    {
                        // The column aliases must match property names of SvfScene.SvfProperties,
                        // because sqlite-net fills query results by column name.
                        var sql = @"SELECT _objects_id.id AS DatabaseId, _objects_id.external_id AS ExternalId,
                  _objects_attr.category As Category,  _objects_attr.name AS PropName, _objects_attr.display_name AS DisplayName, _objects_val.value AS PropValue
                  FROM _objects_eav INNER JOIN _objects_id ON _objects_eav.entity_id = _objects_id.id
                  INNER JOIN _objects_attr ON _objects_eav.attribute_id = _objects_attr.id
                  INNER JOIN _objects_val ON _objects_eav.value_id = _objects_val.id";
                        var svfProperties = database.Query<SvfScene.SvfProperties>(sql);

                        Logger.Log($"    Processing SvfProperties. (Count:{svfProperties.Count})");
                        foreach (var p in svfProperties)
                        {
                            if (p == null)
                            {
                                continue;
                            }

                            if (!propertiesDatabase.ContainsKey(p.DatabaseId))
                            {
                                propertiesDatabase[p.DatabaseId] = new Properties();
                            }

                            var prop = propertiesDatabase[p.DatabaseId];
                            prop.DatabaseId = p.DatabaseId;
                            prop.ExternalId = p.ExternalId;

                            if (!string.IsNullOrEmpty(p.Category))
                            {
                                // Rows whose attribute category is "__category__" or "__name__"
                                // hold the object's category and name in their value. Rows arrive
                                // in query order, so the final values depend on which row is seen
                                // last.
                                if (p.Category == "__category__")
                                    prop.Category = p.PropValue;
                                if (p.Category == "__name__")
                                    prop.Name = p.PropValue;

                                // A category of "Default" is replaced by the value of this row
                                // when its display name is "Layer", otherwise by the name read so
                                // far; this check runs on every row while the category is still
                                // "Default".
                                if (prop.Category == "Default")
                                {
                                    prop.Category = p.DisplayName == "Layer" ? p.PropValue : prop.Name;
                                }

                                // Only categories that neither start nor end with "__" are stored
                                // as visible properties, keyed by category and then by display
                                // name, or by attribute name when the display name is empty. A
                                // repeated key keeps the last value.
                                if (!p.Category.StartsWith("__") && !p.Category.EndsWith("__"))
                                {
                                    if (!prop.PropValues.ContainsKey(p.Category))
                                    {
                                        prop.PropValues[p.Category] = new Dictionary<string, string>();
                                    }
                                    prop.PropValues[p.Category][string.IsNullOrEmpty(p.DisplayName) ? p.PropName : p.DisplayName] = p.PropValue;
                                }
                            }
                        }
                    }
                });
                sw.Stop();
                Logger.Log($"[SvfReader] Scene tree built use db in {sw.ElapsedMilliseconds} ms");

                var tree = ParseSceneTreeUseProperties(fileName, propertiesDatabase);
                File.WriteAllText(Path.Combine(SceneDirPath, sceneTreeFileName), JsonConvert.SerializeObject(tree));
                return tree;
            }
            catch (Exception e)
            {
                Logger.LogWarning("[SvfReader] parse scene tree use db only..." + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds a three-level tree: a root with id 0, the scene node with id 1, one category node
        /// per distinct category, and an object node per database id under its category. Ids
        /// continue from 2 in dictionary enumeration order, a category taking the next id when
        /// first met; only object nodes carry a database id, the others get -1. An object without a
        /// category is grouped under its own name. Returns null for a null or empty map.
        /// </summary>
        private SceneTree ParseSceneTreeUseProperties(string sceneName, Dictionary<int, Properties> properties)
        {
            if (properties == null || properties.Count == 0)
            {
                Logger.LogWarning($"[SvfReader] Failed parse scene tree use Properties... empty properties map");
                return null;
            }

            var id = 0;

            var root = new Node(null, id, "Scene Root", -1);
            id++;

            var sceneNode = new Node(root, id, sceneName, -1);
            id++;

            var layerToCategoryNode = new Dictionary<string, Node>();
            foreach (var pair in properties)
            {
                var layer = pair.Value.Category;
                if (string.IsNullOrEmpty(layer))
                {
                    layer = pair.Value.Name;
                }
                if (!layerToCategoryNode.TryGetValue(layer, out var category))
                {
                    category = new Node(sceneNode, id, layer, -1);
                    id++;
                    layerToCategoryNode[layer] = category;
                }
                var objectNode = new Node(category, id, pair.Value.Name, pair.Key);
                id++;
            }

            return new SceneTree(root);
        }

        /// <summary>
        /// Builds the tree from the downloaded hierarchy JSON, or from the database alone when
        /// idMap is null. The JSON needs a "data" object with "type" "objects" and an "objects"
        /// array, otherwise null is returned. The result is cached as sceneTree.dat.
        /// </summary>
        private async UniTask<SceneTree> ParseSceneHierarchy(string name, JObject rawHierarchy, Dictionary<int, int> idMap)
        {
            if (idMap == null)
            {
                Logger.LogWarning("[Svf Reader] Parse hierarchy using dbId, might take long.... \n");
                return await ParseSceneHierarchyUseDBOnly(name);
            }
            if (rawHierarchy == null)
            {
                Logger.LogWarning("[Svf Reader] Parse hierarchy failed, raw data is null \n");
                return null;
            }
            var sceneTreeFileName = "sceneTree.dat";
            Logger.Log("[Svf Reader] Parsing scene hierarchy");
            if (!rawHierarchy.TryGetValue("data", out var data))
            {
                Logger.LogWarning($"[Svf Reader] Parse hierarchy failed, raw data is empty \n{rawHierarchy}");
                return null;
            }
            if (data["type"]?.ToObject<string>() != "objects" || data["objects"] == null)
            {
                Logger.LogWarning($"[Svf Reader] Parse hierarchy failed, raw data has no objects \n{rawHierarchy}");
                return null;
            }
            // The walk runs with Task.Run so that large hierarchies do not block the caller.
            return await Task.Run(() =>
            {
                var collection = (JArray)data["objects"];
                // The root uses -1 as both its id and its database id; all other nodes use the
                // object id from the JSON.
                var root = new Node(null, -1, "Scene root", -1);
                var stack = new Stack<(JToken value, Node parent)>();
                // Children are pushed in reverse so they are popped in their original order,
                // giving a depth-first pre-order walk without recursion, which avoids deep call
                // stacks on deeply nested hierarchies.
                for (var i = collection.Count - 1; i >= 0; i--)
                {
                    stack.Push((collection[i], root));
                }
                while (stack.Count > 0)
                {
                    var current = stack.Pop();
                    // An entry without "objectid" is dropped together with all its children, since
                    // they are only pushed after their parent's node is created.
                    if (current.value?["objectid"] == null) { continue; }
                    var currentObjId = current.value["objectid"].ToObject<int>();

                    int currentDBId = -1;
                    // Objects absent from idMap keep database id -1.
                    if (idMap != null && idMap.TryGetValue(currentObjId, out var foundDBId)) { currentDBId = foundDBId; }

                    var currentNode = new Node(current.parent, currentObjId, current.value?["name"]?.ToObject<string>() ?? "unnamed", currentDBId);
                    var objects = (JArray)current.value?["objects"];
                    if (objects == null) { continue; }
                    for (var i = objects.Count - 1; i >= 0; i--)
                    {
                        stack.Push((objects[i], currentNode));
                    }
                }
                var tree = new SceneTree(root);
                File.WriteAllText(Path.Combine(SceneDirPath, sceneTreeFileName), JsonConvert.SerializeObject(tree));
                return tree;
            });
        }

        /// <summary>
        /// Copies metadata.json from the zip into the cache folder; every exception, including a
        /// missing entry, is swallowed so scene loading continues.
        /// </summary>
        private void WriteMetadataToFile()
        {
            try
            {
                File.WriteAllText(Path.Combine(SceneDirPath, "metadata.json"), _zipFile.ReadEntryAsString("metadata.json"));
            }
            catch { }
        }

        #region parse geometry

        /// <summary>
        /// Lazily decodes one fragment per pack-file entry; the reads must follow the entry's byte
        /// layout: a flag byte whose bit 0 is visibility, material id, geometry id, transform,
        /// bounding box and database id. For entry versions above 3, the stored box is shifted by
        /// the transform's position: position (2,0,0) turns a min of (0,0,0) into (2,0,0). Fragment
        /// Id is the entry index.
        /// </summary>
        public IEnumerable<Fragment> ParseFragments(byte[] buffer)
        {
            var pfr = new PackFileReader(buffer);

            for (var i = 0; i < pfr.EntriesCount; i++)
            {
                PackFileType type = pfr.SeekEntry(i);
                var visible = (pfr.GetUInt8() & 1) != 0;
                var materialId = pfr.GetVarInt();
                var geometryId = pfr.GetVarInt();
                var transform = pfr.GetTransform();
                var transformPos = Vec3.Zero;
                if (type.Version > 3 && transform != null)
                {
                    transformPos = transform.Position;
                }
                var boundingBox = pfr.GetBoundingBox();
                boundingBox.MIN += transformPos;
                boundingBox.MAX += transformPos;
                var databaseId = pfr.GetVarInt();
                yield return new Fragment
                {
                    Id = i,
                    Visible = visible,
                    MaterialId = materialId,
                    GeometryId = geometryId,
                    DatabaseId = databaseId,
                    Transform = transform,
                    BoundingBox = boundingBox,
                };
            }
        }

        /// <summary>
        /// Reads packN.dat from the cache on the thread pool; the file must already have been
        /// written by DownloadGeometryPack. The inner method is an iterator, so only the file read
        /// happens on the pool and the geometries are decoded when the caller enumerates the
        /// result.
        /// </summary>
        public async UniTask<IEnumerable<Geometry>> ParseGeometries(int packNumber)
        {
            return await UniTask.RunOnThreadPool(() =>
            {
                var filePath = Path.Combine(SceneDirPath, $"pack{packNumber}.dat");
                return ParseGeometries(File.ReadAllBytes(filePath));
            });
        }

        /// <summary>
        /// Decodes each entry by type; unknown types are logged and produce nothing, and the
        /// parsers can return null, so the results need not line up one to one with the entries.
        /// </summary>
        private IEnumerable<Geometry> ParseGeometries(byte[] buffer)
        {
            var pfr = new PackFileReader(buffer);

            for (var i = 0; i < pfr.EntriesCount; i++)
            {
                PackFileType packFileType = pfr.SeekEntry(i);
                switch (packFileType.Type)
                {
                    case "Autodesk.CloudPlatform.OpenCTM":
                        yield return ParseMeshOCTM(pfr);
                        break;
                    case "Autodesk.CloudPlatform.Lines":
                        yield return ParseLines(pfr, packFileType.Version);
                        break;
                    case "Autodesk.CloudPlatform.Points":
                        yield return ParsePoints(pfr, packFileType.Version);
                        break;
                    default:
                        Logger.LogWarning("Unable to ParseGeometries for entry type: " + packFileType.Type);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the OpenCTM header: a 4-character magic, an int32 format version, a 3-character
        /// method and a byte. A wrong magic or version only logs and reading continues. Only the
        /// "RAW" method is decoded; any other method returns null.
        /// </summary>
        private Geometry ParseMeshOCTM(PackFileReader pfr)
        {
            var start = pfr.GetString(4);
            if (start != "OCTM")
            {
                Logger.LogWarning("[ParseMeshOCTM] Mesh is not OCTM, got " + start);
            }
            var format = pfr.GetInt32();
            if (format != 5)
            {
                Logger.LogWarning($"[ParseMeshOCTM] Mesh version is not 5, got {format}");
            }
            var method = pfr.GetString(3);
            pfr.GetUInt8(); //compression is deprecated
            if (method == "RAW")
            {
                return ParseMeshRaw(pfr);
            }

            Logger.LogWarning("[ParseMeshOCTM] Unsupported OpenCTM method, " + method);
            return null;
        }

        /// <summary>
        /// Decodes an uncompressed OpenCTM mesh: header counts and flags, a length-prefixed comment
        /// that is read past, then the INDX, VERT, optional NORM and TEXC sections in that order.
        /// Marker mismatches only log, so every read must match the layout for later sections to be
        /// read from the right place.
        /// </summary>
        private Geometry ParseMeshRaw(PackFileReader pfr)
        {
            var vertexCount = pfr.GetInt32();
            var triCount = pfr.GetInt32();
            var uvCount = pfr.GetInt32();
            // attrCount and the later length-prefixed comment are read only to advance the reader
            // to the INDX marker.
            var attrCount = pfr.GetInt32();
            var flags = pfr.GetInt32();
            pfr.GetString(pfr.GetInt32()); //comment
            var marker = pfr.GetString(4);
            if (marker != "INDX")
            {
                Logger.LogWarning("[ParseMeshRAW] expects INDX got " + marker);
            }
            var indices = new int[triCount * 3];
            for (var i = 0; i < triCount; i++)
            {
                // The second and third indices are swapped, so a stored triangle (a, b, c) becomes
                // (a, c, b), reversing its winding order.
                indices[i * 3 + 0] = pfr.GetInt32();
                indices[i * 3 + 2] = pfr.GetInt32();
                indices[i * 3 + 1] = pfr.GetInt32();
            }
            marker = pfr.GetString(4);
            if (marker != "VERT")
            {
                Logger.LogWarning("[ParseMeshRAW] expects VERT got " + marker);
            }
            var verts = new Vec3[vertexCount];
            var boundingBoxMin = Vec3.One * float.MaxValue;
            var boundingBoxMax = Vec3.One * float.MinValue;
            for (var v = 0; v < vertexCount; v++)
            {
                verts[v] = pfr.GetVec3();
                boundingBoxMin = Vec3.Min(verts[v], boundingBoxMin);
                boundingBoxMax = Vec3.Max(verts[v], boundingBoxMax);
            }
            var norms = new Vec3[0];
            // Normals are present only when bit 0 of flags is set; otherwise the mesh gets an
            // empty normal list.
            if ((flags & 1) != 0)
            {
                marker = pfr.GetString(4);
                if (marker != "NORM")
                {
                    Logger.LogWarning("[ParseMeshRAW] expects NORM got " + marker);
                }
                norms = new Vec3[vertexCount];
                for (var n = 0; n < vertexCount; n++)
                {
                    norms[n] = pfr.GetVec3().Normalized;
                }
            }
            var uvs = new List<List<Vec2>>();
            for (var uv = 0; uv < uvCount; uv++)
            {
                marker = pfr.GetString(4);
                if (marker != "TEXC")
                {
                    Logger.LogWarning("[ParseMeshRAW] expects TEXC got " + marker);
                }
                var uvValues = new List<Vec2>();

                // Each UV set starts with two length-prefixed strings that are read past before
                // the coordinates.
                pfr.GetString(pfr.GetInt32());
                pfr.GetString(pfr.GetInt32());
                for (var v = 0; v < vertexCount; v++)
                {
                    // V is flipped: a stored v of 0.25 becomes 0.75. The two reads happen in
                    // argument order, so u is read before v.
                    uvValues.Add(new Vec2(pfr.GetFloat32(), 1 - pfr.GetFloat32()));
                }
                uvs.Add(uvValues);
            }
            var mesh = new MeshGeometry();
            mesh.Vertices.AddRange(verts);
            mesh.Normals.AddRange(norms);
            mesh.Indices.AddRange(indices);
            // Only the first UV set is kept; further sets are read just to advance the reader.
            if (uvs.Count > 0)
            {
                mesh.UVs.AddRange(uvs[0]);
            }
            return mesh;
        }

        /// <summary>
        /// Decodes a line entry of version 2 or higher; lower versions return null without reading.
        /// Counts are 16-bit, so at most 65535 vertices and indices. Width is read only when the
        /// version is above 2 and is 1 otherwise. Optional colors are stored as three floats per
        /// vertex and get alpha 1.
        /// </summary>
        private Geometry ParseLines(PackFileReader pfr, int version)
        {
            if (version < 2)
            {
                Logger.LogWarning($"[ParseLines] version needs to be gte 2, got {version}");
                return null;
            }
            ushort vertCount = pfr.GetUInt16();
            ushort indexCount = pfr.GetUInt16();
            pfr.GetUInt16(); //assetIndex
            var width = version > 2 ? pfr.GetFloat32() : 1.0f;
            bool hasColors = pfr.GetUInt8() != 0;
            var vertices = new Vec3[vertCount];
            for (var i = 0; i < vertCount; i++)
            {
                vertices[i] = pfr.GetVec3();
            }
            var colors = new Color[0];
            if (hasColors)
            {
                colors = new Color[vertCount];
                for (var i = 0; i < vertCount; i++)
                {
                    var color = pfr.GetVec3();
                    colors[i] = new Color(color.X, color.Y, color.Z, 1);
                }
            }
            var indices = new int[indexCount];
            for (var i = 0; i < indexCount; i++)
            {
                indices[i] = pfr.GetUInt16();
            }

            var line = new LineGeometry();
            line.Vertices.AddRange(vertices);
            line.Indices.AddRange(indices);
            line.Colors.AddRange(colors);
            line.Width = width;
            return line;
        }

        /// <summary>
        /// Decodes a point entry of version 2 or higher with the same layout as lines, except that
        /// there are no indices and a point size is always read.
        /// </summary>
        private static Geometry ParsePoints(PackFileReader pfr, int version)
        {
            if (version < 2)
            {
                Logger.LogWarning($"[ParsePoints] version needs to be gte 2, got {version}");
                return null;
            }
            var vertCount = pfr.GetUInt16();
            pfr.GetUInt16(); //assetIndex
            var size = pfr.GetFloat32();
            var hasColors = pfr.GetUInt8() != 0;
            var vertices = new Vec3[vertCount];
            for (var i = 0; i < vertCount; i++)
            {
                vertices[i] = pfr.GetVec3();
            }
            var colors = new Color[0];
            if (hasColors)
            {
                colors = new Color[vertCount];
                for (var i = 0; i < vertCount; i++)
                {
                    var color = pfr.GetVec3();
                    colors[i] = new Color(color.X, color.Y, color.Z, 1);
                }
            }
            var point = new PointGeometry();
            point.Vertices.AddRange(vertices);
            point.Colors.AddRange(colors);
            point.Size = size;
            return point;
        }

        /// <summary>
        /// Lazily decodes one metadata record per entry: flags, bounding box, primitive count, a
        /// length-prefixed pack name and an entity id. PackId is the first run of digits in the
        /// name, so "12.pf" gives 12; a name with no digits leaves PackId at 0.
        /// </summary>
        private IEnumerable<GeometryMetadata> ParseGeometryMetadata(byte[] buffer)
        {
            var pfr = new PackFileReader(buffer);

            for (var i = 0; i < pfr.EntriesCount; i++)
            {
                pfr.SeekEntry(i);
                pfr.GetUInt8(); //flags
                var boundingBox = pfr.GetBoundingBox();
                var primitives = pfr.GetUInt16();
                int.TryParse(Regex.Match(pfr.GetString(pfr.GetVarInt()), @"\d+").Value, out var packId);
                var entityId = pfr.GetVarInt();
                yield return new GeometryMetadata { BoundingBox = boundingBox, PrimitiveCount = primitives, PackId = packId, EntityId = entityId };
            }
        }

        /// <summary>
        /// Decompresses the buffer and deserializes the material JSON; an empty result yields no
        /// materials. Every group yields exactly one result, using the asset named by its first
        /// UserAssets entry; non-SimplePhong definitions yield null rather than being skipped, so
        /// the nth result always corresponds to the nth group.
        /// </summary>
        private IEnumerable<Material> ParseMaterials(byte[] buffer)
        {
            buffer = buffer.GetUncompressedBuffer();
            if (buffer.Length == 0)
            {
                yield break;
            }

            var mats = JsonConvert.DeserializeObject<SvfInternal.SvfMaterials>(buffer.GetUTF8String());

            foreach (var group in mats.Materials.Select(item => item.Value))
            {
                var currentMat = group.Materials[group.UserAssets[0]];
                var def = currentMat.Definition;
                if (def == "SimplePhong")
                {
                    yield return ParseSimplePhong(group);
                }
                else
                {
                    Logger.LogWarning("Unsupported material definition " + currentMat.Definition);
                    yield return null;
                }
            }

        }

        /// <summary>
        /// Maps a SimplePhong asset to an IMF material. transparencyRaw holds opacity, 1 minus
        /// generic_transparency: a transparency of 0.3 gives 0.7, starting in cutout mode and
        /// switching to Fade because 0.7 is below 0.9999. Several fields set early, such as
        /// ReflectAmount, SpecularAmount, SpecularSize, ReflectGlossiness and Opacity, are
        /// overwritten further down, so the final values come from the later formulas.
        /// </summary>
        private Material ParseSimplePhong(SvfInternal.SvfMaterialGroup group)
        {
            var currentMat = group.Materials[group.UserAssets[0]];

            var transparencyRaw = 1.0f - ParseScalarProperty(currentMat, "generic_transparency", 0.0f);

            var isOpaque = transparencyRaw.Equals(1.0f);
            var material = new Material(isOpaque ? global::WelmeTor.Common.IMF.BlendModePortable.Opaque : global::WelmeTor.Common.IMF.BlendModePortable.TransparentCutout)
            {
                Name = $"[{currentMat.Tag}] {currentMat.Definition}"
            };

            if (currentMat.Textures != null)
            {
                // Textures are assigned by key: a diffuse texture and an alpha texture both set
                // MainTex, so when both exist the one enumerated last wins. Keys other than the
                // three handled are ignored.
                foreach (KeyValuePair<string, SvfInternal.SvfMaterial.MaterialTexture> pair in currentMat.Textures)
                {
                    var uri = ParseTextureProperty(currentMat, group, pair.Key, out var scale, out var amount);

                    var texture = new Texture();
                    texture.TextureName = uri;
                    texture.TextureFileName = Utils.EncodePath(uri);
                    texture.IsOriginal = true;
                    switch (pair.Key)
                    {
                        case "generic_diffuse":
                            {
                                material.MainTex = texture;
                                material.MainTex.Type = Texture.TextureType.Normal;
                                material.MainTex_ScaleAndOffset = new Vec4(scale.X, scale.Y, 0, 0);
                            }
                            break;
                        case "generic_bump":
                            {
                                material.BumpMap = texture;
                                material.BumpMap.Type = Texture.TextureType.Bump;
                            }
                            break;
                        case "generic_alpha":
                            {
                                material.MainTex = texture;
                                material.MainTex.Type = Texture.TextureType.Cutout;
                                material.SwitchToCutoutWithAlphaIfTransparentTexture = true;
                                material.MainTex_ScaleAndOffset = new Vec4(scale.X, scale.Y, 0, 0);
                            }
                            break;
                    }


                }
            }
            material.Color = ParseColorProperty(currentMat, "generic_diffuse", default(Color));
            material.ConceptualColor = material.Color;
            material.Opacity = transparencyRaw;
            material.BumpAmount = ParseScalarProperty(currentMat, "generic_bump_amount", 0.8f);
            material.SpecularMetal = ParseBooleanProperty(currentMat, "generic_is_metal", false) ? 1.0f : 0.0f;
            material.ReflectAmount = 0.0f;
            material.ReflectGlossiness = 0.92f;
            material.SpecularAmount = 0.0f;
            material.SpecularSize = 0.35f;
            material.ReflectByAngle = ParseScalarProperty(currentMat, "generic_reflectivity_at_0deg", 0.0f);
            material.ReflectMetal = ParseBooleanProperty(currentMat, "generic_is_metal", false) ? 1.0f : 0.0f;
            // Glossiness is stored on a 0 to 100 scale; the default 95 becomes 0.95.
            material.ReflectGlossiness = ParseScalarProperty(currentMat, "generic_glossiness", 95.0f) * 0.01f;

            if (!isOpaque)
            {
                material.SpecularAmount = 0.1f;
                material.ReflectAmount = 1f - transparencyRaw;
            }

            // Glazing counts as transparent even with zero stored transparency, because of the
            // Fade switch below.
            bool isGlazing = currentMat.ProteinType == "Glazing";
            //Material is transparent when the model explicitly mentions so, or when the material is Glazing, which is transparent
            if (isGlazing || transparencyRaw < 0.9999f)
            {
                material.Mode = IMF.BlendModePortable.Fade;
            }

            var conceptualColor = material.Color;
            var reflectivity = ParseScalarProperty(currentMat, "generic_reflectivity_at_0deg", 0.0f);
            var reflectGlossiness = ParseScalarProperty(currentMat, "generic_glossiness", 95) * 0.01f;
            var refl = reflectivity;
            var specularAmount = -1f;
            var specularSize = -1f;

            if (isGlazing)
            {
                // For glazing, opacity is scaled by reflectivity times 0.8: opacity 1 and
                // reflectivity 0.5 give 0.4.
                transparencyRaw *= reflectivity * 0.8f;
            }
            var defaultTransparencyAmount = 0.1f;
            // Remaps any non-zero opacity t to t × 0.9 + 0.1 and leaves zero unchanged: 0.7
            // becomes 0.73, 0.4 becomes 0.46 and 1 stays 1.
            transparencyRaw = transparencyRaw == 0 ? 0 : transparencyRaw * (1 - defaultTransparencyAmount) + defaultTransparencyAmount;
            material.Opacity = transparencyRaw;

            //legacy:
            var tint = Color.White;
            if (currentMat.ProteinType == "Metal")
            {
                material.ReflectMetal = 1.0f;
                material.SpecularMetal = 1.0f;
            }
            // Glazing overrides reflectivity to 0.98 and glossiness to 0.92, which feed the
            // specular formulas below.
            if (isGlazing)
            {
                refl = 0.98f;
                material.OpacityStyle = 0.4f;
                material.ReflectByAngle = 0.84f;
                reflectGlossiness = 0.92f;
            }
            //end legacy

            //legacy dlls mapping
            material.Color = conceptualColor;
            material.Tint = tint;
            material.ReflectAmount = refl;
            material.ReflectGlossiness = reflectGlossiness;
            if (specularAmount == -1)
            {
                // Specular amount grows with reflectivity and with glossiness above 0.6. With refl
                // 0.5 and glossiness 0.95: Clamp01(0.35) / 0.4 = 0.875, so 3 × 0.5 × 1.875 =
                // 2.8125. For glazing: 3 × 0.98 × 1.8 = 5.292.
                specularAmount = 3.0f * refl * (1.0f + Clamp01(reflectGlossiness - 0.6f) / (1.0f - 0.6f));
            }
            if (specularSize == -1)
            {
                // Higher glossiness gives a smaller highlight: glossiness 0.95 gives 0.35 × 0.05 +
                // 0.1 = 0.1175; glossiness 0.92 gives 0.128.
                specularSize = 0.35f * (1.0f - reflectGlossiness) + 0.1f;
            }
            material.SpecularAmount = specularAmount;
            material.SpecularSize = specularSize;
            if (material.MainTex == null)
            {
                // Without a main texture the texture contribution is set to zero.
                material.MainTexAmount = 0f;
            }
            //end legacy
            return material;
        }
        /// <summary>
        /// Returns mi when f is below it, ma when f is above it, otherwise f; mi is expected not to
        /// exceed ma.
        /// </summary>
        static float Clamp(float f, float mi, float ma)
        {
            return f < mi ? mi : (f > ma ? ma : f);
        }

        static float Clamp01(float f)
        {
            return Clamp(f, 0f, 1f);
        }
        /// <summary>
        /// Returns the named boolean, or defaultVal when the material has no properties, no boolean
        /// table or no such key.
        /// </summary>
        private static bool ParseBooleanProperty(SvfMaterial material, string prop, bool defaultVal)
        {
            if (material.Properties?.Booleans == null || !material.Properties.Booleans.ContainsKey(prop))
            {
                return defaultVal;
            }
            return material.Properties.Booleans[prop];
        }

        /// <summary>
        /// Returns the first value of the named scalar, or defaultVal when the material, its scalar
        /// table or the key is absent.
        /// </summary>
        private static float ParseScalarProperty(SvfMaterial material, string prop, float defaultVal)
        {
            if (material.Properties?.Scalars == null || !material.Properties.Scalars.ContainsKey(prop))
            {
                return defaultVal;
            }
            return material.Properties.Scalars[prop].Values[0];
        }

        /// <summary>
        /// Returns the first value of the named color, or defaultVal when the material, its color
        /// table or the key is absent.
        /// </summary>
        private static Color ParseColorProperty(SvfMaterial material, string prop, Color defaultVal)
        {
            if (material.Properties?.Colors == null || !material.Properties.Colors.ContainsKey(prop))
            {
                return defaultVal;
            }
            return material.Properties.Colors[prop].Values[0];
        }

        /// <summary>
        /// Follows the texture's first connection to another asset in the same group and returns
        /// the path stored under "unifiedbitmap_Bitmap", or null when the texture, the connected
        /// asset or that path is missing. scale is filled only when both U and V scales exist,
        /// otherwise it stays (1,1); amount stays 1 unless an RGB amount is present.
        /// </summary>
        private static string ParseTextureProperty(SvfMaterial material, SvfMaterialGroup group, string prop, out Vec2 scale, out float amount)
        {
            scale = Vec2.One;
            amount = 1;
            if (material.Textures == null || !material.Textures.ContainsKey(prop))
            {
                return null;
            }

            var connection = material.Textures[prop].Connections[0];
            var tex = group.Materials[connection];
            if (tex?.Properties.URIs == null || !tex.Properties.URIs.ContainsKey("unifiedbitmap_Bitmap"))
            {
                return null;
            }

            var textureUri = tex.Properties.URIs["unifiedbitmap_Bitmap"].Values[0];

            if (tex.Properties.Scalars.TryGetValue("texture_UScale", out var u) && tex.Properties.Scalars.TryGetValue("texture_VScale", out var v))
            {
                scale = new Vec2(u.Values[0], v.Values[0]);
            }

            if (tex.Properties.Scalars.TryGetValue("unifiedbitmap_RGBAmount", out var amountValue))
            {
                amount = amountValue.Values[0];
            }

            return textureUri;
        }
        #endregion

    }
}
