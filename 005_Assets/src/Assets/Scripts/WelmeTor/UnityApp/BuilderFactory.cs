/*
 * Loads a model folder into Unity: BIM records come from the SQLite file data.vrc, and the meshes
 * come from the binary file geometry.vrc. The database pass fills a dictionary keyed first by
 * record type and then by Guid, with projects, elements, levels, grid lines, filter and layer
 * collections, graphic overrides and viewports. It also queues one Unity-material task per
 * material row on the main-thread dispatcher queue. The geometry pass splits each mesh into one
 * trimmed submesh per material and starts an edge-computation task for each. It gives every mesh
 * instance to the RendererBuilder for its material and queues collider tasks, which build
 * GameObjects with MeshColliders on the main queue. Build runs this on a background task, waits
 * for the edge tasks, then waits for the collider tasks and renderer builds, and returns the
 * loaded records while the public counters drive GetProgress.
 */
using Dissonance;
using LanveVex;
using Mirror;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using BaseData = WelmeTor.BIM.BimData;
using UnityMeshSimplifier;
using WelmeTor.BIM;
using WelmeTor.FileStream;
using SQLiteConnection = WelmeTor.SQLite.SQLiteConnection;
using WelmeTor.FileStream.MaterialConverter;
using WelmeTor.Format;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Resources.Geometry;
using WelmeTor.Format.Util;
using WelmeTor.Integration.Unity;
using Mesh = UnityEngine.Mesh;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;
using Debug = UnityEngine.Debug;
using PropertyTable = WelmeTor.Format.Resources.PropertyTable;
using Property = WelmeTor.Format.Resources.Property;
using BlendModePortable = WelmeTor.FileStream.MaterialConverter.BlendModePortable;
using Parameters = WelmeTor.Format.Resources.Parameters;
using Transform = UnityEngine.Transform;
using UGCRow = WelmeTor.BIM.UGCRow;
using WelmeTor.UnityApp.UI;
using Project = WelmeTor.BIM.Project;
using UnityEngine.Profiling;
using Source = WelmeTor.Format.Source;
using UnityEngine.Rendering;

namespace WelmeTor.UnityApp
{
    /// <summary>
    /// Holds state shared by one load: the public dictionaries and counters are written by the
    /// reading pass, by background tasks and by main-queue continuations, and other code can read
    /// them while a Build is in progress.
    /// </summary>
    [Serializable]
    public class BuilderFactory
    {
        /// <summary>
        /// Root folder of the model; data.vrc, geometry.vrc and the "assets" texture folder are all
        /// resolved against it.
        /// </summary>
        public readonly string DirectoryPath;
        /// <summary>
        /// Supplies DefaultMaterial, the template each Unity material is copied from, and
        /// ColliderRoot, the parent of the whole collider hierarchy.
        /// </summary>
        public readonly BuilderOptions Options;
        /// <summary>
        /// Keyed by the converted material Guid; an entry exists only after that material's
        /// main-queue task has run, and the instance returned by RegisterMaterialUsage replaces the
        /// first copy.
        /// </summary>
        public readonly ConcurrentDictionary<Guid, UnityEngine.Material> Materials = new ConcurrentDictionary<Guid, UnityEngine.Material>();
        /// <summary>
        /// Maps a converted material Guid back to the integer row id that material had in the
        /// database.
        /// </summary>
        public readonly ConcurrentDictionary<Guid, int> OriginalMaterialId = new ConcurrentDictionary<Guid, int>();
        /// <summary>
        /// One entry per non-empty submesh, keyed by a Guid generated while reading geometry; its
        /// Edges are filled in later by the edge task started for that submesh.
        /// </summary>
        public readonly ConcurrentDictionary<Guid, NativeMeshInfo> NativeMeshes = new ConcurrentDictionary<Guid, NativeMeshInfo>();
        /// <summary>
        /// One task per non-empty submesh; Build waits on all of them before it starts any renderer
        /// build.
        /// </summary>
        private readonly List<Task> _edgeTasks = new List<Task>();
        private readonly List<Task> _colliderTask = new List<Task>();
        /// <summary>
        /// One builder per material Guid, each collecting every mesh instance drawn with that
        /// material.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, RendererBuilder> _rendererBuilders = new ConcurrentDictionary<Guid, RendererBuilder>();
        /// <summary>
        /// Set from the mesh count at the head of geometry.vrc; ProcessedMeshes then rises by one
        /// per mesh record, including records that have no instances.
        /// </summary>
        public int TotalMeshes;
        public int ProcessedMeshes;
        /// <summary>
        /// Stays zero until Build has counted collider tasks plus renderer builds, which is how
        /// GetProgress tells the reading phase from the task phase.
        /// </summary>
        public int TotalTasks;
        public int ProcessedColliderTasks;
        public int ProcessedRendererTasks;
        /// <summary>
        /// Counts GameObjects that actually received a MeshFilter and MeshCollider, not collider
        /// tasks.
        /// </summary>
        public int TotalColliders;
        public int TotalRenderers;
        /// <summary>
        /// Seconds spent on the database pass, measured before geometry reading starts.
        /// </summary>
        public float DBTime;
        public string Status;
        /// <summary>
        /// Incremented when an exception aborts the reading pass; failures caught inside
        /// table-level try blocks are only logged and not counted.
        /// </summary>
        public int Exceptions;
        /// <summary>
        /// Record type to (Guid to record); recreated at the start of every read and returned by
        /// Build.
        /// </summary>
        private Dictionary<Type, Dictionary<Guid, BaseData>> _loadedBimData;
        /// <summary>
        /// Project or layer Guid to the GameObject created for it under ColliderRoot, so every
        /// collider of the same project or layer shares one parent; it is not cleared between
        /// builds.
        /// </summary>
        private Dictionary<Guid, GameObject> _goHierarchyMap = new Dictionary<Guid, GameObject>();
        /// <summary>
        /// Prefab placements read from the tail of geometry.vrc after all meshes; entries are
        /// appended, never cleared here.
        /// </summary>
        public List<Prefab> RpcList = new List<Prefab>();

        #region constructor
        /// <summary>
        /// Only stores the folder and options; no file is touched until Build runs.
        /// </summary>
        public BuilderFactory(string directoryPath, BuilderOptions options)
        {
            DirectoryPath = directoryPath;
            Options = options;
        }

        #endregion

        /// <summary>
        /// Runs on the default scheduler and writes into the NativeMeshInfo already stored under
        /// the mesh Id, so that entry has to be added before this is called, as the geometry loop
        /// does.
        /// </summary>
        private Task NewEdgeTask(NativeMesh nativeMesh)
        {
            return Task.Factory.StartNew(() =>
            {
                NativeMeshes[nativeMesh.Id].Edges = nativeMesh.Vertices.ComputeEdges(nativeMesh.Triangles);
            });
        }

        /// <summary>
        /// Maps the reading phase to 0–50 and the task phase to 50–100. Example: 10 meshes with 4
        /// read and no tasks counted gives 50 × 0.4 = 20; later, 6 of 8 tasks done gives 50 + 50 ×
        /// 0.75 = 87.
        /// </summary>
        public int GetProgress()
        {
            // Guards the division before the mesh count is known or when the file has no meshes.
            if (TotalMeshes <= 0) return 0;
            if (TotalTasks <= 0) return (int)(50d * ((float)ProcessedMeshes / TotalMeshes));
            // Clamped because the processed task counters are bumped from several places and could
            // exceed the total.
            return Mathf.Clamp((int)(50d + 50d * ((float)(ProcessedColliderTasks + ProcessedRendererTasks) / TotalTasks)), 0, 100);
        }

        /// <summary>
        /// Runs the whole load on a background task; the collider continuations and material tasks
        /// run on the dispatcher's main queue, so those steps finish only as that queue is
        /// processed.
        /// </summary>
        public Task<Dictionary<Type, Dictionary<Guid, BaseData>>> Build()
        {
            return Task.Factory.StartNew(() =>
            {
                // Reads both files and fills _edgeTasks, _colliderTask and _rendererBuilders; any
                // failure inside it is logged and counted there rather than thrown.
                ReadFileAndBuildEdgeColliders();
                // Renderer builds are started only after every submesh's Edges has been computed.
                Task.WaitAll(_edgeTasks.ToArray());
                var tasks = new List<Task>();
                tasks.AddRange(_colliderTask);
                // Select is lazy, but ToArray below enumerates it once, so each builder's Build is
                // started exactly once.
                tasks.AddRange(_rendererBuilders.Values.Select(b => b.Build()));
                // From here GetProgress switches to its second half, counting finished collider
                // and renderer tasks.
                TotalTasks = tasks.Count;
                Task.WaitAll(tasks.ToArray());
                // The task lists and builders are cleared so a later Build starts empty;
                // NativeMeshes, Materials, OriginalMaterialId, RpcList and _goHierarchyMap keep
                // their contents.
                _edgeTasks.Clear();
                _colliderTask.Clear();
                _rendererBuilders.Clear();
                return _loadedBimData;
            });
        }

        /// <summary>
        /// Creates a builder for a material Guid on first request and returns that same builder on
        /// every later request for the same Guid.
        /// </summary>
        public RendererBuilder GetOrNewRendererBuilder(Guid materialId)
        {
            if (!_rendererBuilders.ContainsKey(materialId)) _rendererBuilders[materialId] = new RendererBuilder(materialId, this);
            return _rendererBuilders[materialId];
        }

        /// <summary>
        /// Two stages: a background task that may simplify the geometry, then a continuation on the
        /// main queue that builds one Unity Mesh and one GameObject per instance. The continuation
        /// is returned, so waiting on it covers both stages; null is returned only if scheduling
        /// itself throws.
        /// </summary>
        private Task NewColliderTask
        (
            NativeMesh mesh,
            List<NativeMeshInstance> meshInstances,
            Dictionary<NativeMeshInstance, Element> elementMap
        )
        {
            try
            {
                return Task.Factory.StartNew(() =>
                {
                    // Pre-simplify if mesh is too big. Physics have vertices limit
                    Vector3[] m_vertices = mesh.Vertices;
                    // The original arrays are used unchanged unless the vertex count crosses the
                    // threshold below.
                    int[] m_trianglesArray = mesh.Triangles;

                    // Above 655,350 vertices the mesh is simplified with quality 0.5, which asks
                    // the simplifier to keep about half of the triangles; the result is read back
                    // as submesh 0 because only one triangle list was added.
                    if (mesh.Vertices.Length > 655350)
                    {
                        float f = 0.5f;
                        Debug.Log($"Mesh {mesh.Id} is too big, vertices count: {m_vertices.Length}, simplify with quality {f}.");

                        MeshSimplifier mhb = new MeshSimplifier();

                        mhb.Vertices = mesh.Vertices;
                        mhb.AddSubMeshTriangles(mesh.Triangles);

                        mhb.SimplifyMesh(f);

                        m_vertices = mhb.Vertices;
                        m_trianglesArray = mhb.GetSubMeshTriangles(0);
                        Debug.Log($"Mesh {mesh.Id} is too big, new vertices count: {m_vertices.Length}, simplify done.");
                    }

                    // elementMap is passed through unchanged so the continuation can read it from
                    // the result tuple.
                    return (m_vertices, m_trianglesArray, elementMap);

                }).ContinueWith(t =>
                {
                    // Runs on the main queue because Unity Mesh, GameObject and component calls
                    // are made from here.
                    Vector3[] v = t.Result.Item1;

                    // An empty result still counts as a processed task, so progress can reach its
                    // total.
                    if (v == null || v.Length == 0)
                    {
                        ProcessedColliderTasks++;
                        return;
                    }
                    var m = new Mesh { name = mesh.Id.ToString() };
                    // A 16-bit index buffer addresses at most 65,535 vertices; a mesh with, say,
                    // 70,000 vertices switches to 32-bit indices before vertices are assigned.
                    if (t.Result.Item1.Length > 65535) m.indexFormat = IndexFormat.UInt32;
                    m.vertices = t.Result.Item1;
                    m.triangles = t.Result.Item2;
                    // Only positions and triangles were set, so normals and bounds are recomputed
                    // here.
                    m.RecalculateNormals();
                    m.RecalculateBounds();
                    // One Mesh is shared by every instance of this submesh; each instance gets its
                    // own GameObject.
                    foreach (var meshInstance in meshInstances)
                    {
                        // Instances with no element entry are skipped and get no GameObject.
                        if (t.Result.Item3.TryGetValue(meshInstance, out Element elementData))
                        {
                            // Falls back to ColliderRoot when the element's project is not among
                            // the loaded projects.
                            Transform parentTransform = Options.ColliderRoot;
                            if (_loadedBimData[typeof(Project)].TryGetValue(elementData.ProjectID, out BaseData proj))
                            {
                                // The project object is created on first use and reused through
                                // _goHierarchyMap for later instances and later tasks.
                                if (!_goHierarchyMap.TryGetValue(elementData.ProjectID, out GameObject projGO))
                                {
                                    projGO = new GameObject();
                                    projGO.transform.SetParent(Options.ColliderRoot);
                                    projGO.name = (proj as Project).GivenName;
                                    _goHierarchyMap.Add(elementData.ProjectID, projGO);
                                }
                                parentTransform = projGO.transform;
                                // Only collections whose Context is "Layer" become parents,
                                // created under the project object; if an element belongs to
                                // several layers, the last one met in the set's enumeration
                                // becomes the parent, and filter collections are ignored.
                                foreach (Guid collID in elementData.Collections)
                                {
                                    if (_loadedBimData[typeof(Collection)].TryGetValue(collID, out BaseData coll))
                                    {
                                        if ((coll as Collection).Context == "Layer")
                                        {
                                            if (!_goHierarchyMap.TryGetValue(collID, out GameObject collGO))
                                            {
                                                collGO = new GameObject();
                                                collGO.transform.SetParent(projGO.transform);
                                                collGO.name = (coll as Collection).GivenName;
                                                _goHierarchyMap.Add(collID, collGO);
                                            }
                                            parentTransform = collGO.transform;
                                        }
                                    }
                                }
                            }
                            // Registers the element's meta before the GameObject exists, so it is
                            // present even when adding components fails below.
                            BIMManager.AddOrGetMeta<ElementMeta>(elementData.ID, new ElementMeta(elementData));
                            var go = new GameObject { name = meshInstance.Id.ToString() };
                            go.transform.SetParent(parentTransform);
                            // Copies the 4×4 matrix read from geometry.vrc into the local
                            // transform under the chosen parent.
                            meshInstance.Transform.ExtractTransform(go.transform);
                            // On failure any component already added is destroyed and the instance
                            // is skipped, so it gets no layer, no count and no mesh-instance meta.
                            try
                            {
                                go.AddComponent<MeshFilter>().sharedMesh = m;
                                go.AddComponent<MeshCollider>().sharedMesh = m;
                            }
                            catch (Exception e)
                            {
                                if (go.GetComponent<MeshFilter>()) UnityEngine.Object.Destroy(go.GetComponent<MeshFilter>());
                                if (go.GetComponent<MeshCollider>()) UnityEngine.Object.Destroy(go.GetComponent<MeshCollider>());
                                Debug.Log("Warning Physics Assign failed for " + meshInstance.Id + "\n" + e.Message + "\n" + e.StackTrace);
                                continue;
                            }

                            // Every collider object is put on the "Inspection" layer.
                            go.layer = LayerMask.NameToLayer("Inspection");
                            TotalColliders++;
                            // The lambda sets PhysicsGameObject and ElementData on the meta it
                            // receives, so these two fields always point at this GameObject and
                            // element.
                            BIMManager.AddOrGetMeta<MeshInstanceMeta>(meshInstance.Id, new MeshInstanceMeta(go, elementData), mimeta =>
                            {
                                mimeta.PhysicsGameObject = go;
                                mimeta.ElementData = elementData;
                            });
                        }
                    }

                    // Counted once per task, whatever the number of instances.
                    ProcessedColliderTasks++;

                }, Dispatcher.MainQueueTaskScheduler());
            }
            catch (Exception e)
            {
                // Only exceptions raised while creating or scheduling the tasks reach this catch;
                // exceptions inside the tasks surface on the returned task.
                Debug.Log("Warning Physics " + e.Message + "\n" + e.StackTrace);
                return null;
            }

        }

        /// <summary>
        /// When the name starts with the separator, the text between the first and second separator
        /// is returned, so "‹sep›name‹sep›rest" gives "name"; a name without the leading separator,
        /// an empty string or null is returned as is.
        /// </summary>
        private string ParseTileTextureName(string rawTileTextureName)
        {
            string textureSeparator = MaterialConverter.TextureFilenameSeparator;
            if (!string.IsNullOrEmpty(rawTileTextureName) && rawTileTextureName.StartsWith(textureSeparator, StringComparison.Ordinal))
            {
                return rawTileTextureName.Split(new string[] { textureSeparator }, StringSplitOptions.None)[1];
            }
            return rawTileTextureName;
        }

        /// <summary>
        /// Looks for the file in the "assets" folder; when it is missing, the bytes stay null but a
        /// TextureData is still returned with the file type taken from the extension.
        /// </summary>
        private TextureData ReadTexture(string textureName)
        {
            textureName = ParseTileTextureName(textureName);
            var texPath = Path.Combine(DirectoryPath, "assets", textureName);
            byte[] texData = null;
            if (File.Exists(texPath))
            {
                texData = File.ReadAllBytes(texPath);
            }
            var texFileType = TextureData.GetFileTypeFromExtension(Path.GetExtension(texPath));
            return new TextureData(textureName, texFileType, texData);
        }

        /// <summary>
        /// Reads every row of session/ugc.vrc under the given path. Returns false when the file is
        /// missing or the query throws; ugcs is never null, but it may hold rows added before a
        /// failure.
        /// </summary>
        public static bool TryGetUGCDirect(string path, out List<WelmeTor.Format.Resources.UGC> ugcs)
        {
            var directoryPath = Path.Combine(path, "session");
            var dbpath = Path.Combine(directoryPath, "ugc.vrc");

            ugcs = new List<WelmeTor.Format.Resources.UGC>();
            if (!File.Exists(dbpath))
            {
                return false;
            }
            using (var conn = new SQLiteConnection(dbpath, true))
            {
                try
                {
                    var rows = conn.Query<UGCRow>("select * from ugc");

                    foreach (UGCRow row in rows)
                    {
                        // An unparseable update time leaves the default DateTime instead of
                        // failing the row.
                        DateTime.TryParse(row.updateTime, out DateTime t);
                        ugcs.Add(new WelmeTor.Format.Resources.UGC()
                        {
                            _id = row._id,
                            uid = row.uid,
                            type = row.type,
                            parameters = row.parameters,
                            updateTime = t,
                            disabled = row.disabled,
                        });
                    }

                    return true;
                }
                catch (Exception e)
                {
                    Debug.Log("[Loader] Error on ugcs: " + e);
                    return false;
                }

            }
        }

        /// <summary>
        /// Opens data.vrc for each call and looks up one property row by its integer id; -1 is
        /// rejected before the file is opened.
        /// </summary>
        public bool TryGetRawPropertyFromSourceID(int id, out Property prop)
        {
            prop = null;
            if (id == -1) return false;
            var directoryPath = Path.Combine(DirectoryPath, "data.vrc");

            using (var conn = new SQLiteConnection(directoryPath, true))
            {
                try
                {
                    // Either a null result or an exception from the lookup ends in false with prop
                    // left null.
                    var p = conn.Get<WelmeTor.BIM.PropertyTable>(id);
                    if (p == null) return false;
                    // Fills gaps: an empty Guid becomes a random one (different on every call), an
                    // empty SourceType becomes "Revit", and an empty ResourceId becomes the
                    // numeric Id as text.
                    prop = new Property()
                    {
                        Guid = p.Guid == Guid.Empty ? System.Guid.NewGuid() : p.Guid,
                        ProjectId = p.ProjectId,
                        Id = p.Id,
                        FamilyId = p.FamilyId,
                        Name = p.Name,
                        SourceType = string.IsNullOrEmpty(p.SourceType) ? "Revit" : p.SourceType,
                        ResourceId = string.IsNullOrEmpty(p.ResourceId) ? p.Id.ToString() : p.ResourceId,
                        Category = p.Category,
                        LevelId = p.LevelId,
                        Parameters = Parameters.Deserialize(p.Parameters),
                    };
                    return true;
                }
                catch (Exception e)
                {
                    conn.Close();
                    Debug.Log("[Loader] Error on getting property: " + e);
                    return false;
                }
            }

        }

        /// <summary>
        /// Reads the database first and geometry.vrc second; the geometry pass depends on the
        /// lookups built from the database (material ids, elements by group id, layers and
        /// filters), so the order cannot be swapped.
        /// </summary>
        private void ReadFileAndBuildEdgeColliders()
        {
            // Database material row id to converted material Guid; geometry.vrc refers to
            // materials by this integer id.
            var materialIds = new Dictionary<int, Guid>();
            // Caches texture data by file name so a texture shared by several materials is read
            // from disk once.
            var textureData = new ConcurrentDictionary<string, TextureData>();
            // Keyed by (mesh record index, instance index within that mesh), the same pair the
            // geometry loop builds for each instance.
            var layerLookUp = new Dictionary<Tuple<int, int>, List<Collection>>();
            _loadedBimData = new Dictionary<Type, Dictionary<Guid, BaseData>>();
            // Property row Id to its Element; the geometry file's per-instance group id is looked
            // up here.
            var groupIdToElementMap = new Dictionary<int, Element>();
            var masterProject = new Project();
            // Group id to the filter GraphicOverride that applies to it.
            var groupIdToFilterMap = new Dictionary<int, GraphicOverride>();
            int projectCount = 0;

            var dbTimer = new Stopwatch();
            // An exception outside the inner try blocks skips the rest of both passes and is
            // handled by the outer catch.
            try
            {
                dbTimer.Start();
                Status = "Reading BIM data...";
                var directoryPath = Path.Combine(DirectoryPath, "data.vrc");

                using (var conn = new SQLiteConnection(directoryPath, true))
                {
                    // parse manifest data for master project
                    if (Guid.TryParse(GlobalData.Manifest.GUID, out Guid masterGuid1))
                    {
                        // The master project takes its identity from the global manifest, and both
                        // its ID and ProjectID are set to the manifest Guid.
                        projectCount++;
                        masterProject.ProjectID = masterGuid1;
                        masterProject.ID = masterGuid1;
                        masterProject.GivenName = GlobalData.Manifest.FileName;
                        masterProject.SourceID = masterGuid1.ToString();
                        masterProject.SourceSoftware = GlobalData.Manifest.Source.Type.ToString();
                        masterProject.SourceVersion = GlobalData.Manifest.Version;

                        try
                        {
                            // Each meta row is matched by key; a value that does not parse as a
                            // double leaves the field at its default, and ModelUnit is written to
                            // the global HttpClientHub.MeasurementSystem instead of the project.
                            conn.Table<MetaTable>().ToList().ForEach(x =>
                            {

                                if (x.Key == "Altitude" && double.TryParse(x.Value, out double p))
                                {
                                    masterProject.Altitude = p;
                                }
                                if (x.Key == "Latitude" && double.TryParse(x.Value, out double q))
                                {
                                    masterProject.Latitude = q;
                                }
                                if (x.Key == "Longitude" && double.TryParse(x.Value, out double r))
                                {
                                    masterProject.Longitude = r;
                                }
                                if (x.Key == "NSOffset" && double.TryParse(x.Value, out double s))
                                {
                                    masterProject.NSOffset = s;
                                }
                                if (x.Key == "EWOffset" && double.TryParse(x.Value, out double t))
                                {
                                    masterProject.EWOffset = t;
                                }
                                if (x.Key == "Elevation" && double.TryParse(x.Value, out double u))
                                {
                                    masterProject.Elevation = u;
                                }
                                if (x.Key == "ProjectNorth" && double.TryParse(x.Value, out double v))
                                {
                                    masterProject.TrueNorth = v;
                                }
                                if (x.Key == "ModelUnit" && double.TryParse(x.Value, out double w))
                                {
                                    HttpClientHub.MeasurementSystem = w;
                                }

                            });
                        }
                        catch (System.Exception e)
                        {
                            Debug.Log("[Loader] Unable to get Meta table from database. " + e);
                        }

                        // The master project is added first, so a manifest row with the same Guid
                        // cannot replace it.
                        if (!_loadedBimData.ContainsKey(typeof(Project)))
                        {
                            _loadedBimData[typeof(Project)] = new Dictionary<Guid, BaseData>();
                        }
                        if (!_loadedBimData[typeof(Project)].ContainsKey(masterGuid1))
                        {
                            _loadedBimData[typeof(Project)].Add(masterGuid1, masterProject);
                        }

                        // grab submodels
                        try
                        {
                            // Each manifest row with a parseable GUID becomes a sub-project whose
                            // ProjectID is the master's ID; a row repeating the master Guid is
                            // neither added again nor counted.
                            conn.Table<ManifestTable>().ToList().ForEach(x =>
                            {
                                if (Guid.TryParse(x.GUID, out Guid modelGuid))
                                {
                                    var proj = new Project();
                                    proj.SourceVersion = x.Version;
                                    proj.ProjectID = masterProject.ID;
                                    proj.SourceSoftware =
                                        Source.GetSourceType(x.SourceType).ToString();
                                    proj.SourceVersion = x.Version;
                                    proj.ID = modelGuid;
                                    proj.SourceID = modelGuid.ToString();
                                    proj.GivenName = x.FileName;

                                    if (!_loadedBimData[typeof(Project)].ContainsKey(modelGuid))
                                    {
                                        _loadedBimData[typeof(Project)].Add(modelGuid, proj);
                                    }

                                    if (proj.ID != masterProject.ID)
                                    {
                                        projectCount++;
                                    }
                                }
                            });
                        }
                        catch (System.Exception e)
                        {
                            Debug.Log("[Loader] Unable to get manifest table from database. " + e);
                        }
                    }

                    // The count is zero only when the manifest GUID did not parse, because
                    // sub-models are read only inside that branch; the method then returns with
                    // _loadedBimData empty and no geometry read.
                    if (projectCount == 0)
                    {
                        Debug.LogError("[Loader] No valid Project found");
                        return;
                    }
                    // Every property row becomes an Element with no geometry or collections yet;
                    // an empty Guid gets a random ID and an empty ProjectId falls back to the
                    // master project.
                    conn.Table<PropertyTable>().ToList().ForEach(x =>
                    {
                        var element = new Element();
                        if (BIMManager.TryGetIFCGuidFromPropertyParams(new Property()
                        {
                            Category = x.Category,
                            Guid = x.Guid,
                            Id = x.Id,
                            Name = x.Name,
                            SourceType = x.SourceType,
                            FamilyId = x.FamilyId,
                            ResourceId = x.ResourceId,
                            LevelId = x.LevelId,
                            Parameters = Parameters.Deserialize(x.Parameters)
                        }, out string ifcGUID))
                        {
                            // Rows whose parameters yield an IFC Guid are also registered in the
                            // manager's IFC-Guid-to-id cache.
                            BIMManager.Instance.PopulateIFCGuidToEleIDCache(ifcGUID, x.Id);
                        }
                        element.SourceID = x.Id.ToString();
                        // With duplicate row Ids the first element keeps the group id slot, while
                        // each row's element is still added to the loaded data under its own ID.
                        if (!groupIdToElementMap.ContainsKey(x.Id))
                        {
                            groupIdToElementMap[x.Id] = element;
                        }
                        element.ID = x.Guid == System.Guid.Empty ? System.Guid.NewGuid() : x.Guid;
                        element.ProjectID = x.ProjectId == System.Guid.Empty ? masterProject.ID : x.ProjectId;
                        element.GeometryInstances = new HashSet<Guid>();
                        element.Collections = new HashSet<Guid>();
                        if (!_loadedBimData.ContainsKey(typeof(Element)))
                        {
                            _loadedBimData[typeof(Element)] = new Dictionary<Guid, BaseData>();
                        }
                        if (!_loadedBimData[typeof(Element)].ContainsKey(element.ID))
                        {
                            _loadedBimData[typeof(Element)].Add(element.ID, element);
                        }
                    });

                    try
                    {
                        // Each level gets a fresh random ID, so level IDs differ from one load to
                        // the next; an empty ProjectId falls back to the master project.
                        conn.Table<LevelTable>().ToList().ForEach(levelT =>
                        {
                            var newlevel = new WelmeTor.BIM.Level();
                            newlevel.Elevation = levelT.Elevation;
                            newlevel.ProjectElevation = (float)levelT.ProjectElevation;
                            newlevel.ID = Guid.NewGuid();
                            newlevel.GivenName = levelT.Name;
                            newlevel.SourceID = levelT.SourceId.ToString();
                            newlevel.ProjectID = levelT.ProjectId == System.Guid.Empty ? masterProject.ProjectID : levelT.ProjectId;
                            if (!_loadedBimData.ContainsKey(typeof(WelmeTor.BIM.Level)))
                            {
                                _loadedBimData[typeof(WelmeTor.BIM.Level)] = new Dictionary<Guid, BaseData>();
                            }
                            if (_loadedBimData[typeof(WelmeTor.BIM.Level)].ContainsKey(newlevel.ID))
                            {
                                Debug.Log("[Loader] Adding generated level failed for: " + newlevel.GivenName);
                                return;
                            }

                            _loadedBimData[typeof(WelmeTor.BIM.Level)].Add(newlevel.ID, newlevel);
                        });
                    }
                    catch (System.Exception e)
                    {
                        Debug.Log("[Loader] Unable to get Level table from database. " + e);
                    }


                    try
                    {
                        // Copies both endpoints of each grid line; when two rows share a Guid the
                        // first one is kept and the later one is logged and dropped.
                        conn.Table<GridLineTable>().ToList().ForEach(glT =>
                        {
                            WelmeTor.Format.Resources.GridLine gl = glT.ToGridLine();
                            var newgl = new WelmeTor.BIM.GridLine();
                            newgl.PointA_x = gl.End1.X;
                            newgl.PointA_y = gl.End1.Y;
                            newgl.PointA_z = gl.End1.Z;
                            newgl.PointB_x = gl.End2.X;
                            newgl.PointB_y = gl.End2.Y;
                            newgl.PointB_z = gl.End2.Z;
                            newgl.GivenName = gl.Name;
                            newgl.SourceID = gl.Id.ToString();
                            newgl.ID = gl.Guid == System.Guid.Empty ? System.Guid.NewGuid() : gl.Guid;
                            newgl.ProjectID = gl.ProjectId == System.Guid.Empty ? masterProject.ID : gl.ProjectId;
                            if (!_loadedBimData.ContainsKey(typeof(WelmeTor.BIM.GridLine)))
                            {
                                _loadedBimData[typeof(WelmeTor.BIM.GridLine)] = new Dictionary<Guid, BaseData>();
                            }
                            if (_loadedBimData[typeof(WelmeTor.BIM.GridLine)].ContainsKey(newgl.ID))
                            {
                                Debug.Log("[Loader] Adding generated gridline failed for: " + newgl.GivenName);
                                return;
                            }

                            _loadedBimData[typeof(WelmeTor.BIM.GridLine)].Add(newgl.ID, newgl);
                        });
                    }
                    catch (System.Exception e)
                    {
                        Debug.Log("[Loader] Unable to get gridline table from database. " + e);
                    }
                    // Reading and texture loading happen on this thread, while building the Unity
                    // material is queued to the main queue; those tasks are not added to any list,
                    // so Build does not wait for them.
                    conn.Table<MaterialTable>().ToList().ForEach(m =>
                    {
                        if (BIMManager.Instance.RunMaterialConverterDebug)
                        {
                            MaterialConverter.DebugLogCallback = (x => Debug.Log("Material " + x));
                            MaterialConverter.DebugLogWarningCallback = (x => Debug.LogWarning("Material " + x));
                        }
                        var matjson = MaterialConverter.DeserializeJson(m.Data);

                        var material = MaterialConverter.GetMaterialFromMaterialJson(matjson, m.Id);
                        string mainTexFileName = "";
                        string bumpTexFileName = "";
                        string debugName = material.Name;
                        // Recorded before the texture work so geometry.vrc can resolve this row id
                        // to the converted Guid even if the material task later fails.
                        materialIds[m.Id] = material.Id;
                        OriginalMaterialId[material.Id] = m.Id;
                        if (material.MainTex != null)
                        {
                            // A texture whose file name is "<Unnamed>" is looked up by its texture
                            // name instead.
                            mainTexFileName = material.MainTex.TextureFileName == "<Unnamed>" ? material.MainTex.TextureName : material.MainTex.TextureFileName;
                            if (!textureData.ContainsKey(mainTexFileName))
                            {
                                textureData[mainTexFileName] = ReadTexture(mainTexFileName);
                            }
                        }
                        if (material.BumpMap != null)
                        {
                            bumpTexFileName = material.BumpMap.TextureFileName == "<Unnamed>" ? material.BumpMap.TextureName : material.BumpMap.TextureFileName;
                            if (!textureData.ContainsKey(bumpTexFileName))
                            {
                                textureData[bumpTexFileName] = ReadTexture(bumpTexFileName);
                            }
                        }

                        Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    // A material Guid that appears twice reuses the first Unity
                                    // material instead of making another copy of the template.
                                    if (!Materials.ContainsKey(material.Id))
                                    {
                                        Materials[material.Id] = new UnityEngine.Material(Options.DefaultMaterial) { name = debugName };
                                    }
                                    Texture2D mainTex = null;
                                    Texture2D bumpTex = null;

                                    if (material.MainTex != null)
                                    {
                                        bool switchBlend;
                                        mainTex = TextureSupport.GetTexture(material, material.MainTex, textureData[mainTexFileName], out switchBlend);
                                        // A texture found to be transparent switches the blend
                                        // mode to CutoutWithAlpha when the material allows it;
                                        // this happens before the shader setup below reads the
                                        // material.
                                        if (switchBlend && material.SwitchToCutoutWithAlphaIfTransparentTexture)
                                        {
                                            material.Mode = BlendModePortable.CutoutWithAlpha;
                                        }
                                    }
                                    if (material.BumpMap != null)
                                    {
                                        bool switchBlend;
                                        bumpTex = TextureSupport.GetTexture(material, material.BumpMap, textureData[bumpTexFileName], out switchBlend);
                                        if (switchBlend && material.SwitchToCutoutWithAlphaIfTransparentTexture)
                                        {
                                            material.Mode = BlendModePortable.CutoutWithAlpha;
                                        }
                                    }

                                    var mat = Materials[material.Id];
                                    TweakerShaderSupport.CreateTweakerShader(material, mat, mainTex, bumpTex);

                                    WelmeTorRenderControl.UseInstanceDataInTexture(mat, true);
                                    // The registered instance replaces the copy stored above, so
                                    // later lookups get the registered material.
                                    Materials[material.Id] = WelmeTorRenderControl.RegisterMaterialUsage(mat, true, true);
                                } catch (Exception e)
                                {
                                    Debug.Log("[Builder] Material generation error:\n" + e);
                                }
                            }, CancellationToken.None,
                            TaskCreationOptions.None, Dispatcher.MainQueueTaskScheduler());
                    });
                    try
                    {
                        // Each filter becomes a "Filter" collection under the master project with
                        // a random ID, plus a GraphicOverride that points at that collection.
                        conn.Table<FilterTable>().ToList().ForEach(fT =>
                        {
                            var filter = Filter.Deserialize(fT.Data);
                            var newColl = new Collection();
                            newColl.SourceID = filter.Id.ToString();
                            newColl.Hidden = false;
                            newColl.ElementIDs = new HashSet<Guid>();
                            newColl.GivenName = filter.Name;
                            newColl.ProjectID = masterProject.ID;
                            newColl.SyncKey = filter.Name;
                            newColl.Context = "Filter";

                            newColl.ID = Guid.NewGuid();
                            if (!_loadedBimData.ContainsKey(typeof(Collection)))
                            {
                                _loadedBimData[typeof(Collection)] = new Dictionary<Guid, BaseData>();
                            }
                            if (_loadedBimData[typeof(Collection)].ContainsKey(newColl.ID))
                            {
                                Debug.Log("[Loader] Adding generated layer failed for: " + newColl.GivenName);
                            }
                            else
                            {
                                _loadedBimData[typeof(Collection)].Add(newColl.ID, newColl);
                            }
                            var graphicOverride = new GraphicOverride();
                            graphicOverride.CollectionID = newColl.ID;
                            graphicOverride.Hidden = !filter.IsFilterVisible;
                            graphicOverride.SyncKey = $"{filter.Name} C";
                            graphicOverride.Tint_a = (float)filter.ForegroundColor.a;
                            // Colour channels are converted from 0–255 gamma values to linear with
                            // an exponent of 2.2; for example 128 gives (128/255)^2.2 ≈ 0.22.
                            // Alpha is copied without scaling.
                            graphicOverride.Tint_g = (float)Mathf.Pow((float)filter.ForegroundColor.g / 255, 2.2f);
                            graphicOverride.Tint_r = (float)Mathf.Pow((float)filter.ForegroundColor.r / 255, 2.2f);
                            graphicOverride.Tint_b = (float)Mathf.Pow((float)filter.ForegroundColor.b / 255, 2.2f);
                            // When the filter's elements are hidden, the tint is replaced by the
                            // invisible colour constant, overriding the colour set above.
                            if (!filter.AreFilterElementsVisible)
                            {
                                graphicOverride.Tint_a = GraphicOverrideMeta.INVISIBILE_COLOR.a;
                                graphicOverride.Tint_g = GraphicOverrideMeta.INVISIBILE_COLOR.g;
                                graphicOverride.Tint_r = GraphicOverrideMeta.INVISIBILE_COLOR.r;
                                graphicOverride.Tint_b = GraphicOverrideMeta.INVISIBILE_COLOR.b;
                            }
                            graphicOverride.ProjectID = masterProject.ID;
                            graphicOverride.ID = Guid.NewGuid();
                            graphicOverride.SourceID = newColl.SourceID;
                            graphicOverride.GivenName = filter.Name;

                            if (!_loadedBimData.ContainsKey(typeof(GraphicOverride)))
                            {
                                _loadedBimData[typeof(GraphicOverride)] = new Dictionary<Guid, BaseData>();
                            }
                            if (_loadedBimData[typeof(GraphicOverride)].ContainsKey(graphicOverride.ID))
                            {
                                Debug.Log("[Loader] Adding generated layer failed for: " + graphicOverride.GivenName);
                            }
                            else
                            {
                                _loadedBimData[typeof(GraphicOverride)].Add(graphicOverride.ID, graphicOverride);
                            }

                            foreach (var id in filter.ElementIds)
                            {
                                groupIdToFilterMap[id] = graphicOverride;
                            } // clobbering in the dict is expected, last filter wins (redundancies aren't destructive)
                        });
                    }
                    catch (System.Exception e)
                    {
                        Debug.Log("[Loader] Unable to get Filter table from database. " + e);
                    }

                    // Unlike the neighbouring tables, this loop is not wrapped in its own try, so
                    // a failure here ends the whole read through the outer catch.
                    conn.Table<LayerTable>().ToList().ForEach(l =>
                    {
                        var layer = l.Parse();
                        var newColl = new Collection();
                        newColl.Context = "Layer";
                        // An empty layer Guid gets a random ID; Hidden is the inverse of the
                        // layer's visibility flag.
                        newColl.ID = l.Id == Guid.Empty ? System.Guid.NewGuid() : l.Id;
                        newColl.ProjectID = l.ProjectId == System.Guid.Empty ? masterProject.ID : l.ProjectId;
                        newColl.ElementIDs = new HashSet<Guid>();
                        newColl.GivenName = layer.Name;
                        newColl.Hidden = !layer.Visibility;
                        if (!_loadedBimData.ContainsKey(typeof(Collection)))
                        {
                            _loadedBimData[typeof(Collection)] = new Dictionary<Guid, BaseData>();
                        }
                        if (_loadedBimData[typeof(Collection)].ContainsKey(newColl.ID))
                        {
                            Debug.Log("[Loader] Adding generated layer failed for: " + newColl.GivenName);
                        }
                        else
                        {
                            _loadedBimData[typeof(Collection)].Add(newColl.ID, newColl);
                        }

                        // The layer lists instance indices per mesh record index; each pair
                        // becomes a layerLookUp key, and one instance can collect several layers.
                        foreach (var kv in layer.MeshInstances)
                        {
                            foreach (var nmi in kv.Value)
                            {
                                var key = Tuple.Create(kv.Key, nmi);
                                if (!layerLookUp.ContainsKey(key))
                                {
                                    layerLookUp.Add(key, new List<Collection>());
                                }
                                layerLookUp[key].Add(newColl);
                            }
                        }
                    });

                    try
                    {
                        // Viewport IDs and project IDs are taken as stored; when a Guid repeats,
                        // the first viewport is kept.
                        conn.Table<ViewportTable>().ToList().ForEach(x =>
                        {
                            var vp = x.Parse();
                            var newVP = new WelmeTor.BIM.Viewport();
                            newVP.Forward_x = vp.ForwardDirection.X;
                            newVP.Forward_y = vp.ForwardDirection.Y;
                            newVP.Forward_z = vp.ForwardDirection.Z;
                            newVP.Up_x = vp.UpDirection.X;
                            newVP.Up_y = vp.UpDirection.Y;
                            newVP.Up_z = vp.UpDirection.Z;
                            newVP.Pos_x = vp.WorldPosition.X;
                            newVP.Pos_y = vp.WorldPosition.Y;
                            newVP.Pos_z = vp.WorldPosition.Z;

                            newVP.GivenName = vp.Name;

                            newVP.ProjectID = vp.ProjectId;
                            newVP.ID = vp.Id;
                            if (!_loadedBimData.ContainsKey(typeof(WelmeTor.BIM.Viewport)))
                            {
                                _loadedBimData[typeof(WelmeTor.BIM.Viewport)] = new Dictionary<Guid, BaseData>();
                            }
                            if (!_loadedBimData[typeof(WelmeTor.BIM.Viewport)].ContainsKey(newVP.ID))
                            {
                                _loadedBimData[typeof(WelmeTor.BIM.Viewport)].Add(newVP.ID, newVP);
                            }

                        });
                    }
                    catch (System.Exception e)
                    {
                        Debug.Log("[Loader] Unable to get viewport table from database. " + e);
                    }

                }
                dbTimer.Stop();
                // Covers only the database pass, including queuing the material tasks but not
                // running them.
                DBTime = (float)dbTimer.Elapsed.TotalSeconds;

                Status = "Reading geometry...";
                // Layout: int32 mesh count; per mesh a length-prefixed skipped block, int32
                // material count, then per material an int32 material id, int32 triangle count and
                // three int32 indices per triangle; then vertex data and the instances; prefabs
                // follow the last mesh.
                using (var stream = File.OpenRead(Path.Combine(DirectoryPath, "geometry.vrc")))
                using (var reader = new BinaryReader(stream))
                {
                    // Created once on first need and shared by every instance that has no layer
                    // entry.
                    Collection defaultLayer = null;
                    int meshCount = reader.ReadInt32();
                    TotalMeshes = meshCount;
                    for (var i = 0; i < meshCount; i++)
                    {
                        reader.ReadBytes(reader.ReadInt32()); //Skips this mesh
                        var materialCount = reader.ReadInt32();
                        var meshIds = new Guid[materialCount];
                        var meshMaterialIds = new Guid[materialCount];
                        List<List<int>> materialTris = new List<List<int>>();
                        for (var j = 0; j < materialCount; j++)
                        {
                            var id = reader.ReadInt32();
                            // A material id with no database row gets a fresh Guid so its submesh
                            // still has a material key, but no Unity material is queued for it.
                            if (!materialIds.ContainsKey(id))
                            {
                                materialIds[id] = Guid.NewGuid();
                            }

                            meshMaterialIds[j] = materialIds[id];
                            var meshTriangles = new List<int>();
                            // The count is in triangles, so a value of 2 reads six indices.
                            var meshTriLength = reader.ReadInt32();
                            for (var k = 0; k < meshTriLength; k++)
                            {
                                meshTriangles.Add(reader.ReadInt32());
                                meshTriangles.Add(reader.ReadInt32());
                                meshTriangles.Add(reader.ReadInt32());
                            }
                            materialTris.Add(meshTriangles);
                        }

                        var nVertices = reader.ReadInt32();
                        var vertices = new List<Vector3>();
                        var uv = new List<Vector2>();

                        // Each vertex is 8 floats of 4 bytes, 32 bytes in all: floats 0–2 are the
                        // position and 6–7 the UV; the rest are not used here. For example, 100
                        // vertices read 3,200 bytes.
                        FastArraySerializer.AsFloatArray(reader.ReadBytes(nVertices * 4 * 8),
                            farray =>
                            {
                                for (var n = 0; n < nVertices; n++)
                                {
                                    vertices.Add(new Vector3(farray[n * 8], farray[n * 8 + 1], farray[n * 8 + 2]));
                                    uv.Add(new Vector2(farray[n * 8 + 6], farray[n * 8 + 7]));

                                }
                            });

                        // Each material's submesh keeps only the vertices its triangles use,
                        // renumbered in first-use order; indices [5, 9, 5] become vertices [v5,
                        // v9] and indices [0, 1, 0].
                        for (var j = 0; j < materialCount; j++)
                        {
                            var originalIndices = new Dictionary<int, int>();
                            var trimmedVertices = new List<Vector3>();
                            var trimmedUv = new List<Vector2>();
                            var trimmedIndices = new List<int>();

                            foreach (var index in materialTris[j])
                            {
                                if (!originalIndices.TryGetValue(index, out int idx))
                                {
                                    originalIndices[index] = trimmedVertices.Count;
                                    idx = trimmedVertices.Count;
                                    trimmedVertices.Add(vertices[index]);
                                    trimmedUv.Add(uv[index]);
                                }

                                trimmedIndices.Add(idx);

                            }
                            // A material with no triangles leaves meshIds[j] as Guid.Empty, which
                            // the later loops use to skip it.
                            if (trimmedVertices.Count == 0)
                            {
                                continue;
                            }

                            meshIds[j] = Guid.NewGuid();

                            var nativeMesh = new NativeMesh()
                            {
                                Id = meshIds[j],
                                Vertices = trimmedVertices.ToArray(),
                                UV = trimmedUv.ToArray(),
                                Triangles = trimmedIndices.ToArray(),
                            };

                            // Stored before the edge task starts, because that task writes Edges
                            // into this entry.
                            NativeMeshes[meshIds[j]] = new NativeMeshInfo()
                            {
                                NativeMesh = nativeMesh,
                            };

                            _edgeTasks.Add(NewEdgeTask(nativeMesh));
                        }

                        // A mesh with no instances still counts as processed; its submeshes and
                        // edge tasks stay queued, but no collider task is created for it.
                        var nMeshInstance = reader.ReadInt32();
                        if (nMeshInstance == 0)
                        {
                            Debug.LogWarning("[Loader] Mesh Instance does not exist for " + i);
                            ProcessedMeshes++;
                            continue;
                        }
                        var meshInstancesByMeshId = new Dictionary<int, List<NativeMeshInstance>>();
                        var elementMap = new Dictionary<NativeMeshInstance, Element>();
                        for (var j = 0; j < nMeshInstance; j++)
                        {
                            var groupId = reader.ReadInt32();
                            // An unknown group id gets a new element under the master project that
                            // is kept only in groupIdToElementMap, so later instances with the
                            // same group id reuse it.
                            if (!groupIdToElementMap.TryGetValue(groupId, out Element element))
                            {
                                element = new Element();
                                element.ID = Guid.NewGuid();
                                element.ProjectID = masterProject.ID;
                                element.SourceID = groupId.ToString();
                                element.GeometryInstances = new HashSet<Guid>();
                                element.Collections = new HashSet<Guid>();
                                groupIdToElementMap.Add(groupId, element);

                            }
                            var transform = new NativeTransform();
                            // Reads 16 floats and stores them as transform[row, column], with the
                            // row index in the outer loop.
                            for (var k = 0; k < 4; k++)
                            {
                                for (var u = 0; u < 4; u++)
                                {
                                    transform[k, u] = reader.ReadSingle();
                                }
                            }

                            // Tuples compare by value, so this (mesh index, instance index) pair
                            // finds the entry built from the layer table.
                            var key = Tuple.Create(i, j);
                            if (!layerLookUp.TryGetValue(key, out List<Collection> collection))
                            {
                                Collection defaultColl = new Collection();
                                if (defaultLayer != null) defaultColl = defaultLayer;
                                else
                                {
                                    defaultColl.Context = "Layer";
                                    defaultColl.ElementIDs = new HashSet<Guid>();
                                    defaultColl.Hidden = false;
                                    defaultColl.GivenName = "Default Layer";
                                    defaultColl.ID = Guid.NewGuid();
                                    defaultColl.ProjectID = masterProject.ID;
                                    defaultLayer = defaultColl;
                                    if (!_loadedBimData.ContainsKey(typeof(Collection)))
                                    {
                                        _loadedBimData[typeof(Collection)] = new Dictionary<Guid, BaseData>();
                                    }
                                    if (_loadedBimData[typeof(Collection)].ContainsKey(defaultColl.ID))
                                    {
                                        Debug.Log("[Loader] Adding generated layer failed for: " + defaultColl.GivenName);
                                    }
                                    else
                                    {
                                        _loadedBimData[typeof(Collection)].Add(defaultColl.ID, defaultColl);
                                    }
                                }
                                collection = new List<Collection>() { defaultColl };
                            }

                            // Membership is recorded both ways: the layer lists the element, and
                            // the element lists the layer.
                            foreach (var coll in collection)
                            {
                                if (!coll.ElementIDs.Contains(element.ID)) coll.ElementIDs.Add(element.ID);
                                if (!element.Collections.Contains(coll.ID)) element.Collections.Add(coll.ID);
                            }
                            // Filter membership is added only when the group id has a filter and
                            // that filter's collection is in the loaded data.
                            if (groupIdToFilterMap.TryGetValue(groupId, out GraphicOverride filter) && _loadedBimData.TryGetValue(typeof(Collection), out Dictionary<Guid, BaseData> collDict) && collDict.TryGetValue(filter.CollectionID, out BaseData filterColl))
                            {
                                Collection filterCollection = filterColl as Collection;
                                if (filterCollection.ElementIDs == null) filterCollection.ElementIDs = new HashSet<Guid>();
                                if (!filterCollection.ElementIDs.Contains(element.ID)) filterCollection.ElementIDs.Add(element.ID);
                                if (element.Collections == null) element.Collections = new HashSet<Guid>();
                                if (!element.Collections.Contains(filterCollection.ID)) element.Collections.Add(filterCollection.ID);
                            }


                            // Creates one instance per non-empty submesh; all of them share the
                            // same transform object and element.
                            for (var k = 0; k < materialCount; k++)
                            {
                                if (meshIds[k] == Guid.Empty) continue; // skip when mesh is empty
                                var meshInstance = new NativeMeshInstance()
                                {
                                    Id = Guid.NewGuid(),
                                    MeshId = meshIds[k],
                                    MaterialId = meshMaterialIds[k],
                                    Transform = transform,
                                };
                                elementMap[meshInstance] = element;
                                element.GeometryInstances.Add(meshInstance.Id);
                                if (!meshInstancesByMeshId.ContainsKey(k))
                                {
                                    meshInstancesByMeshId[k] = new List<NativeMeshInstance>();
                                }

                                meshInstancesByMeshId[k].Add(meshInstance);
                                // The same instance also goes to the renderer builder for its
                                // material, so colliders and renderers share instance Guids.
                                GetOrNewRendererBuilder(meshInstance.MaterialId).MeshInstances.Add(meshInstance);
                            }
                        }

                        // One collider task per submesh that has geometry and at least one
                        // instance; every task receives the same elementMap for this mesh record.
                        for (var j = 0; j < materialCount; j++)
                        {
                            if (!NativeMeshes.ContainsKey(meshIds[j])) continue;
                            if (!meshInstancesByMeshId.ContainsKey(j)) continue;
                            if (meshIds[j] == Guid.Empty) continue; // skip when mesh is empty
                            _colliderTask.Add(NewColliderTask(NativeMeshes[meshIds[j]].NativeMesh, meshInstancesByMeshId[j], elementMap));
                        }

                        ProcessedMeshes++;
                    }

                    // Attempt to read in prefab information
                    var nPrefab = reader.ReadInt32();
                    // Each prefab is one type byte and five floats: position x, y, z, then
                    // rotation and height; the last three slots of the eight-float array stay
                    // unused.
                    for (var i = 0; i < nPrefab; i++)
                    {
                        var type = (Prefab.PrefabTypes)Enum.ToObject(typeof(Prefab.PrefabTypes), reader.ReadByte());

                        var farr = new float[8];
                        for (var j = 0; j < 5; j++)
                        {
                            farr[j] = reader.ReadSingle();
                        }

                        RpcList.Add(new Prefab
                        {
                            PrefabType = type,
                            Position = new WelmeTor.Format.Resources.Geometry.Vector3(farr[0], farr[1], farr[2]),
                            Rotation = farr[3],
                            Height = farr[4],
                        });
                    }
                }
            }
            catch (Exception e)
            {
                // Anything read or queued before the failure stays in place, so Build still waits
                // on those tasks and returns partial data.
                Debug.LogWarning("[Loader] Error on read mesh" + e);
                Status = "Error on reading mesh...";
                Exceptions++;
            }
            // Only the local lookups are cleared; the elements and collections they referred to
            // remain reachable through _loadedBimData.
            layerLookUp.Clear();
            groupIdToElementMap.Clear();
        }
    }
}
