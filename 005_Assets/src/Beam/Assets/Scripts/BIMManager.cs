using Kino;
using Newtonsoft.Json;
using static RenderTools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using BaseData = WelmeTor.BIM.BimData;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using WelmeTor.BIM;
using WelmeTor.FileStream;
using SQLiteConnection = WelmeTor.SQLite.SQLiteConnection;
using WelmeTor.Format;
using WelmeTor.Format.Resources;
using WelmeTor.Integration.Unity;
using WelmeTor.Viewer;
using UniRx;
using WelmeTor;
using WelmeTor.UnityApp.Network;
using Debug = UnityEngine.Debug;
using Input = UnityEngine.Input;
using Object = UnityEngine.Object;
using WelmeTor.UnityApp.UI;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;
using Color = UnityEngine.Color;
using Ray = UnityEngine.Ray;
using Transform = UnityEngine.Transform;
using Material = UnityEngine.Material;
using Level = WelmeTor.BIM.Level;
using GridLine = WelmeTor.BIM.GridLine;
using Viewport = WelmeTor.UnityApp.ViewportWithClippingPlanes;
using Property = WelmeTor.Format.Resources.Property;

namespace WelmeTor.UnityApp
{
    /// <summary>
    /// Main manager for BIM data, Right now it handle package geomety loading and 
    /// map organization, later expand to data abstraction.
    /// </summary>
    public class BIMManager : MonoBehaviour
    {
        /// <summary>
        /// Singleton set in Awake; a second component destroys itself there. The static accessors
        /// below log a warning and return an empty or default result while it is null.
        /// </summary>
        public static BIMManager Instance;
        [SerializeField] WelmeTor.Viewer.SceneBuilderManager sceneBuilder;
        /// <summary>
        /// Chooses the mode for the whole class; everything outside the class should read it
        /// through UseSceneBuilder rather than this field.
        /// </summary>
        [SerializeField] bool _useSceneBuilder = false;
        // temp dev
        public bool RunMaterialConverterDebug = false;

        /// <summary>
        /// Mode switch used by every static helper. With no manager yet, it falls back to whether a
        /// SceneBuilderManager exists, so static callers still get a usable answer before Awake has
        /// run.
        /// </summary>
        public static bool UseSceneBuilder
        {
            get
            {
                if (Instance == null)
                {
                    Debug.Log("[VRC BIM manager] Manager does not exist, unable to handle");
                    return (WelmeTor.Viewer.SceneBuilderManager.Instance!=null);
                }
                return Instance._useSceneBuilder;
            }
        }
        

        [SerializeField] string _customPlaceableObjectFolder;
        // we keep both for transition to bounds that doesn't count into scene/model scale
        [SerializeField] Bounds _originalSceneBound;
        /// <summary>
        /// Same size as _originalSceneBound but centered at the origin, which is where the model
        /// sits after both roots are moved by -SceneOffSet.
        /// </summary>
        [SerializeField] Bounds _sceneBound;
        /// <summary>
        /// _originalSceneBound multiplied by the welcome-room scale; used to lift the scaled model
        /// above the table and to aim the thumbnail camera.
        /// </summary>
        [SerializeField] Bounds _scaledSceneBound;
        /// <summary>
        /// the scene bounding box. This is not the same as the minimap bound
        /// after this value is finalized, do not modify it.
        /// </summary>
        public Bounds SceneBound => _sceneBound;

        /// <summary>
        /// Root that model objects hang under: the scene builder's transform in that mode,
        /// otherwise the collider root.
        /// </summary>
        public static Transform BaseTransform => UseSceneBuilder ? SceneBuilderManager.Instance.transform : Instance._colliderRoot;

        // temp
        [Header("PackObject Prefab")]
        public GameObject[] PrefabTrees;
        /// <summary>
        /// Each prefab array is indexed through InstantiateRPC, which cycles through its entries;
        /// an empty or unset array makes that type produce no object.
        /// </summary>
        public GameObject[] PrefabShrubs;
        public GameObject[] PrefabVehicles;
        public GameObject[] PrefabPeoples;

        /// <summary>
        /// Values are cast from each RPC entry's prefab type, so their order must match the numbers
        /// stored in the data; None and any value outside the list produce nothing.
        /// </summary>
        public enum PrefabTypes : byte
        {
            None,
            Tree,
            Shrub,
            Vehicle,
            People
        }

        /// <summary>
        /// Picks the array for the type and cycles through it with index modulo length, so with
        /// three tree prefabs index 5 uses entry 2. Returns null for None, unknown types and empty
        /// arrays; GenerateRPC skips those entries. The object is spawned at pos with no rotation
        /// and renamed to the type name.
        /// </summary>
        GameObject InstantiateRPC(PrefabTypes type, int index, Vector3 pos)
        {
            GameObject go;
            switch (type)
            {
                case PrefabTypes.Tree:
                    if (PrefabTrees == null || PrefabTrees.Length == 0) return null;
                    go = Instantiate(PrefabTrees[index % PrefabTrees.Length], pos, Quaternion.identity);
                    break;
                case PrefabTypes.Shrub:
                    if (PrefabShrubs == null || PrefabShrubs.Length == 0) return null;
                    go = Instantiate(PrefabShrubs[index % PrefabShrubs.Length], pos, Quaternion.identity);
                    break;
                case PrefabTypes.Vehicle:
                    if (PrefabVehicles == null || PrefabVehicles.Length == 0) return null;
                    go = Instantiate(PrefabVehicles[index % PrefabVehicles.Length], pos, Quaternion.identity);
                    break;
                case PrefabTypes.People:
                    if (PrefabPeoples == null || PrefabPeoples.Length == 0) return null;
                    go = Instantiate(PrefabPeoples[index % PrefabPeoples.Length], pos, Quaternion.identity);
                    break;
                default:
                    return null;
            }
            // Every branch that reaches here has assigned go; the early returns cover the cases
            // with nothing to spawn.
            go.name = type.ToString();
            return go;
        }

        [Header("Loader")]
        [Header("Options")]
        [SerializeField] Material _lineMaterial;
        /// <summary>
        /// Parent of the collider objects the factory builds; grandchildren under children whose
        /// name contains "door" are treated as doors, and it is moved and scaled together with the
        /// renderer root.
        /// </summary>
        [SerializeField] Transform _colliderRoot;
        /// <summary>
        /// Parent of the rendered geometry; LoadFromFile expects each child's first child to carry
        /// the edge-line MeshRenderer, and GenerateRPC adds the RPC tree beneath it.
        /// </summary>
        [SerializeField] Transform _rendererRoot;

        /// <summary>
        /// Keyed by filter source id. ToggleFilterState only flips keys already present and logs a
        /// warning for any other id.
        /// </summary>
        public UniRx.ReactiveDictionary<string, bool> FilterStates = new UniRx.ReactiveDictionary<string, bool>();

        // -------------------- CACHE -------------------------
        public Dictionary<Type, Dictionary<Guid, BIMDataMeta>> BIMMetaDB = new Dictionary<Type, Dictionary<Guid, BIMDataMeta>>();
        /// <summary>
        /// Maps a project or layer sync key (the keys of ProjectStates and LayerStates) back to the
        /// Guid of its meta, so string-based toggles can reach the reactive visibility on the meta.
        /// </summary>
        private Dictionary<string, Guid> nameToGuidMapForProjectAndLayer = new Dictionary<string, Guid>();
        // variable that cache RPC remap
        private Dictionary<int, Element> _groupIDRemap = new Dictionary<int, Element>();
        // -------------------- Layer --------------------------
        public ReactiveDictionary<string, int> UGCStates = new ReactiveDictionary<string, int>();
        // map the project source key to a list of layer source key. The key for projects and layers are unique
        private Dictionary<string, List<string>> _projectLayerMap = new Dictionary<string, List<string>>();
        // map the layer source key to its project source key. The key for projects and layers are unique
        private Dictionary<string, string> _layerProjectMap = new Dictionary<string, string>();
        // state bool, true for on. Key is the Project id (Guid in string for BIM , project file name for rpc). true so project are visible by default
        public ReactiveDictionary<string, bool> ProjectStates = new ReactiveDictionary<string, bool>();
        // state bool, key is the layer id(Guid in string for BIM , project_name + layer name for rpc). For BIM, project id should be included for uniqueness
        // RPC layers will be separated by project, while BIM will show everything in one. (false so layers are not shown when project is loaded)
        public ReactiveDictionary<string, bool> LayerStates = new ReactiveDictionary<string, bool>();
        /// <summary>
        /// gameObject to store RPC by project. The key is the file name with RPC- prepended for each project
        /// </summary>
        private Dictionary<string, GameObject> _rpcObjectLayerMap = new Dictionary<string, GameObject>();
        // ----------------------- Doors --------------------------
        /// <summary>
        /// key = EleID, value = Door Index
        /// </summary>
        public ReactiveDictionary<int, int> HiddenDoors = new ReactiveDictionary<int, int>();
        /// <summary>
        /// Set after element processing: false when at least one door was found and door handling
        /// was wired, true otherwise.
        /// </summary>
        public ReactiveProperty<bool> _noDoors = new ReactiveProperty<bool>(false);
        /// <summary>
        /// The IFC guid to id
        /// </summary>
        private readonly Dictionary<string, int> _ifcToEleIDCache = new Dictionary<string, int>();

        // ------------------- Elements ----------------------------
        /// <summary>
        /// Editor only function. All element in the hidden list
        /// </summary>
        public HashSet<int> HiddenBIMElements = new HashSet<int>();
        /// <summary>
        /// Hidden list for mutli-select
        /// Key = element id, value = ref count due to components on the same element being selected.
        /// </summary>
        public Dictionary<int, int> SelectedBIMObject = new Dictionary<int, int>();
        /// <summary>
        /// Highlighter per selected element id, created on the first selection and destroyed when
        /// the selection count returns to zero.
        /// </summary>
        private Dictionary<int, MeshHighlighter> _generatedHighlighter = new Dictionary<int, MeshHighlighter>();

        // ------------------------- Managing Bim Data ------------------------------
        [Header("Status")]
        Stopwatch _loadTimer; // always on for timerStatus
        /// <summary>
        /// Inspector-visible loading figures, written every frame by the subscription in
        /// LoadFromFile.
        /// </summary>
        [SerializeField] int _buildProgress;
        [SerializeField] float _halfTime;
        [SerializeField] float _totalTime;
        [SerializeField] BuilderFactory _factory;
        [SerializeField] int _totalRendererCount;
        [SerializeField] int _totalColliderCount;
        /// <summary>
        /// Events are static and fire in this order during a load: loading started, model loading
        /// finished (metas prepared, welcome room loaded), scene-and-thumbnail finished (only once
        /// a thumbnail exists), then scene loading finished.
        /// </summary>
        public delegate void OnSceneLoadingStarted();
        public delegate void OnSceneLoadingFinished();
        public delegate void OnModelLoadingFinished();
        public delegate void OnSceneLoadedAndThumbnailDone();

        public static event OnSceneLoadingStarted SceneLoadingStartedHandler;
        public static event OnSceneLoadingFinished SceneLoadingFinishedHandler;
        public static event OnModelLoadingFinished ModelLoadingFinishedHandler;
        public static event OnSceneLoadedAndThumbnailDone SceneAndThumbnailFinishedHandler;

        /// <summary>
        /// Set from many reactive callbacks in one frame and consumed once in LateUpdate, so a bulk
        /// visibility change costs one render apply and one minimap invalidation instead of one per
        /// mesh instance.
        /// </summary>
        static bool MeshInstanceApplyRequired;
        static bool MinimapInvalidationRequired;

        /// <summary>
        /// A Guid is 16 bytes, so its base64 form is always 24 characters; this string is the sync
        /// key for projects and the prefix of layer keys when several projects are loaded. ToGuid
        /// reverses it.
        /// </summary>
        string ToBase64String(Guid guid) => Convert.ToBase64String(guid.ToByteArray());
        Guid ToGuid(string base64) => new Guid(Convert.FromBase64String(base64));

        public int GetLoadProgress()
        {
            // Progress as reported by the factory, which only exists after LoadFromFile has run.
            return _factory.GetProgress();
        } 
        
        /// <summary>
        /// More detailed loading status
        /// </summary>
        /// <returns></returns>
        public string GetLoadStatus()
        {
            // Returns the factory's own status until the build has completed with no exceptions;
            // after that, the messages this class sets while preparing the scene and waiting for
            // the server.
            return _loaderDone ? _loadStatus : _factory.Status;
        }
        /// <summary>
        /// Builds RPC objects (trees, shrubs, vehicles, people) under one "- RPC" project root with
        /// one child layer per prefab type, registers those keys in the project, layer and RPC
        /// maps, and grows _originalSceneBound. LoadFromFile calls it before _sceneBound is derived
        /// so these objects count in the scene size.
        /// </summary>
        private void GenerateRPC()
        {
            Stopwatch w = new Stopwatch();
            int rpcNum = 0;


            if (_factory.RpcList.Count > 0)
            {
                w.Start();
                //these are objects kept in the root 
                ProjectStates["- RPC"] = true;
                GameObject rpc_root = new GameObject();
                rpc_root.name = "- RPC";
                rpc_root.transform.SetParent(_rendererRoot);
                _rpcObjectLayerMap["- RPC"] = rpc_root;


                // Each entry gives a prefab type, a position, a target height and a rotation about
                // the vertical axis.
                foreach (WelmeTor.Format.Resources.Geometry.Prefab p in _factory.RpcList)
                {
                    GameObject prefab_parent;
                    // One layer per prefab type: the key is "- RPC " followed by the type's string
                    // form, and the first entry of a type creates its layer object and map
                    // entries.
                    string layerKey = "- RPC " + p.PrefabType;
                    if (!_rpcObjectLayerMap.TryGetValue(layerKey, out prefab_parent))
                    {
                        //setup layer mapping 
                        _layerProjectMap[layerKey] = "- RPC";
                        if (!_projectLayerMap.ContainsKey("- RPC")) _projectLayerMap["- RPC"] = new List<string>();
                        _projectLayerMap["- RPC"].Add(layerKey);
                        LayerStates[layerKey] = true;

                        prefab_parent = new GameObject();
                        prefab_parent.transform.SetParent(rpc_root.transform);
                        _rpcObjectLayerMap[layerKey] = prefab_parent;
                        prefab_parent.name = layerKey;
                    }

                    // rpcNum grows for every entry, including ones that spawn nothing, so
                    // consecutive entries of the same type step through that type's prefab
                    // variants.
                    GameObject tree = InstantiateRPC((PrefabTypes)p.PrefabType, rpcNum, new Vector3(p.Position.X, p.Position.Y, p.Position.Z));

                    rpcNum++;

                    if (tree == null) continue;
                    // Uniform scale that makes the prefab as tall as the data asks, measured on
                    // the freshly spawned prefab: a target height of 6 with a prefab 2 units tall
                    // gives scale 3.
                    float treeTargetScale = p.Height / WelmeTor.Integration.Unity.Boundings.GetBounds(tree).size.y;
                    tree.transform.position = new Vector3(p.Position.X, p.Position.Y, p.Position.Z);
                    tree.transform.localScale = new Vector3(treeTargetScale, treeTargetScale, treeTargetScale);
                    // Adds the object's top point, not its whole bounds, so tall RPC objects raise
                    // the scene bound even where no model geometry reaches.
                    _originalSceneBound.Encapsulate(tree.transform.position + Vector3.up * p.Height);
                    tree.transform.Rotate(new Vector3(0, p.Rotation, 0));
                    tree.name = p.PrefabType.ToString();
                    tree.transform.parent = prefab_parent.transform;
                }
                w.Stop();
                Debug.Log($"[VRC BIM Manager] {_factory.RpcList.Count} rpc processed" + (float)w.Elapsed.TotalSeconds);
            }
        }

        /// <summary>
        /// Coroutine that turns raw BIM data into cached metas, yielding a frame after each data
        /// type so loading is spread over frames. Order matters: projects must be registered before
        /// collections, because layer keys need the project's meta, SyncKey and the project count;
        /// element binding then needs project, collection and override metas. It ends by loading
        /// the welcome room, waiting for the server side and starting the network session.
        /// </summary>
        IEnumerator ProcessBIMData(Dictionary<Type, Dictionary<Guid, BaseData>> bimbasedata)
        {

            Debug.Log("start processing bim data");
            _loadTimer.Restart();
            int projectCount = 0;
            Stopwatch individualTimer = new Stopwatch();

            // Graphic overrides are only read in beta, and only those whose collection exists in
            // the same data set get a meta.
            if (GlobalData.Options.IsBeta && bimbasedata.TryGetValue(typeof(GraphicOverride), out var overrideDict))
            {
                individualTimer.Start();
                foreach (var o in overrideDict)
                {
                    GraphicOverride goveride = o.Value as GraphicOverride;
                    if (bimbasedata.TryGetValue(typeof(Collection), out var collectionDict))
                    {
                        if (collectionDict.TryGetValue(goveride.CollectionID, out var c))
                        {
                            AddOrGetMeta(o.Key, new GraphicOverrideMeta(goveride));
                        }
                    }
                }
                individualTimer.Stop();
                Debug.Log($"[VRC BIM Manager] {overrideDict.Count} filters created" + (float)individualTimer.Elapsed.TotalSeconds);
                yield return null;
            }

            // Each level, grid line and viewport is cached under its own meta type so the lazy
            // lists below can read them by type.
            if (bimbasedata.TryGetValue(typeof(Level), out var levelDict))
            {
                individualTimer.Restart();
                foreach (var l in levelDict)
                {
                    AddOrGetMeta(l.Key, new LevelMeta(l.Value as Level));
                }
                individualTimer.Stop();
                Debug.Log($"[VRC BIM Manager] {levelDict.Count} levels created" + (float)individualTimer.Elapsed.TotalSeconds);
                yield return null;
            }

            if (bimbasedata.TryGetValue(typeof(GridLine), out var gridlineDict))
            {
                individualTimer.Restart();
                foreach (var l in gridlineDict)
                {
                    AddOrGetMeta(l.Key, new GridLineMeta(l.Value as GridLine));
                }
                individualTimer.Stop();
                Debug.Log($"[VRC BIM Manager] {gridlineDict.Count} gridlines created" + (float)individualTimer.Elapsed.TotalSeconds);
                yield return null;
            }

            if (bimbasedata.TryGetValue(typeof(Project), out var projectDict))
            {
                individualTimer.Restart();
                foreach (var l in projectDict)
                {
                    // A project is the master when its ID equals its ProjectID; MasterProject
                    // picks the first such meta for site information.
                    AddOrGetMeta(l.Key, new ProjectMeta(l.Value as Project, l.Value.ID == l.Value.ProjectID));
                    string mapKey = ToBase64String(l.Key);

                    // The base64 key is written back onto the data as SyncKey and also keys
                    // ProjectStates, the name-to-Guid map and the project-to-layers map.
                    l.Value.SyncKey = mapKey;
                    // A project starts visible unless the data marks it hidden.
                    ProjectStates[mapKey] = !l.Value.Hidden;
                    nameToGuidMapForProjectAndLayer[mapKey] = l.Key;
                    _projectLayerMap[mapKey] = new List<string>();
                    // Projects from one specific source software disable the double-sided UI
                    // button, and if double-sided rendering is on it is switched off.
                    bool enableDoubleSidedDisabledOnSketchUpModels = (l.Value as Project).SourceSoftware == "SketchUp";
                    if (enableDoubleSidedDisabledOnSketchUpModels)
                    {
                        ReactiveStruct.GetGlobalDict("UI").SetValue("DoubleSidedButtonDisabled", enableDoubleSidedDisabledOnSketchUpModels);
                        if (enableDoubleSidedDisabledOnSketchUpModels && ReactiveStruct.GetGlobalDict("Settings").GetValue<bool>("DoubleSided"))
                        {
                            ReactiveStruct.GetGlobalDict("Settings").SetValue("DoubleSided", false);
                        }
                    }
                    projectCount++;
                }
                individualTimer.Stop();
                Debug.Log($"[VRC BIM Manager] {projectDict.Count} projects created" + (float)individualTimer.Elapsed.TotalSeconds);
                yield return null;
            }

            if (bimbasedata.TryGetValue(typeof(WelmeTor.BIM.Viewport), out var viewPortDict))
            {
                individualTimer.Restart();
                foreach (var l in viewPortDict)
                {
                    AddOrGetMeta(l.Key, new ViewportMeta(l.Value as WelmeTor.BIM.Viewport));
                }
                individualTimer.Stop();
                Debug.Log($"[VRC BIM Manager] {viewPortDict.Count} viewports created" + (float)individualTimer.Elapsed.TotalSeconds);
                yield return null;
            }

            if (bimbasedata.TryGetValue(typeof(Collection), out var collectionDict2))
            {
                individualTimer.Restart();
                int numlayer = 0;
                foreach (var l in collectionDict2)
                {
                    // AddOrGetMeta returns an existing meta if this id was already registered, so
                    // the collection read here is the cached one.
                    Collection c = AddOrGetMeta(l.Key, new CollectionMeta(l.Value as Collection)).BIMData as Collection;
                    // Only collections with Context "Layer" whose project has a meta become
                    // toggleable layers; other collections are still cached for element
                    // visibility.
                    if (c.Context == "Layer" && TryGetMeta(c.ProjectID, out ProjectMeta projmeta))
                    {   
                        // With a single project the key is the layer's given name alone, e.g.
                        // "Walls"; with several it is the 24-character project key, a bar and the
                        // name, so same-named layers in different projects stay apart.
                        string key = (projectCount == 1 ? "" : ToBase64String(c.ProjectID) + "|") + c.GivenName;

                        // Layer states mirror the data's hidden flag at load time.
                        LayerStates[key] = !c.Hidden;
                        c.SyncKey = key;
                        nameToGuidMapForProjectAndLayer[key] = l.Key;
                        _layerProjectMap[key] = projmeta.BIMData.SyncKey;
                        if (!_projectLayerMap.ContainsKey(projmeta.BIMData.SyncKey)) _projectLayerMap[projmeta.BIMData.SyncKey] = new List<string>();
                        _projectLayerMap[projmeta.BIMData.SyncKey].Add(key);
                        numlayer++;
                    }
                }
                individualTimer.Stop();
                Debug.Log($"[VRC BIM Manager] {collectionDict2.Count} collections created, {numlayer} are layers" + (float)individualTimer.Elapsed.TotalSeconds);
                yield return null;
            }

            individualTimer.Restart();
            // link to elementMeta
            foreach (var pair in GetAllMetaOf<ElementMeta>())
            {

                // Every element gets its render colour and collider state bound to the visibility
                // of its own meta, its project and its collections.
                ElementMeta elemeta = (ElementMeta)pair.Value;
                Element element = (Element)pair.Value.BIMData;
                // Elements whose project has no meta are skipped and get no reactive binding.
                if (!TryGetMeta(element.ProjectID, out ProjectMeta parentProj)) continue;

                // Starts at "no override colour"; each matching override is combined in turn, and
                // a visible override replaces the running colour with its tint while a hidden one
                // passes the previous colour through, so the last visible matching override wins.
                ReactiveProperty<Color> overrideColorStream = new ReactiveProperty<Color>(GraphicOverrideMeta.NO_COLOR);

                foreach (var p in GetAllMetaOf<GraphicOverrideMeta>())
                {
                    if (element.Collections.Contains((p.Value.BIMData as GraphicOverride).CollectionID))
                    {
                        var goveride = p.Value.BIMData as GraphicOverride;
                        overrideColorStream = overrideColorStream.CombineLatest((p.Value as GraphicOverrideMeta).Visibility.DistinctUntilChanged(), (l, r) => r ? new Color((float)goveride.Tint_r, (float)goveride.Tint_g, (float)goveride.Tint_b, (float)goveride.Tint_a) : l).ToReactiveProperty();
                    }
                }

                // Applies the current state straight away to each of the element's mesh instances
                // and raises both frame flags, so the scene is right before any stream emits.
                foreach (var g in element.GeometryInstances)
                {
                    if (TryGetMeta(g, out MeshInstanceMeta m))
                    {
                        WelmeTorRenderControl.GetGlobalInstance().MeshInstanceSetVisibleWithColor(m.LookupUV, elemeta.Visibility.Value ? overrideColorStream.Value : GraphicOverrideMeta.INVISIBILE_COLOR);
                        m.PhysicsGameObject?.SetActive(elemeta.Visibility.Value);
                        MinimapInvalidationRequired = true;
                        MeshInstanceApplyRequired = true;
                    }
                }


                // An element is visible only while both it and its project are visible; the
                // physics stream combines collider activity the same way.
                var finalVisStream = elemeta.Visibility.DistinctUntilChanged().CombineLatest(parentProj.Visibility.DistinctUntilChanged(), (l, r) => l && r).ToReactiveProperty();
                var finalPhysicsStream = elemeta.Physics.DistinctUntilChanged().CombineLatest(parentProj.Physics.DistinctUntilChanged(), (l, r) => l && r).ToReactiveProperty();
                // Each collection the element belongs to ANDs its own visibility and physics in;
                // hiding any one of them hides the element.
                foreach (var cid in element.Collections)
                {
                    if (TryGetMeta(cid, out CollectionMeta cm))
                    {
                        // filters only take part outside of beta when they are not filters
                        if ((cm.BIMData as Collection).Context != "Filter" || GlobalData.Options.IsBeta)
                        {
                            finalVisStream = finalVisStream.DistinctUntilChanged().CombineLatest(cm.Visibility, (l, r) => l && r).ToReactiveProperty();
                            finalPhysicsStream = finalPhysicsStream.DistinctUntilChanged().CombineLatest(cm.Physics, (l, r) => l && r).ToReactiveProperty();
                            

                            // Inside the collection loop the matching overrides are combined
                            // again, and here a hidden override yields "no colour" instead of
                            // passing the previous colour through.
                            foreach (var p in GetAllMetaOf<GraphicOverrideMeta>())
                            {
                                if (element.Collections.Contains((p.Value.BIMData as GraphicOverride).CollectionID))
                                {
                                    var goveride = p.Value.BIMData as GraphicOverride;
                                    overrideColorStream = overrideColorStream.CombineLatest((p.Value as GraphicOverrideMeta).Visibility.DistinctUntilChanged(), (l, r) => r ? new Color((float)goveride.Tint_r, (float)goveride.Tint_g, (float)goveride.Tint_b, (float)goveride.Tint_a) : GraphicOverrideMeta.NO_COLOR).ToReactiveProperty();
                                }
                            }
                        }
                    }

                }
                // Final binding: while visible the element shows the override colour, otherwise
                // the invisible colour, written to every mesh instance and batched through the
                // frame flag. AddTo ties the subscription to this component's lifetime.
                overrideColorStream.DistinctUntilChanged().CombineLatest(finalVisStream.DistinctUntilChanged(), (l, r) => r ? l : GraphicOverrideMeta.INVISIBILE_COLOR).Subscribe(x =>
                {
                    if(element == null || element.GeometryInstances == null)
                    {
                        return;
                    }
                    foreach (var g in element.GeometryInstances)
                    {
                        if (TryGetMeta(g, out MeshInstanceMeta m))
                        {
                            WelmeTorRenderControl.GetGlobalInstance().MeshInstanceSetVisibleWithColor(m.LookupUV, x);
                            MeshInstanceApplyRequired = true;
                        }
                    }

                }).AddTo(this);
                // Collider activity follows the physics stream; it only invalidates the minimap
                // because render data is untouched.
                finalPhysicsStream.DistinctUntilChanged().Subscribe(x =>
                {
                    // no mesh instance apply required
                    foreach (var g in element.GeometryInstances)
                    {
                        if (TryGetMeta(g, out MeshInstanceMeta m))
                        {
                            m.PhysicsGameObject?.SetActive(x);
                            MinimapInvalidationRequired = true;
                        }
                    }

                }).AddTo(this);
            }


            //after all BIM element are done. start the door
            if (Doors.Count > 0)
            {
                PrepareDoorHandling();
                _noDoors.Value = false;
            }
            else
            {
                _noDoors.Value = true;
            }

            // Custom placeable objects come from folders found for the loaded folder name; nothing
            // is built when there are none.
            List<DirectoryInfo> customPlaceableObjectDirs = Settings.GetCustomPlacedObjects(GlobalData.Options.FolderName);
            if (customPlaceableObjectDirs != null && customPlaceableObjectDirs.Count > 0)
            {
                CustomPlaceableObjects.BuildObjects(customPlaceableObjectDirs.Select(dir => dir.FullName).ToList());
            }
            individualTimer.Stop();
            Debug.Log($"[VRC BIM Manager] Element visibility binded, finishing...." + (float)individualTimer.Elapsed.TotalSeconds);


            yield return null;

            // Reading GridLines here also fills its cache; the UI hides grid controls when no grid
            // line is relevant to the scene.
            ReactiveStruct.SetGlobalValue("UI", "NoGrid", GridLines.Count == 0);
            // Free up dics (the metadics can still go)
            bimbasedata.Clear();

            _loadTimer.Stop();
            Debug.Log("[VRC BIM Manager] Meta prepared in : " + (float)_loadTimer.Elapsed.TotalSeconds + " seconds");

            // Forces one render apply in the next LateUpdate so the welcome-room setup starts from
            // applied mesh-instance data.
            MeshInstanceApplyRequired = true;
            LoadWelcomeRoom();
            ModelLoadingFinishedHandler?.Invoke();

            // While a backend is configured, waits frame by frame until status colours, tag
            // colours and the issue hub have loaded and the hub allows continuing, showing a
            // localized connecting message.
            while (HttpClientHub.Instance.BackEndID != HubStrings.NONE && (!StatusInputController.ColorLoadedStatus || !TagInputController.ColorLoadedType || !UGCManager.IssueHubLoaded || !HttpClientHub.Instance.continueIfTrue))
            {
                _loadStatus = StringExtensions.Localize("Connecting to ") + HttpClientHub.Instance.BackEndID + "...";
                yield return null;
            }
            yield return null;
            _loadStatus = "Connecting to server...";

            // Multi-user sessions take the server address from options and host unless running as
            // a client; otherwise an offline session starts.
            if (GlobalData.Options.MultiUser)
            {
                NetworkManager.Instance.ServerAddress = GlobalData.Options.ServerAddress;
                NetworkManager.Instance.IsHost = !GlobalData.Options.IsClient;
                NetworkManager.Instance.BeginSession();
            }
            else
            {
                NetworkManager.Instance.BeginOfflineSession();
            }
            yield return null;
            // When the thumbnail already exists the scene-and-thumbnail event fires now; otherwise
            // TakeThumbnail fires it later.
            if (ThumbnailDone)
            {
                SceneAndThumbnailFinishedHandler?.Invoke();
            }
            SceneLoadingFinishedHandler?.Invoke();
            // Notifies SceneUpdateStream subscribers with the incremented load count.
            _sceneUpdates.OnNext(++_sceneUpdateCount);
        }

        private Bounds GetRecenteredBoundingBox(Bounds encapsulated)
        {
            // Reads the world bounding box stored as JSON number arrays in the data file and
            // returns a box centered at the origin whose size on each axis is the smaller of the
            // given bounds and that stored box: a given width of 120 against a stored width of 100
            // gives 100.
            var _encapedBound = encapsulated;
            var transMinXYZStr = GetTransformMinXYZ;
            var transMaxXYZStr = GetTransformMaxXYZ;
            // Each string must hold at least three numbers (x, y, z) for the indexing below.
            var transMinXYZList = JsonConvert.DeserializeObject<List<double>>(transMinXYZStr);
            var transMaxXYZList = JsonConvert.DeserializeObject<List<double>>(transMaxXYZStr);
            var transMinXYZ = new Vector3((float)transMinXYZList[0], (float)transMinXYZList[1], (float)transMinXYZList[2]);
            var transMaxXYZ = new Vector3((float)transMaxXYZList[0], (float)transMaxXYZList[1], (float)transMaxXYZList[2]);

            var dimension = transMaxXYZ - transMinXYZ;
            var newCenter = (transMinXYZ + transMaxXYZ) / 2;
            Debug.Log("[WorldBoundingBox] Size " + dimension);
            Debug.Log("[WorldBoundingBox] Center " + newCenter);

            var transMaxOffset = _encapedBound.max - newCenter;
            var transMinOffset = _encapedBound.min - newCenter;

            Vector3 boundedSize = Vector3.zero;
            Debug.Log("[GetRecenteredBoundingBox] EncapsulatedCenter " + _encapedBound.center);
            Debug.Log("[GetRecenteredBoundingBox] EncapsulatedMax " + _encapedBound.max);
            Debug.Log("[GetRecenteredBoundingBox] EncapsulatedMin " + _encapedBound.min);
            Debug.Log("[GetRecenteredBoundingBox] BoundedMax " + transMaxOffset);
            Debug.Log("[GetRecenteredBoundingBox] BoundedMin " + transMinOffset);
            // Sizes are compared as absolute values, so a box whose min exceeds its max on an axis
            // still yields a positive size.
            for (int i = 0; i < 3; i++)
            {
                var a = Math.Abs(_encapedBound.size[i]);
                var b = Math.Abs(dimension[i]);
                boundedSize[i] = a < b ? a : b;
            }
            Debug.Log("[GetRecenteredBoundingBox] BoundedSize " + boundedSize);
            return new Bounds(Vector3.zero, boundedSize);
        }

        /// <summary>
        /// True only after a factory build finished without exceptions; GetLoadStatus switches
        /// source on it.
        /// </summary>
        bool _loaderDone = false;
        string _loadStatus = "";

        private void LoadFromFile(string path)
        {
            // Prepares the line material, creates a factory for the folder, starts the build on a
            // task and continues on the main queue, where Unity objects can be used, to compute
            // bounds, add RPC objects, bind line visibility and start ProcessBIMData.
            _loaderDone = false;
            // The line material reads per-instance data from a texture and is registered with the
            // render control before any geometry is built.
            WelmeTorRenderControl.UseInstanceDataInTexture(_lineMaterial, true);
            WelmeTorRenderControl.RegisterMaterialUsage(_lineMaterial, true);
            _loadTimer = new Stopwatch();
            Debug.Log("[VRC BIM Manager] Start loading from file");

            BuilderOptions builderOptions = new BuilderOptions
            {
                ColliderRoot = _colliderRoot,
                RendererRoot = _rendererRoot,
                MaxNumberOfVertices = ushort.MaxValue,
                MainLineMaterial = _lineMaterial,
            };

            _factory = new BuilderFactory(path, builderOptions);

            // Debug
            Observable.EveryUpdate().Subscribe(_ =>
            {
                // Runs every frame for this component's lifetime, filling the inspector status
                // fields; _halfTime records the first moment progress passes 50.
                _buildProgress = _factory.GetProgress();
                _totalTime = (float)_loadTimer.Elapsed.TotalSeconds;

                if (_buildProgress > 50 && _halfTime <= 0f)
                {
                    _halfTime = (float)_loadTimer.Elapsed.TotalSeconds;
                }

                // these counting operation are slow when number of object is high, should only be executed while viewing the splash screen
                _totalColliderCount = _colliderRoot.childCount;
                _totalRendererCount = _rendererRoot.childCount;
            }).AddTo(this);
            _loadTimer.Start();
            SceneLoadingStartedHandler?.Invoke();
            _factory.Build().ContinueWith(t =>
            {
                // A failed task only stores a localized message and stops; nothing below runs.
                if (t.Exception != null)
                {
                    _loadStatus = StringExtensions.Localize("Build failed ") + t.Exception.Message;
                    return;
                }

                _loadTimer.Stop();
                Debug.Log("[VRC BIM Manager] Scene built from file: " + path);
                UtilizationsTrackerManager.Instance.LoadingIsDone(path, (float)_loadTimer.Elapsed.TotalSeconds);
                Debug.Log("[VRC BIM Manager] Time spent: " + (float)_loadTimer.Elapsed.TotalSeconds);
                // Exceptions counted inside the factory also stop the pipeline, with _loaderDone
                // left false so GetLoadStatus keeps showing the factory's status.
                if (_factory.Exceptions > 0)
                {
                    _loaderDone = false;
                    _loadStatus = _factory.Status;
                    return;
                }

                _loaderDone = true;
                _loadStatus = "Preparing scene...";
                List<MeshRenderer> listOfEdges = new List<MeshRenderer>();
                // Each child of the renderer root must have a first child with a MeshRenderer for
                // its edge lines; these are collected so the line setting can switch them
                // together.
                foreach (Transform child in _rendererRoot)
                {
                    listOfEdges.Add(child.GetChild(0).GetComponent<MeshRenderer>());
                }
                // Starting from a real renderer's bounds instead of an empty Bounds keeps the
                // origin out of the union when the model lies away from it.
                _originalSceneBound = _rendererRoot.GetComponentInChildren<MeshRenderer>().bounds;
                foreach (var m in _rendererRoot.GetComponentsInChildren<MeshRenderer>())
                {
                    _originalSceneBound.Encapsulate(m.bounds);
                }
                Debug.Log(string.Format("[VRC BIM Manager] Scene bound center: {0}", _originalSceneBound.center));
                HubGlobal.SetupSupplementaryData();

                // RPC objects are added before _sceneBound is derived so their size counts in it.
                GenerateRPC();

                _sceneBound = new Bounds(Vector3.zero, _originalSceneBound.size);
                // Edge lines follow one of three settings depending on the rendering mode: the
                // plain line setting in Normal and WireFrame, the X-ray setting in Xray, and the
                // sketch setting in any other mode.
                ReactiveStruct.GetGlobalDict("Session").GetValueAsObservable<float>("RenderingMode").DistinctUntilChanged()
                    .CombineLatest(
                    ReactiveStruct.GetGlobalDict("Settings").GetValueAsObservable<bool>("Lines").DistinctUntilChanged(),
                    ReactiveStruct.GetGlobalDict("Settings").GetValueAsObservable<bool>("LinesXRay").DistinctUntilChanged(),
                    ReactiveStruct.GetGlobalDict("Settings").GetValueAsObservable<bool>("LinesSketch").DistinctUntilChanged(),
                    (mode, n, xray, sketch) =>
                    {
                        // The mode is stored as a float in the session values and cast through int
                        // to the enum.
                        var renderingMode = (ERenderingMode)(int)mode;
                        return renderingMode == ERenderingMode.Normal || renderingMode == ERenderingMode.WireFrame ? n :
                        renderingMode == ERenderingMode.Xray ? xray : sketch;
                    }).DistinctUntilChanged()
                    .Subscribe(x =>
                    {
                        listOfEdges.ForEach(e => e.enabled = x);
                    }).AddTo(this);
                // Passes the built data dictionaries to the coroutine, which consumes and then
                // clears them.
                StartCoroutine(ProcessBIMData(t.Result));
            }, Dispatcher.MainQueueTaskScheduler());
        }

        public uint GetFileSize()
        {
            // Size of geometry.vrc in the options folder, in whole millions of bytes with
            // truncation (250,600,000 bytes gives 250), cached after the first call; a result of 0
            // is recomputed on every call.
            if (fileSize == 0)
            {
                FileInfo f = new FileInfo(GlobalData.Options.FolderName + "/geometry.vrc");
                fileSize = (uint)Mathf.Ceil(f.Length);
                fileSize /= 1000000;
            }
            return fileSize;
        }

        public void CheckStartingQuality()
        {
            // Models under 200 MB start in wireframe rendering mode.
            if (GetFileSize() < 200)
            {
                ReactiveStruct.SetGlobalValue("Session", "RenderingMode", (float)ERenderingMode.WireFrame);
            }
            // Clears the whole event, removing every subscriber, this method included, so the
            // check runs once per load.
            SceneAndThumbnailFinishedHandler = null;
        }

        [Header("Welcome Room")]
        [SerializeField] GameObject ModelView;
        /// <summary>
        /// The table's renderer bounds set the welcome-room scale and height, and the thumbnail
        /// camera aims above it.
        /// </summary>
        [SerializeField] GameObject Table;
        /// <summary>
        /// Desktop camera pose for the welcome room; also the thumbnail camera's position.
        /// </summary>
        [SerializeField] Transform _desireDesktopCamSetup;
        [SerializeField] Transform _desireXRPosRef;

        public Transform GetSceneTransform()
        {
            if (UseSceneBuilder)
            {
                // Prefers the live scene builder instance and falls back to the serialized
                // reference.
                return WelmeTor.Viewer.SceneBuilderManager.Instance!=null? WelmeTor.Viewer.SceneBuilderManager.Instance.transform : sceneBuilder.transform;
            }

            return _rendererRoot;
        }

        #region FILTERS

        private List<GraphicOverrideMeta> _filters;
        /// <summary>
        /// Built once and cached, even when empty. In scene-builder mode each scene filter becomes
        /// a new Collection with Context "Filter" and a GraphicOverride pointing at it, both with
        /// fresh Guids; only the override is registered as a meta. Otherwise the list is every
        /// cached override meta.
        /// </summary>
        public List<GraphicOverrideMeta> Filters => _filters == null ? _filters = (UseSceneBuilder ? SceneBuilderManager.Instance.Filters.Select(filter =>
        {
            var c = new Collection()
            {
                SourceID = filter.Id.ToString(),
                Hidden = !filter.AreFilterElementsVisible,
                ElementIDs = new HashSet<Guid>(),
                GivenName = filter.Name,
                ProjectID = MasterProject.ID,
                SyncKey = filter.Name,
                Context = "Filter",
                ID = Guid.NewGuid()
            };
            var g = new GraphicOverride()
            {
                CollectionID = c.ID,
                Hidden = !filter.IsFilterVisible,
                SyncKey = filter.Name + " C",
                Tint_a = filter.ForegroundColor.a,
                Tint_g = filter.ForegroundColor.g,
                Tint_r = filter.ForegroundColor.r,
                Tint_b = filter.ForegroundColor.b,
                ProjectID = MasterProject.ID,
                ID = Guid.NewGuid(),
                SourceID = c.SourceID,
                GivenName = filter.Name,
            };
            return AddOrGetMeta(g.ID, new GraphicOverrideMeta(g));
        }) : GetAllMetaOf<GraphicOverrideMeta>().Select(x => x.Value as GraphicOverrideMeta)).ToList() : _filters;

        public string GetDisplayNameForFilter(string rawFilterName)
        {
            // Looks for the filter whose collection's source id equals the raw name and returns
            // that collection's given name; if none matches, the raw name comes back unchanged.
            foreach (var filter in Filters)
            {
                if (TryGetMeta((filter.BIMData as GraphicOverride).CollectionID, out CollectionMeta meta))
                {
                    if ((meta.BIMData as Collection).SourceID == rawFilterName) return (meta.BIMData as Collection).GivenName;
                }
            }

            return rawFilterName;
        }

        public void ToggleFilterState(string filterID, out bool current)
        {
            // Flips the stored state; in scene-builder mode the precreated highlighters of that
            // context follow it, otherwise every override whose collection's source id matches
            // gets the new visibility. An unknown id only logs and leaves current false.
            current = false;
            if (FilterStates.TryGetValue(filterID, out bool existing))
            {
                FilterStates[filterID] = !existing;
                if (UseSceneBuilder)
                {
                    ToggleMultiSelectionContext(filterID, !existing);
                }
                else
                {
                    foreach (var filter in Filters)
                    {
                        if (TryGetMeta((filter.BIMData as GraphicOverride).CollectionID, out CollectionMeta meta))
                        {
                            if ((meta.BIMData as Collection).SourceID == filterID)
                            {
                                filter.Visibility.Value = !existing;
                            }
                        }
                    }
                }

                current = FilterStates[filterID];
            }
            else
            {
                Debug.LogWarning("[VRC BIM] Filter with name " + filterID + " not found");
            }
        }
        #endregion

        #region Position and scale

        #region site info
        /// <summary>
        /// Cache for the master project; a null result is not cached, so the search repeats until a
        /// master exists.
        /// </summary>
        Project _masterProject;

        /// <summary>
        /// First project meta flagged as master, in dictionary order; null when none is.
        /// </summary>
        public Project MasterProject => _masterProject == null ? _masterProject = 
            GetAllMetaOf<ProjectMeta>().FirstOrDefault(x => (x.Value as ProjectMeta).IsMaster).Value?.BIMData as Project : _masterProject;

        public bool HasValidSiteInfo()
        {
            // Site information counts as valid only with altitude, latitude, true north and
            // longitude all present.
            if (UseSceneBuilder) return WelmeTor.Viewer.SceneBuilderManager.Instance.SiteInfo.Valid;

            return MasterProject.Altitude.HasValue && MasterProject.Latitude.HasValue && MasterProject.TrueNorth.HasValue && MasterProject.Longitude.HasValue;
        }

        public double GetSiteAltitude()
        {
            // Each site getter below reads the scene builder's site info in that mode, otherwise
            // the master project's value, with 0 when the value is absent.
            if (UseSceneBuilder) return WelmeTor.Viewer.SceneBuilderManager.Instance.SiteInfo.Altitude;
            return !MasterProject.Altitude.HasValue ? 0 : MasterProject.Altitude.Value;
        }

        public double GetSiteLatitude()
        {
            if (UseSceneBuilder) return WelmeTor.Viewer.SceneBuilderManager.Instance.SiteInfo.Latitude;
            return !MasterProject.Latitude.HasValue ? 0 : MasterProject.Latitude.Value;
        }

        public double GetSiteLongitude()
        {
            if (UseSceneBuilder) return WelmeTor.Viewer.SceneBuilderManager.Instance.SiteInfo.Longitude;
            return !MasterProject.Longitude.HasValue ? 0 : MasterProject.Longitude.Value;
        }

        public double GetSiteNSOffset()
        {
            if (UseSceneBuilder) return WelmeTor.Viewer.SceneBuilderManager.Instance.SiteInfo.NSOffset;
            return !MasterProject.NSOffset.HasValue ? 0 : MasterProject.NSOffset.Value;
        }

        public double GetSiteEWOffset()
        {
            if (UseSceneBuilder) return WelmeTor.Viewer.SceneBuilderManager.Instance.SiteInfo.EWOffset;
            return !MasterProject.EWOffset.HasValue ? 0 : MasterProject.EWOffset.Value;
        }

        public double GetSiteElevation()
        {
            if (UseSceneBuilder) return WelmeTor.Viewer.SceneBuilderManager.Instance.SiteInfo.Elevation;
            return !MasterProject.Elevation.HasValue ? 0 : MasterProject.Elevation.Value;
        }

        public bool HasSiteValidOffset()
        {
            // A valid offset needs elevation and both horizontal offsets.
            if (UseSceneBuilder) return WelmeTor.Viewer.SceneBuilderManager.Instance.SiteInfo.ValidOffset;
            return MasterProject.Elevation.HasValue && MasterProject.EWOffset.HasValue && MasterProject.NSOffset.HasValue;
        }

        public Quaternion GetSiteProjectNorthRotation(Guid projectId = default)
        {
            // Outside scene-builder mode there is no separate project-north rotation and the
            // projectId argument is not used.
            if (UseSceneBuilder) return WelmeTor.Viewer.SceneBuilderManager.Instance.ProjectRotation;

            return Quaternion.identity;
        }

        public Quaternion GetProjectToSiteTrueNorthRotation(Guid projectId = default)
        {
            if (UseSceneBuilder) return WelmeTor.Viewer.SceneBuilderManager.Instance.TrueRotation;

            // Turns the true-north angle in degrees into a rotation about the vertical axis.
            return Quaternion.AngleAxis(GetSiteProjectToTrueNorthAngle(projectId), Vector3.up);
        }

        public float GetSiteProjectNorth(Guid projectId = default)
        {
            if (UseSceneBuilder) return WelmeTor.Viewer.SceneBuilderManager.Instance.ProjectNorth;

            return 0;
        }

        public float GetSiteProjectToTrueNorthAngle(Guid projectId = default)
        {
            if (UseSceneBuilder) return WelmeTor.Viewer.SceneBuilderManager.Instance.TrueNorth;
            // The stored true north is treated as radians; the result is Rad2Deg × (TrueNorth −
            // 90), and 0 when no value is stored.
            return MasterProject.TrueNorth.HasValue ? Mathf.Rad2Deg * ((float)MasterProject.TrueNorth.Value - 90f) : 0;

        }
        #endregion

        #region Position/location convenient func
        public Vector3 SourceToUnityPoint(Vector3 point)
        {
            if (UseSceneBuilder)
            {
                return WelmeTor.Viewer.SceneBuilderManager.Instance.ProjectToUnitySpace(point);
            }
            // Moves a source point into the recentered scene: with a scene center of (50, 10, 30),
            // the point (60, 10, 30) becomes (10, 0, 0). In data-layer mode SceneOffSet is zero
            // and the point is unchanged.
            return point - SceneOffSet;
        }

        public float SourceElevationToUnitySpace(float projectElevation)
        {
            if (UseSceneBuilder)
            {
                return WelmeTor.Viewer.SceneBuilderManager.Instance.OffsetedElevation(projectElevation);
            }
            // Subtracts the scene center height and the master project's elevation: with a center
            // y of 10 and elevation 2, a level at 15 maps to 3.
            return projectElevation - SceneOffSet.y - (MasterProject.Elevation.HasValue ? (float)MasterProject.Elevation.Value : 0);
        }
        #endregion
        #endregion

        #region levels and gridlines
        private List<Level> _levelCache;
        /// <summary>
        /// In scene-builder mode a null level list is returned uncached and queried again next
        /// time; otherwise the level metas sorted by ascending elevation are cached.
        /// </summary>
        public List<Level> Levels=> _levelCache == null ? _levelCache = (UseSceneBuilder ? WelmeTor.Viewer.SceneBuilderManager.Instance.Levels!=null ?
            WelmeTor.Viewer.SceneBuilderManager.Instance.Levels : _levelCache : GetAllMetaOf<LevelMeta>().Select(x => x.Value.BIMData as Level).OrderBy(x => x.Elevation).ToList()) : _levelCache;

        public Level GetNearestLevelAbove(Vector3 pos)
        {
            if (UseSceneBuilder) return WelmeTor.Viewer.SceneBuilderManager.Instance.GetNearestLevel(pos);

            // Finds the lowest level above pos: it keeps the negative height difference closest to
            // zero. With pos.y 5 and levels at 3, 8 and 12, differences are 2, −3 and −7, so 8 is
            // chosen. With none above, an empty Level comes back.
            var distance = float.NegativeInfinity;
            Level ret = new Level();
            foreach (var l in Levels)
            {
                if (pos.y - SourceElevationToUnitySpace((float)l.Elevation) < 0 && pos.y - SourceElevationToUnitySpace((float)l.Elevation) > distance)
                {
                    distance = pos.y - SourceElevationToUnitySpace((float)l.Elevation);
                    ret = l;
                }
            }
            return ret;
        }

        public Level GetNearestLevelBelow(Vector3 pos)
        {
            if (UseSceneBuilder) return WelmeTor.Viewer.SceneBuilderManager.Instance.GetNearestLevelBelow(pos);

            // Mirror of the search above: the smallest positive difference wins, so the same
            // example picks 3. A level exactly at pos.y counts neither above nor below.
            var distance = float.PositiveInfinity;
            Level ret = new Level();
            foreach (var l in Levels)
            {
                if (pos.y - SourceElevationToUnitySpace((float)l.Elevation) > 0 && pos.y - SourceElevationToUnitySpace((float)l.Elevation) < distance)
                {
                    distance = pos.y - SourceElevationToUnitySpace((float)l.Elevation);
                    ret = l;
                }
            }
            return ret;
        }

        public Level GetNearestLevel(Vector3 pos)
        {
            // Prefers the level below; an empty name marks "none found", and then the level above
            // is returned.
            var below = GetNearestLevelBelow(pos);
            var above = GetNearestLevelAbove(pos);
            return string.IsNullOrEmpty(below.GivenName) ? above : below;
        }

        private List<GridLine> _gridLinesCache;
        public List<GridLine> GridLines
        {
            get
            {
                // Cached after the first successful read; in scene-builder mode a null line list
                // stays uncached.
                if (_gridLinesCache != null) return _gridLinesCache;
                if (UseSceneBuilder)
                {
                    if (WelmeTor.Viewer.SceneBuilderManager.Instance.Lines != null) _gridLinesCache = WelmeTor.Viewer.SceneBuilderManager.Instance.Lines;
                }
                else
                {
                    // Only grid lines that reach the scene area are kept, so the intersections and
                    // the "no grid" UI flag ignore distant lines.
                    _gridLinesCache = GetAllMetaOf<GridLineMeta>().Select(x => x.Value.BIMData as GridLine).Where(x => GridLineRelevant(x)).ToList();
                }
                return _gridLinesCache;
            }
        }


        private bool GridLineRelevant(GridLine gl)
        {
            // The test box uses the scene bound's horizontal center, a height center of 0 and the
            // full scene size. A line with an endpoint inside is kept; with both outside, it is
            // kept only if the ray from each end toward the other hits the box.
            Vector3 p1 = new Vector3((float)gl.PointA_x, (float)gl.PointA_y, (float)gl.PointA_z);
            Vector3 p2 = new Vector3((float)gl.PointB_x, (float)gl.PointB_y, (float)gl.PointB_z);
            Bounds rayBoundary = new Bounds(new Vector3(_originalSceneBound.center.x, 0, _originalSceneBound.center.z), _originalSceneBound.size);
            if (!rayBoundary.Contains(p1) && !rayBoundary.Contains(p2))
            {
                var dirA = (p2 - p1).normalized;
                if (!rayBoundary.IntersectRay(new Ray(p1, dirA))) return false;
                var dirB = (p1 - p2).normalized;
                if (!rayBoundary.IntersectRay(new Ray(p2, dirB))) return false;
            }
            return true;
        }

        /// <summary>
        /// Grid intersection points in source coordinates (x, 0, z), each with the pair of lines
        /// that cross there; built once and then cached.
        /// </summary>
        private Dictionary<Vector3, KeyValuePair<GridLine, GridLine>> _intersections;
        public Dictionary<Vector3, KeyValuePair<GridLine, GridLine>> Intersections
        {
            get
            {
                if (_intersections != null) return _intersections;
                if (UseSceneBuilder)
                {
                    if (WelmeTor.Viewer.SceneBuilderManager.Instance.Intersections != null) _intersections = WelmeTor.Viewer.SceneBuilderManager.Instance.Intersections;
                }
                else
                {
                    _intersections = new Dictionary<Vector3, KeyValuePair<GridLine, GridLine>>();
                    // Lines already used as the first member of a pair, so each unordered pair is
                    // tested once.
                    HashSet<GridLine> list = new HashSet<GridLine>();
                    foreach (var gl in GridLines)
                    {
                        Vector3 a = new Vector3((float)gl.PointA_x, (float)gl.PointA_y, (float)gl.PointA_z);
                        Vector3 b = new Vector3((float)gl.PointB_x, (float)gl.PointB_y, (float)gl.PointB_z);

                        Bounds rayBoundary = new Bounds(new Vector3(_originalSceneBound.center.x, 0, _originalSceneBound.center.z), _originalSceneBound.size);

                        if (!rayBoundary.Contains(a) && !rayBoundary.Contains(a))
                        {
                            var dirA = (b - a).normalized;
                            if (!rayBoundary.IntersectRay(new Ray(a, dirA))) continue;
                            var dirB = (a - b).normalized;
                            if (!rayBoundary.IntersectRay(new Ray(b, dirB))) continue;
                        }

                        list.Add(gl);
                        foreach (var gl2 in GridLines)
                        {
                            // Also skips the line itself, which was added just above.
                            if (list.Contains(gl2)) continue;
                            Vector2 r = Vector2.zero;
                            // Intersection is computed in the horizontal plane from the x and z
                            // coordinates of both segments.
                            if (VRCMathUtil.LineSegmentsIntersection(
                                new Vector2((float)gl.PointA_x, (float)gl.PointA_z),
                                new Vector2((float)gl.PointB_x, (float)gl.PointB_z),
                                new Vector2((float)gl2.PointA_x, (float)gl2.PointA_z),
                                new Vector2((float)gl2.PointB_x, (float)gl2.PointB_z),
                                out r))
                            {
                                // A later pair crossing at exactly the same point overwrites the
                                // earlier one.
                                _intersections[new Vector3(r.x, 0, r.y)] = new KeyValuePair<GridLine, GridLine>(gl, gl2);
                            }
                        }
                    }
                }

                return _intersections;
            }
        }

        /// <summary>
        /// There will be multiple intersection point between a set of gridline, this funciton
        /// return the first one found.
        /// </summary>
        /// <param name="gridlineA"></param>
        /// <param name="gridlineB"></param>
        /// <param name="result"></param>
        /// <returns></returns>

        public bool FindGridIntersectionByGridLineName(string gridlineA, string gridlineB, out Vector3 result)
        {
            // Matches the two names in either order; the first match in dictionary order is
            // returned, and a miss logs a warning and leaves result at zero.
            if (UseSceneBuilder)
            {
                return WelmeTor.Viewer.SceneBuilderManager.Instance.FindGridIntersectionByGridLineName(gridlineA, gridlineB, out result);
            }
            result = Vector3.zero;
            var query = Intersections.Where(x => (x.Value.Key.GivenName == gridlineA && x.Value.Value.GivenName == gridlineB) || (x.Value.Key.GivenName == gridlineB && x.Value.Value.GivenName == gridlineA));
            if (query.ToList().Count == 0)
            {
                Debug.LogWarning("Intersection Not Found");
                return false;
            }
            result = query.First().Key;
            return true;
        }
        
        public KeyValuePair<Vector3, KeyValuePair<GridLine, GridLine>> GetNearestIntersection(Vector3 pos)
        {
            if (UseSceneBuilder)
            {
                return WelmeTor.Viewer.SceneBuilderManager.Instance.GetNearestIntersection(pos);
            }
            // Compares horizontal distance only, after moving each intersection into scene space;
            // with no intersections the default pair (zero point, no lines) is returned.
            var distance2 = float.PositiveInfinity;
            KeyValuePair<Vector3, KeyValuePair<GridLine, GridLine>> ret = new KeyValuePair<Vector3, KeyValuePair<GridLine, GridLine>>();
            foreach (var p in Intersections)
            {
                var pp = SourceToUnityPoint(p.Key);
                pp.y = 0;
                var poss = new Vector3(pos.x, 0, pos.z);
                var distance = (pp - poss).magnitude;
                if (distance < distance2)
                {
                    distance2 = distance;
                    ret = p;
                }
            }
            return ret;
        }
        #endregion

        #region Viewport
        private List<Viewport> _viewportsCache;
        public List<Viewport> Viewports
        {
            get
            {
                // The cache is reused only when non-empty, so an empty result is rebuilt on every
                // read.
                if (_viewportsCache != null && _viewportsCache.Count > 0 ) return _viewportsCache;
                if (UseSceneBuilder)
                {
                    _viewportsCache = new List<Viewport>();

                    // Scene-builder mode reads each viewport row of data.vrc as JSON and copies
                    // direction, up, position, clipping planes, name, project and id into the
                    // viewport type; the using block closes the connection afterwards.
                    using (SQLiteConnection _vrcFile = new SQLiteConnection(Path.Combine(GlobalData.Options.FolderName, "data.vrc"), true))
                    {
                        ViewportExtended viewport = null;
                        _vrcFile.Table<ViewportTable>().ToList().ForEach(x =>
                        {
                            viewport = JsonConvert.DeserializeObject<ViewportExtended>(x.Data);
                            Viewport re = new Viewport();

                            re.Forward_x = viewport.ForwardDirection.X;
                            re.Forward_y = viewport.ForwardDirection.Y;
                            re.Forward_z = viewport.ForwardDirection.Z;

                            re.Up_x = viewport.UpDirection.X;
                            re.Up_y = viewport.UpDirection.Y;
                            re.Up_z = viewport.UpDirection.Z;

                            re.Pos_x = viewport.WorldPosition.X;
                            re.Pos_y = viewport.WorldPosition.Y;
                            re.Pos_z = viewport.WorldPosition.Z;

                            Debug.Log("vp clipping planes = " + viewport.ClippingPlanes.Count);
                            re.clippingPlanes = new List<ClippingPlane>();
                            foreach (ClippingPlane plane in viewport.ClippingPlanes)
                            {
                                re.clippingPlanes.Add(plane);
                            }

                            re.GivenName = viewport.Name;
                            re.ProjectID = viewport.ProjectId;
                            re.ID = viewport.Id;
                            _viewportsCache.Add(re);
                        });
                    }
                }
                else if (File.Exists(Path.Combine(GlobalData.Options.FolderName, "resources.db")))
                {
                    // a data-layer folder: the viewports that the live link's Builder keeps as metas
                    // (with no section box: no clipping planes)
                    _viewportsCache = GetAllMetaOf<ViewportMeta>().Values.Select(m => JsonConvert.DeserializeObject<Viewport>(JsonConvert.SerializeObject(m.BIMData))).ToList();
                    // Viewports with no clipping planes get an empty list, so callers can iterate
                    // without a null check.
                    _viewportsCache.ForEach(v => v.clippingPlanes = v.clippingPlanes ?? new List<ClippingPlane>());
                }
                else
                {
                    _viewportsCache = new List<Viewport>();
                    // The default file branch matches the scene-builder one, except that clipping
                    // planes are only copied when the row has them and otherwise stay as the
                    // viewport type initializes them.
                    using (SQLiteConnection _vrcFile = new SQLiteConnection(Path.Combine(GlobalData.Options.FolderName, "data.vrc"), true))
                    {
                        ViewportExtended viewport = null;
                        _vrcFile.Table<ViewportTable>().ToList().ForEach(x =>
                        {
                            viewport = JsonConvert.DeserializeObject<ViewportExtended>(x.Data);
                            Viewport re = new Viewport();

                            re.Forward_x = viewport.ForwardDirection.X;
                            re.Forward_y = viewport.ForwardDirection.Y;
                            re.Forward_z = viewport.ForwardDirection.Z;

                            re.Up_x = viewport.UpDirection.X;
                            re.Up_y = viewport.UpDirection.Y;
                            re.Up_z = viewport.UpDirection.Z;

                            re.Pos_x = viewport.WorldPosition.X;
                            re.Pos_y = viewport.WorldPosition.Y;
                            re.Pos_z = viewport.WorldPosition.Z;
                            if (viewport.ClippingPlanes != null)
                            {
                                re.clippingPlanes = new List<ClippingPlane>();
                                foreach (ClippingPlane plane in viewport.ClippingPlanes)
                                {
                                    re.clippingPlanes.Add(plane);
                                }
                            }

                            re.GivenName = viewport.Name;
                            re.ProjectID = viewport.ProjectId;
                            re.ID = viewport.Id;
                            _viewportsCache.Add(re);
                        });
                    }
                }
                return _viewportsCache;
            }
        }
        #endregion

        #region UGC
        public static bool TryGetAllUGCsDirect(out List<WelmeTor.Format.Resources.UGC> ugcs)
        {
            if (UseSceneBuilder)
            {
                // The scene builder's call reports success with a null result.
                return WelmeTor.Viewer.SceneBuilderManager.Instance.WelmeTorFile.GetUGC(out ugcs) == null;
            }
            ugcs = null;
            // Otherwise UGC is read straight from the options folder by the factory's static
            // reader.
            return BuilderFactory.TryGetUGCDirect(GlobalData.Options.FolderName, out ugcs);
        }

        #endregion

        #region Cache access

        public static T AddOrGetMeta<T>(Guid id, T meta, Action<T> existingObjectUpdater = null) where T : BIMDataMeta
        {
            // Metas are grouped by their static type T. The first registration for an id wins: a
            // later call returns the stored meta, passes it to the optional updater, and discards
            // the new one. With no instance nothing is stored and default comes back.
            if (Instance == null)
            {
                Debug.LogWarning("[VRC BIM Manager] BIM manager not exist in scene");
                return default;
            }
            if (!Instance.BIMMetaDB.ContainsKey(typeof(T)) || Instance.BIMMetaDB[typeof(T)] == null)
            {
                Instance.BIMMetaDB[typeof(T)] = new Dictionary<Guid, BIMDataMeta>();
            }

            if (Instance.BIMMetaDB[typeof(T)].TryGetValue(id, out var existing))
            {
                if (existingObjectUpdater != null) existingObjectUpdater(existing as T);
                return existing as T;
            }

            Instance.BIMMetaDB[typeof(T)].Add(id, meta);
            return meta;
        }

        // The UGC layers' visibility states (UGCStates values): shown, hidden, or some of each.
        public enum UGCSTATE { ON = 0, OFF = 1, MIXED = 2 }

        // Counts the scene's loads and rebuilds.
        private readonly Subject<int> _sceneUpdates = new Subject<int>();
        /// <summary>
        /// Incremented on each finished load; SceneUpdateStream emits the new value.
        /// </summary>
        private int _sceneUpdateCount;
        public IObservable<int> SceneUpdateStream => _sceneUpdates;

        public static bool TryDeleteMeta<T>(Guid id) where T : BIMDataMeta
        {
            // Removes a meta from the dictionary of type T; a mesh instance's collider object is
            // destroyed first so it does not outlive its meta.
            if (Instance == null || !Instance.BIMMetaDB.TryGetValue(typeof(T), out var metas) || metas == null) return false;
            if (!metas.TryGetValue(id, out var meta)) return false;
            if (meta is MeshInstanceMeta mim && mim.PhysicsGameObject != null) Destroy(mim.PhysicsGameObject);
            return metas.Remove(id);
        }

        public static bool TryGetMeta<T>(Guid id, out T meta) where T : BIMDataMeta
        {
            // With T equal to the base meta type, every type dictionary is searched and the first
            // hit in dictionary order is returned; with any other T only that type's dictionary is
            // checked.
            meta = default;
            if (Instance == null)
            {
                Debug.LogWarning("[VRC BIM Manager] BIM manager not exist in scene");
                return false;
            }

            if (typeof(T) == typeof(BIMDataMeta))
            {
                // generic function, iterate to the entire dict
                foreach (var dictofmetacache in Instance.BIMMetaDB)
                {
                    if (dictofmetacache.Value.TryGetValue(id, out var meta_from_cache))
                    {
                        meta = meta_from_cache as T;
                        return true;
                    }
                }
                return false;
            }
            else
            {
                if (!Instance.BIMMetaDB.ContainsKey(typeof(T)) || Instance.BIMMetaDB[typeof(T)] == null)
                {
                    return false;
                }

                if (Instance.BIMMetaDB[typeof(T)].TryGetValue(id, out var _meta))
                {
                    meta = _meta as T;
                    return true;
                }
            }

            meta = default;
            return false;
        }

        public static bool TryGetBIMData<T>(Guid id, out T BIMData) where T : BaseData
        {
            BIMData = default;
            // Looks the id up across all meta types, then accepts it only if the wrapped data is
            // of type T.
            if (!TryGetMeta(id, out BIMDataMeta outMeta)) return false;
            if (outMeta.BIMData == null) return false;
            if (!(outMeta.BIMData is T)) return false;

            BIMData = outMeta.BIMData as T;
            return true;
        }

        public static Dictionary<Guid, BIMDataMeta> GetAllMetaOf<T>() where T : BIMDataMeta
        {
            // Returns the stored dictionary itself when it exists, so changes to it change the
            // cache; a missing type gives a new empty dictionary that is not stored.
            if (Instance == null)
            {
                Debug.LogWarning("[VRC BIM Manager] BIM manager not exist in scene");
                return new Dictionary<Guid, BIMDataMeta>();
            }

            if (!Instance.BIMMetaDB.ContainsKey(typeof(T)) || Instance.BIMMetaDB[typeof(T)] == null)
            {
                return new Dictionary<Guid, BIMDataMeta>();
            }
            return Instance.BIMMetaDB[typeof(T)];
        }
        #endregion

        #region collision to data
        public static bool TryGetMeshInstanceIDFromRayhit(RaycastHit hit, out Guid guid)
        {
            // Colliders on the "Inspection" and "Doors" layers are named after their mesh instance
            // Guid, so the id is parsed back from the object name.
            guid = default;
            if (Instance == null)
            {
                Debug.LogWarning("[VRC BIM Manager] BIM manager not exist in scene");
                return false;
            }

            if (hit.collider != null)
            {
                if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Inspection")
                    || hit.collider.gameObject.layer == LayerMask.NameToLayer("Doors"))
                {
                    return Guid.TryParse(hit.collider.gameObject.name, out guid);
                }
            }
            return false;
        }

        public static bool TryGetGameObjectsFromRayhit(UnityEngine.RaycastHit hit, out List<GameObject> gos)
        {
            gos = new List<GameObject>();
            if (UseSceneBuilder)
            {
                // Scene-builder mode maps the hit to a group id and then to its objects; file mode
                // goes hit, mesh instance, element, collider objects.
                return SceneBuilderManager.Instance.Scene.TryGetGroupId(hit, out int id) && SceneBuilderManager.Instance.Scene.TryGetGameObjects(id, out gos);
            }
            return TryGetElementFromRayhit(hit, out Element element) && TryGetGameObjectsFromElement(element, out gos);
        }

        public static bool TryGetElementFromRayhit(RaycastHit hit, out Element element)
        {
            // element is never null on return, even on failure, unless a found mesh instance has
            // no element data.
            element = new Element();
            if (Instance == null)
            {
                Debug.LogWarning("[VRC BIM Manager] BIM manager not exist in scene");
                return false;
            }

            if (!TryGetMeshInstanceIDFromRayhit(hit, out Guid guid)) return false;

            if (TryGetMeta(guid, out MeshInstanceMeta meta))
            {
                element = meta.ElementData;
                return element != null;
            }


            return false;
        }
        public static bool TryGetGameObjectsFromElement(Element element, out List<GameObject> gos)
        {
            // Collects the collider object of each mesh instance that has a meta; returns true
            // even when the list ends up empty, and entries can be null.
            gos = new List<GameObject>();
            if (Instance == null)
            {
                Debug.LogWarning("[VRC BIM Manager] BIM manager not exist in scene");
                return false;
            }

            foreach (Guid gid in element.GeometryInstances)
            {
                if (TryGetMeta(gid, out MeshInstanceMeta meta))
                {
                    gos.Add(meta.PhysicsGameObject);
                }
            }
            return true;
        }

        // Temp fix func for RPC involving Multi selection
        private bool TryGetElementFromGroupID(int groupID, out Element element)
        {
            // Group ids are element source ids written as integers. The first lookup scans all
            // element metas and caches a hit; misses are not cached and scan again.
            if (_groupIDRemap.TryGetValue(groupID, out element)) return true;
            foreach (var pair in GetAllMetaOf<ElementMeta>())
            {
                if (groupID.ToString() == pair.Value.BIMData.SourceID)
                {
                    element = pair.Value.BIMData as Element;
                    _groupIDRemap[groupID] = element;
                    return true;
                }
            }
            return false;
        }

        public static bool TryGetGameObjectsFromElementID(Guid elementID, out List<GameObject> gos)
        {
            gos = new List<GameObject>();
            // Resolves a Guid to its element data, then to that element's collider objects.
            if (!TryGetBIMData(elementID, out Element element)) return false;
            return TryGetGameObjectsFromElement(element, out gos);
        }

        public static bool TryGetGameObjectsFromElementID(int gid, out List<GameObject> gos)
        {
            gos = new List<GameObject>();
            // The integer overload takes a group id; scene-builder mode asks the scene directly.
            if (UseSceneBuilder)
            {
                return SceneBuilderManager.Instance.Scene.TryGetGameObjects(gid, out gos);
            }
            if (Instance == null)
            {
                Debug.LogWarning("[VRC BIM Manager] BIM manager not exist in scene");
                return false;
            }
            if (!Instance.TryGetElementFromGroupID(gid, out Element element)) return false;
            return TryGetGameObjectsFromElement(element, out gos);
        }
        #endregion

        #region state apply
        public void SetAllVis(bool vis)
        {
            // Scene-builder mode sets every layer, then every project, then invalidates rendering
            // once. Iterating over copies of the keys lets the setters write to those dictionaries
            // during the loop.
            if (UseSceneBuilder)
            {
                foreach (var layer in LayerStates.Keys.ToArray())
                {
                    TrySetLayerState(layer, vis);
                }
                foreach (var proj in ProjectStates.Keys.ToArray())
                {
                    TrySetProjectState(proj, vis);
                }
                WelmeTor.Viewer.ReactToGlobalValues.InvalidateRenderingAndMinimap();
            }
            else
            {
                // File mode stops every coroutine on this component, including an earlier toggle
                // still running, before starting a new one.
                StopAllCoroutines();

                HashSet<Guid> _excludedSet = new HashSet<Guid>();
                // When showing, the elements of hidden doors and selected objects are gathered
                // into an exclusion set.
                if (vis)
                {
                    // Bring back door and selection
                    foreach (var d in HiddenDoors)
                    {
                        if (TryGetElementFromGroupID(d.Key, out Element ele))
                        {
                            if (!_excludedSet.Contains(ele.ID)) _excludedSet.Add(ele.ID);
                        }
                    }
                    foreach (var d in SelectedBIMObject)
                    {
                        if (TryGetElementFromGroupID(d.Key, out Element ele))
                        {
                            if (!_excludedSet.Contains(ele.ID)) _excludedSet.Add(ele.ID);
                        }
                    }
                }
                StartCoroutine(ObjectToggleAllCoroutine(vis, _excludedSet));
            }
        }

        /// <summary>
        /// Unlike ToggleDisableState: the setter skip the one already open, this one doesn't
        /// </summary>
        /// <param name="vis"></param>
        /// <returns></returns>
        private IEnumerator ObjectToggleAllCoroutine(bool vis, HashSet<Guid> exclusion = null)
        {
            // When showing, each element hidden in the editor gets visibility and physics back;
            // then every RPC layer object, every layer and every project is set. Projects come
            // after layers because the project setter re-applies each layer combined with the
            // project's state.
            if (vis)
            {
                foreach (var id in HiddenBIMElements)
                {
                    if (TryGetElementFromGroupID(id, out Element ele) && TryGetMeta<ElementMeta>(ele.ID, out var eleMeta))
                    {
                        if (eleMeta.Visibility.Value != vis)
                        {
                            eleMeta.Visibility.Value = vis;
                        }
                        if (eleMeta.Physics.Value != vis)
                        {
                            eleMeta.Physics.Value = vis;
                        }
                    }
                }
            }
            foreach (var rpc_layer in _rpcObjectLayerMap)
            {
                rpc_layer.Value.SetActive(vis);
            }
            foreach (var layer in LayerStates.Keys.ToArray())
            {
                TrySetLayerState(layer, vis);
            }
            foreach (var proj in ProjectStates.Keys.ToArray())
            {
                TrySetProjectState(proj, vis);
            }
            yield return null;
        }

        public int GetUGCStateFromType(UserGenerateContent.UGCType ugcType)
        {
            // Both annotation kinds share one category and both measurement kinds share another;
            // any other type reports 0, the ON state.
            switch (ugcType)
            {
                case UserGenerateContent.UGCType.AnnotationFreehand:
                case UserGenerateContent.UGCType.AnnotationStencil:
                    return UGCStates[UILayersPage.UGCGroupingCategory.Annotation.ToString()];
                case UserGenerateContent.UGCType.Comment:
                    return UGCStates[UILayersPage.UGCGroupingCategory.Comments.ToString()];
                case UserGenerateContent.UGCType.PlacedPrefab:
                    return UGCStates[UILayersPage.UGCGroupingCategory.PlacedObjects.ToString()];
                case UserGenerateContent.UGCType.MeasurementThreeAxis:
                case UserGenerateContent.UGCType.MeasurementAtoB:
                    return UGCStates[UILayersPage.UGCGroupingCategory.Measurements.ToString()];
                default:
                    return 0;
            }
        }

        public void TryGetLayerNamesFromGroupId(int gid, out string[] layers)
        {
            // Returns the sync keys of the element's "Layer" collections; an unknown group id
            // gives an empty array.
            if (UseSceneBuilder)
            {
                layers = SceneBuilderManager.Instance.Scene.TryGetLayers(gid, out var sceneLayers) ? sceneLayers.ToArray() : new string[0];
                return;
            }
            layers = null;
            List<string> ret = new List<string>();
            layers = ret.ToArray();
            if (!TryGetElementFromGroupID(gid, out Element element)) return;
            foreach (Guid id in element.Collections)
            {
                if (TryGetMeta(id, out CollectionMeta meta))
                {
                    Collection c = meta.BIMData as Collection;
                    if (c.Context != "Layer") continue;
                    ret.Add(c.SyncKey);
                }
            }
            layers = ret.ToArray();
        }

        public bool GetLayerVisibility(string layerRawName)
        {
            if (UseSceneBuilder)
            {
                return WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.GetLayerVisibility(layerRawName);
            }
            // Unknown layer keys count as visible.
            if (nameToGuidMapForProjectAndLayer.TryGetValue(layerRawName, out Guid layerGuid))
            {
                if (TryGetMeta<CollectionMeta>(layerGuid, out var cm))
                {
                    return cm.Visibility.Value;
                }
            }
            return true;
        }
        public bool TryGetProjectNameFromLayer(string layerName, out string projectName)
        {
            projectName = "";
            // Only layers registered with an owning project are found; projectName is null on a
            // miss.
            return _layerProjectMap.TryGetValue(layerName, out projectName);
        }
        /// <summary>
        /// Bim data can have display name different from raw name, such that the raw name can be the same when
        /// connected to front end.
        /// </summary>
        /// <returns></returns>
        public string GetDisplayNameForLayer(string rawLayerName)
        {

            // RPC keys are returned as they are; others resolve through their Guid to the meta's
            // given name, which works for project keys too, and fall back to the raw key.
            if (string.IsNullOrEmpty(rawLayerName) || rawLayerName.Contains("- RPC")) return rawLayerName;
            if (UseSceneBuilder)
            {
                return LayerLookUp.GetLayerName(rawLayerName);
            }
            if (nameToGuidMapForProjectAndLayer.TryGetValue(rawLayerName, out Guid outGuid) && TryGetMeta(outGuid, out BIMDataMeta m)) return m.BIMData.GivenName;
            return rawLayerName;
        }

        public string GetDisplayNameForProject(string rawProjectName)
        {
            if (UseSceneBuilder)
            {
                return rawProjectName;
            }
            // Projects share the layer lookup because project keys are in the same name-to-Guid
            // map.
            return GetDisplayNameForLayer(rawProjectName);
        }


        public bool TryGetAllLayerNamesFromProject(string projectName, out List<string> layernames)
        {
            layernames = new List<string>();
            // Returns the stored list itself, not a copy.
            return _projectLayerMap.TryGetValue(projectName, out layernames);
        }
        public void ToggleLayerState(string layerName, out bool current)
        {
            current = false;
            // Flips the stored state, applies it and invalidates rendering; an unknown key only
            // logs and leaves current false.
            if (LayerStates.TryGetValue(layerName, out bool existing))
            {
                LayerStates[layerName] = !existing;
                InternalSetLayerState(layerName, !existing);
                current = LayerStates[layerName];
                WelmeTor.Viewer.ReactToGlobalValues.InvalidateRenderingAndMinimap();
            }
            else
            {
                Debug.LogWarning("[VRC BIM] Layer with name " + layerName + " not found");
            }
        }

        public void ToggleMultiSelectionContext(string context, bool on)
        {
            // Needs a scene builder instance; every highlighter object of every group under the
            // context is switched together.
            if (WelmeTor.Viewer.SceneBuilderManager.Instance.PrecreatedHighlighter.TryGetValue(context, out var items))
            {
                foreach (var group in items)
                {
                    foreach (var g in group.Value)
                    {
                        g.SetActive(on);
                    }
                }
            }
        }

        public void ToggleProjectState(string projName, out bool current)
        {
            current = false;
            // Same flow as ToggleLayerState, for projects; the internal setter also re-applies
            // every layer of the project.
            if (ProjectStates.TryGetValue(projName, out bool existing))
            {
                ProjectStates[projName] = !existing;
                InternalSetProjectState(projName, !existing);
                current = ProjectStates[projName];
                WelmeTor.Viewer.ReactToGlobalValues.InvalidateRenderingAndMinimap();
            }
            else
            {
                Debug.LogWarning("[VRC BIM] Proj with name " + projName + " not found");
            }
        }

        public bool GetLayerState(string layerName)
        {
            // Unknown layers log a warning and read as hidden, unlike GetLayerVisibility, which
            // treats them as visible.
            if (LayerStates.TryGetValue(layerName, out bool existing))
            {
                return existing;
            }
            Debug.LogWarning("[VRC BIM] Layer with name " + layerName + " not found");
            return false;
        }

        public void TrySetLayerState(string layerName, bool vis)
        {
            if (LayerStates.TryGetValue(layerName, out bool existing))
            {
                // Does nothing when the state is unchanged, so the internal setter and its side
                // effects only run on a real change.
                if (vis != existing)
                {
                    LayerStates[layerName] = vis;
                    InternalSetLayerState(layerName, vis);
                }
            }
            else
            {
                Debug.LogWarning("[VRC BIM] Layer with name " + layerName + " not found");
            }
        }

        public void TrySetProjectState(string projName, bool vis)
        {
            if (ProjectStates.TryGetValue(projName, out bool existing))
            {
                // Same rule for projects: an unchanged state causes no work.
                if (vis != existing)
                {
                    ProjectStates[projName] = vis;
                    InternalSetProjectState(projName, vis);
                }
            }
            else
            {
                Debug.LogWarning("[VRC BIM] Project with name " + projName + " not found");
            }
        }

        private void InternalSetLayerState(string layerName, bool vis)
        {
            // In scene-builder mode the layer's effective visibility is its own state ANDed with
            // its owning project's, e.g. layer on and project off gives hidden.
            if (UseSceneBuilder)
            {
                if (SceneBuilderManager.Instance == null)
                {
                    Debug.LogError("[VRC BIM] Scene builder not loaded");
                    return;
                }
                if (_layerProjectMap.TryGetValue(layerName, out string owner) && ProjectStates.TryGetValue(owner, out var ownerActive))
                {
                    vis &= ownerActive;
                }
                WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.SetLayerVisibility(layerName, vis);
            }
            else
            {
                // RPC layers are plain objects switched on or off.
                if (_rpcObjectLayerMap.TryGetValue(layerName, out var go))
                {
                    go.SetActive(vis);
                }

                // BIM layers set the collection meta's visibility and physics; the element streams
                // built in ProcessBIMData then update renderers and colliders. The project is not
                // combined here, because those streams already include project visibility.
                if (nameToGuidMapForProjectAndLayer.TryGetValue(layerName, out Guid layerGuid)
                && TryGetMeta(layerGuid, out CollectionMeta meta) && meta.Visibility.Value != vis)
                {
                    (meta.Visibility).Value = vis;
                    (meta.Physics).Value = vis;
                }
            }
        }

        private void InternalSetProjectState(string projName, bool vis)
        {
            if (UseSceneBuilder)
            {
                // Scene-builder mode pushes each of the project's layers as project state AND
                // layer state, leaving LayerStates itself untouched so the user's layer choice
                // returns when the project is shown again.
                if (_projectLayerMap.TryGetValue(projName, out var sceneProjLayers))
                {
                    foreach (var layer in sceneProjLayers)
                    {
                        if (LayerStates.TryGetValue(layer, out bool layerActive))
                        {
                            WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.SetLayerVisibility(layer, vis && layerActive);
                        }
                    }
                }
                return;

            }

            // The RPC project's root object follows the project state.
            if (_rpcObjectLayerMap.TryGetValue(projName, out var go))
            {
                go.SetActive(vis);
            }

            if (nameToGuidMapForProjectAndLayer.TryGetValue(projName, out Guid projectGuid)
               && TryGetMeta(projectGuid, out ProjectMeta meta) && meta.Visibility.Value != vis)
            {
                (meta.Visibility).Value = vis;
                (meta.Physics).Value = vis;
            }
            // File mode applies each layer's stored state combined with the project's, again
            // without changing LayerStates: hiding then showing a project restores its layers as
            // they were.
            if (_projectLayerMap.TryGetValue(projName, out var projLayers))
            {
                foreach (var layer in projLayers)
                {
                    if (LayerStates.TryGetValue(layer, out bool layerActive))
                    {
                        InternalSetLayerState(layer, layerActive && vis);
                    }
                }
            }
        }
        #endregion

        #region doors
        public Material HighlightBaseMat;
        private List<GameObject> _allDoors;

        /// <summary>
        /// Cached on first read: the scene builder's merged doors in that mode, otherwise the
        /// objects found under the collider root.
        /// </summary>
        public List<GameObject> Doors => _allDoors == null ? _allDoors = (UseSceneBuilder ? WelmeTor.Viewer.SceneBuilderManager.Instance.MergedDoors : FetchAndPostProcessDoors()) : _allDoors;


        private List<GameObject> FetchAndPostProcessDoors()
        {
            var doorlist = new List<GameObject>();

            // Walks two levels under the collider root; every child of a second-level object whose
            // name contains "door" in any case is treated as a door.
            foreach (Transform t in _colliderRoot.transform)
            {
                foreach (Transform tt in t)
                {
                    if (tt.gameObject.name.ToLower().Contains("door"))
                    {
                        foreach (Transform ttt in tt)
                        {
                            doorlist.Add(ttt.gameObject);
                        }
                    }
                }
            }
            Debug.Log("[VRC BIM Manager] " + doorlist.Count + " doors found");
            return doorlist;
        }

        private void PrepareDoorHandling()
        {
            // Per door group id: a hide flag, the faded materials with their opacities, materials
            // registered with the render control, a smoother and the running fade subscription.
            // Adding a door to HiddenDoors sets its flag true, removing it sets it false, and each
            // flag's change starts a fade out or in.
            var doorHidingStreamDict = new ReactiveDictionary<int, ReactiveProperty<bool>>();
            var matDict = new Dictionary<int, List<KeyValuePair<Material, float>>>();
            var matRegisterDict = new Dictionary<int, List<Material>>();
            var smoothDict = new Dictionary<int, ValueSmoother>();
            var subscripts = new Dictionary<int, IDisposable>();
            doorHidingStreamDict.ObserveAdd().Subscribe(_ =>
            {
                // The initial value is skipped, and a 50 ms throttle makes only the last of quick
                // successive changes take effect.
                _.Value.SkipLatestValueOnSubscribe().Throttle(TimeSpan.FromMilliseconds(50)).Subscribe(hide =>
                {
                    if (hide)
                    {
                        //Disable MeshInstance
                        if (TryGetElementFromGroupID(_.Key, out Element ele) && TryGetMeta(ele.ID, out ElementMeta eleMeta))
                        {
                            eleMeta.Visibility.Value = false;
                        }

                        TryGetGameObjectsFromElementID(ele.ID, out List<GameObject> gos);

                        Dictionary<GameObject, Material> goMatDict = new Dictionary<GameObject, Material>();

                        foreach (var g in ele.GeometryInstances)
                        {
                            if (TryGetMeta(g, out MeshInstanceMeta m))
                            {
                                goMatDict[m.PhysicsGameObject] = m.GeneratedMaterial;
                            }
                        }

                        //Enable normal mesh and fade it
                        List<KeyValuePair<Material, float>> mats = new List<KeyValuePair<Material, float>>();
                        matDict[_.Key] = mats;
                        foreach (var pair in goMatDict)
                        {
                            var g = pair.Key;
                            if (g.GetComponent<MeshRenderer>())
                            {
                                DestroyImmediate(g.GetComponent<MeshRenderer>());
                            }

                            var matsToAssign = new List<Material>();
                            // A separate copy with the same properties and texture transform, so
                            // the fade does not change the shared material.
                            Material sourceMaterial = new Material(pair.Value);
                            sourceMaterial.CopyPropertiesFromMaterial(pair.Value);
                            sourceMaterial.mainTextureOffset = pair.Value.mainTextureOffset;
                            sourceMaterial.mainTextureScale = pair.Value.mainTextureScale;
                            // Materials that are already partly transparent use the Fade blend
                            // mode, the others FadeOpaque.
                            if (sourceMaterial.HasProperty("_Opacity") && sourceMaterial.GetFloat("_Opacity") < 1f)
                                SetStandardBlendingMode.SetupMaterialWithBlendMode(sourceMaterial, SetStandardBlendingMode.BlendMode.Fade);
                            else SetStandardBlendingMode.SetupMaterialWithBlendMode(sourceMaterial, SetStandardBlendingMode.BlendMode.FadeOpaque);
                            if (sourceMaterial.HasProperty("_Opacity")) sourceMaterial.SetFloat("_Opacity", Mathf.Min(sourceMaterial.GetFloat("_Opacity"), 0.99f)); // for shadow modification in effect during hiding

                            //cache the new material into right spot
                            if (!matRegisterDict.ContainsKey(_.Key))
                            {
                                matRegisterDict[_.Key] = new List<Material>();
                            }
                            else
                            {
                                Debug.LogWarning("Material unregister might not work properly");
                                foreach (var _g in matRegisterDict[_.Key])
                                {
                                    WelmeTorRenderControl.RegisterMaterialUsage(_g, false, true);
                                }
                            }

                            //register as usage
                            var registered = WelmeTorRenderControl.RegisterMaterialUsage(sourceMaterial, true, true);
                            matRegisterDict[_.Key].Add(sourceMaterial);

                            matsToAssign.Add(registered);
                            g.AddComponent<MeshRenderer>().materials = matsToAssign.ToArray();

                            foreach (var m in g.GetComponent<MeshRenderer>().sharedMaterials)
                            {
                                if (m.HasProperty("_Opacity"))
                                {
                                    // Each material's starting opacity is kept so the fade can
                                    // scale it.
                                    mats.Add(new KeyValuePair<Material, float>(m, m.GetFloat("_Opacity")));
                                }
                            }
                        }
                        if (!smoothDict.ContainsKey(_.Key))
                        {
                            // One smoother per door, created once and reset to 1 before each fade
                            // out.
                            smoothDict[_.Key] = new ValueSmoother(0.15f, 1f, 0.004f, 2);
                        }

                        smoothDict[_.Key].reset(1f);
                        // A fade still running for this door is stopped so two animations do not
                        // write the same materials.
                        if (subscripts.ContainsKey(_.Key))
                        {
                            subscripts[_.Key].Dispose();
                        }
                        // Each frame the smoother moves toward 0 and the fade ends within 0.01 of
                        // it; opacity is the starting value times the smoothed value, so 0.8 at
                        // 0.5 gives 0.4. At the end opacity is set to 0 and the temporary
                        // renderers are disabled.
                        subscripts[_.Key] = Observable.EveryUpdate().Select(__ => smoothDict[_.Key].smooth(0f, Time.deltaTime)).TakeWhile(__ => !__.AlmostEquals(0f, 0.01f)).DoOnCompleted(() =>
                        {
                            foreach (var pair in mats)
                            {
                                if (pair.Key != null)
                                {
                                    if (pair.Key.HasProperty("_Opacity"))
                                    {
                                        pair.Key.SetFloat("_Opacity", 0f);
                                    }
                                }

                            }
                            Debug.Log("Finished hiding");
                            foreach (var g in gos)
                            {
                                g.GetComponent<MeshRenderer>().enabled = false;
                            }
                        }).Subscribe(__ =>
                        {
                            foreach (var pair in mats)
                            {
                                if (pair.Key.HasProperty("_Opacity"))
                                {
                                    pair.Key.SetFloat("_Opacity", pair.Value * __);
                                }
                            }
                        });

                    }
                    else
                    {
                        Element ele;
                        ElementMeta eleMeta;
                        // Showing reverses the fade when faded materials are on record, otherwise
                        // removes the temporary renderers at once; both paths unregister the
                        // door's materials and make the element visible again.
                        if (TryGetElementFromGroupID(_.Key, out ele))
                        {
                            TryGetMeta(ele.ID, out eleMeta);
                        }

                        TryGetGameObjectsFromElementID(ele.ID, out List<GameObject> gos);

                        //enable small mesh and delete fake mesh
                        List<KeyValuePair<Material, float>> mats = new List<KeyValuePair<Material, float>>();
                        if (matDict.TryGetValue(_.Key, out mats))
                        {
                            if (subscripts.ContainsKey(_.Key))
                            {
                                subscripts[_.Key].Dispose();
                            }
                            if (smoothDict.ContainsKey(_.Key))
                            {
                                // Renderers disabled at the end of a fade out are re-enabled so
                                // the fade in can be seen.
                                foreach (var g in gos)
                                {
                                    if (g.GetComponent<MeshRenderer>() != null && g.GetComponent<MeshRenderer>().enabled == false)
                                    {
                                        g.GetComponent<MeshRenderer>().enabled = true;
                                    }
                                }
                                // The fade in runs toward 1 and ends within 0.01 of it, then
                                // restores each starting opacity, destroys the temporary
                                // renderers, unregisters the materials and turns the element's own
                                // rendering back on.
                                subscripts[_.Key] = Observable.EveryUpdate().Select(__ => smoothDict[_.Key].smooth(1f, Time.deltaTime)).TakeWhile(__ => !__.AlmostEquals(1f, 0.01f)).DoOnCompleted(() =>
                                {
                                    foreach (var pair in mats)
                                    {
                                        if (pair.Key != null)
                                        {
                                            if (pair.Key.HasProperty("_Opacity"))
                                            {
                                                pair.Key.SetFloat("_Opacity", pair.Value);
                                            }
                                        }

                                    }
                                    Debug.Log("Finished unhiding");
                                    foreach (var g in gos)
                                    {
                                        DestroyImmediate(g.GetComponent<MeshRenderer>());
                                        if (!matRegisterDict.ContainsKey(_.Key)) Debug.LogWarning("Some mat is not registered!");
                                        else
                                        {
                                            foreach (var m in matRegisterDict[_.Key])
                                                WelmeTorRenderControl.RegisterMaterialUsage(m, false, true);
                                            matRegisterDict[_.Key].Clear();
                                            matRegisterDict.Remove(_.Key);
                                        }
                                    }
                                    if (TryGetElementFromGroupID(_.Key, out ele) && TryGetMeta(ele.ID, out eleMeta))
                                    {
                                        eleMeta.Visibility.Value = true;
                                    }
                                }).Subscribe(__ =>
                                {
                                    foreach (var pair in mats)
                                    {
                                        if (pair.Key.HasProperty("_Opacity"))
                                        {
                                            pair.Key.SetFloat("_Opacity", __ * pair.Value);
                                        }
                                    }

                                });
                            }
                        }
                        else // cannot find the mats that are faded
                        {
                            foreach (var g in gos)
                            {
                                DestroyImmediate(g.GetComponent<MeshRenderer>());
                                if (!matRegisterDict.ContainsKey(_.Key)) Debug.LogWarning("Some mat is not registered!");
                                else
                                {
                                    foreach (var m in matRegisterDict[_.Key])
                                        WelmeTorRenderControl.RegisterMaterialUsage(m, false, true);
                                    matRegisterDict[_.Key].Clear();
                                    matRegisterDict.Remove(_.Key);
                                }
                            }
                            if (TryGetElementFromGroupID(_.Key, out ele) && TryGetMeta(ele.ID, out eleMeta))
                            {
                                eleMeta.Visibility.Value = true;
                            }
                        }
                    }
                });
            }).AddTo(this);
            // The first time a door id appears, a flag is created for it; setting it true triggers
            // the ObserveAdd handler above.
            HiddenDoors.ObserveAdd().Subscribe(a =>
            {
                if (!doorHidingStreamDict.ContainsKey(a.Key))
                {
                    doorHidingStreamDict[a.Key] = new ReactiveProperty<bool>();
                }
                doorHidingStreamDict[a.Key].Value = true;
            }).AddTo(this);
            // Removal is ignored while the element is selected, since selection keeps it hidden
            // behind its highlighter.
            HiddenDoors.ObserveRemove().Where(a => !SelectedBIMObject.ContainsKey(a.Key)).Subscribe(a =>
            {
                if (!doorHidingStreamDict.ContainsKey(a.Key))
                {
                    doorHidingStreamDict[a.Key] = new ReactiveProperty<bool>();
                }
                doorHidingStreamDict[a.Key].Value = false;
            }).AddTo(this);
        }

        public void UpdateHiddenDoors(List<int> oldlist, List<int> newlist)
        {
            // HiddenDoors counts how many callers hide each door. oldlist belongs to the caller
            // and is updated to match newlist. With old [1, 2] and new [2, 3]: door 1 is
            // decremented and removed at 0, door 3 is added with count 1, and old becomes [2, 3].
            var removelist = new List<int>();
            foreach (var a in oldlist)
            {
                if (!newlist.Contains(a))
                {
                    removelist.Add(a);
                }
            }
            foreach (var a in removelist)
            {
                if (HiddenDoors.ContainsKey(a))
                {
                    HiddenDoors[a]--;
                    if (HiddenDoors[a] <= 0)
                    {
                        HiddenDoors.Remove(a);
                    }
                }
                else
                {
                    Debug.Log("missing door, this should not happen");
                }
                oldlist.Remove(a);
            }
            foreach (var a in newlist)
            {
                if (!oldlist.Contains(a))
                {
                    // A door enters at 0 and is then incremented, so only the first hide raises an
                    // add event; later counts only replace the value.
                    if (!HiddenDoors.ContainsKey(a))
                    {
                        HiddenDoors[a] = 0;
                    }
                    HiddenDoors[a]++;
                    oldlist.Add(a);
                }
            }
        }
        public bool IsDoorHidden(RaycastHit hit)
        {
            // A hit counts only if it resolves to a group id that is in HiddenDoors.
            if (TryGetGroupIDFromRaycastHit(hit, out int eleId)) return IsDoorHidden(eleId);
            return false;
        }

        public bool IsDoorHidden(int eleId)
        {
            return HiddenDoors.ContainsKey(eleId);
        }
        #endregion

        #region RayCast Specific
        bool TryGetMaterialUseGuid(Guid guid, out Material mat)
        {
            // Reads the material the factory built for that Guid.
            return _factory.Materials.TryGetValue(guid, out mat);
        }
        /// <summary>The data layer of a folder that the live link's Builder reads, which holds its properties.</summary>
        public static WelmeTor.FileStream.Transport DataLayer;
        /// <summary>The live link's Builder hands its data layer over once it has built: its properties (TryGetProperty),
        /// the scene's size and its layers (the "Layer" collections, keyed as ProcessBIMData keys them), each showing or hiding the
        /// renderers and colliders of its elements.</summary>
        public void SetDataLayer(WelmeTor.UnityApp.LiveLink.Builder builder)
        {
            // Stored statically; its presence also makes SceneOffSet zero and makes TryGetProperty
            // read from it first.
            DataLayer = builder.Transport;
            // the scene's size, as the factory's loader keeps it (its place stays: the Builder places at the origin);
            // the original bound, which the grid lines are measured against, is the model's own (SceneOffSet stays zero for a data layer)
            var renderers = builder.Renderers.GameObjects.Values.Select(g => g.GetComponent<MeshRenderer>()).Where(r => r != null).ToList();
            if (renderers.Count > 0)
            {
                // The union is seeded with the first renderer's bounds so the origin is not
                // included.
                _originalSceneBound = renderers.Skip(1).Aggregate(renderers[0].bounds, (b, r) => { b.Encapsulate(r.bounds); return b; });
                _sceneBound = new Bounds(Vector3.zero, _originalSceneBound.size);
            }
            var projectCount = GetAllMetaOf<ProjectMeta>().Count;
            foreach (var pair in GetAllMetaOf<CollectionMeta>())
            {
                var c = (Collection)pair.Value.BIMData;
                string key = (projectCount == 1 ? "" : ToBase64String(c.ProjectID) + "|") + c.GivenName;
                // Keys are formed the same way as in ProcessBIMData; non-layer collections and
                // keys already registered are skipped, so a second call does not subscribe twice.
                if (c.Context != "Layer" || nameToGuidMapForProjectAndLayer.ContainsKey(key)) continue;
                LayerStates[key] = !c.Hidden;
                nameToGuidMapForProjectAndLayer[key] = pair.Key;
                ((CollectionMeta)pair.Value).Visibility.Subscribe(vis =>
                {
                    // Every change scans all mesh instances and switches the collider and renderer
                    // of those whose element lists this collection.
                    foreach (var instance in GetAllMetaOf<MeshInstanceMeta>().Where(m => ((MeshInstanceMeta)m.Value).ElementData?.CollectionIds.Contains(pair.Key) == true))
                    {
                        ((MeshInstanceMeta)instance.Value).PhysicsGameObject?.SetActive(vis);
                        if (builder.Renderers.GameObjects.TryGetValue(instance.Key, out var renderer)) renderer.SetActive(vis);
                    }
                }).AddTo(this);
            }
        }
        public bool TryGetProperty(int elementID, out Property property)
        {
            // Three sources in order: the data layer (element found by its source id, its property
            // rebuilt into the resource property type), the scene builder's file (a null result
            // means success), then the factory.
            if (DataLayer != null)
            {
                var element = GetAllMetaOf<ElementMeta>().Values.Select(m => m.BIMData as Element).FirstOrDefault(e => e != null && e.SourceID == elementID.ToString());
                property = element != null && DataLayer.TryGet(element.PropertyId, out WelmeTor.BIM.Property p) ? new Property { Name = p.Name, Category = p.Category,
                    ResourceId = element.SourceID, Parameters = new WelmeTor.Format.Resources.Parameters { Values = p.Parameters.Values } } : null;
                return property != null;
            }
            if (_useSceneBuilder)
            {
                return WelmeTor.Viewer.SceneBuilderManager.Instance.WelmeTorFile.GetProperty(out property, elementID) == null;
            }
            return _factory.TryGetRawPropertyFromSourceID(elementID, out property);
        }

        public bool TryGetElementIDFromIFCGuid(string guid, out int eleID)
        {
            // The cache is filled only through PopulateIFCGuidToEleIDCache; a miss or an empty
            // guid gives −1.
            eleID = -1;
            if (string.IsNullOrEmpty(guid)) return false;
            return _ifcToEleIDCache.TryGetValue(guid, out eleID);
        }

        public void PopulateIFCGuidToEleIDCache(string guid, int id)
        {
            // A later call for the same guid replaces the earlier id.
            _ifcToEleIDCache[guid] = id;
        }
        public bool TryGetIFCGuidFromElementID(int elementID, out string guid)
        {
            guid = "";
            // Resolves the element's property first, then extracts the guid from it.
            if (!TryGetProperty(elementID, out Property prop)) return false;
            return TryGetIFCGuidFromPropertyParams(prop, out guid);
        }

        /// <summary>
        /// Attempt to parse out IFC guid from a property. To assemble the IFC guid, project id should be qualified. Using element 
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        public static bool TryGetIFCGuidFromPropertyParams(WelmeTor.Format.Resources.Property prop, out string guid)
        {
            // First tries the "IFC Guid" parameter of the "Guid" category. Otherwise it takes the
            // last 22 characters, the length of an IFC guid, of the property name, or of the first
            // parameter key when the name is not a parameter key. Names shorter than 22 give
            // false, and any exception is logged and leaves guid empty, which also gives false.
            guid = "";
            if (prop != null && prop.TryGetParameter("Guid", "IFC Guid", out guid)) return true;

            try
            {
                // SketchUp does not print IFC guid but we can make use of the name
                var nametoparse = prop.Name;
                if (!prop.Parameters.Values.ContainsKey(prop.Name))
                {
                    // can't find a category and parameter in the name, but this is only a guess forward.
                    nametoparse = prop.Parameters.Values.First().Key;
                }
                if (nametoparse.Length < 22)
                {
                    // IFC PARAM name should be more than 22 character
                    return false;
                }
                guid = nametoparse.Substring(nametoparse.Length - 22);
            }
            catch (Exception e)
            {
                Debug.LogError($"[TryGetIFCGuidFromElementID] Unable to get IFC guid. {e}");
            }

            return !string.IsNullOrEmpty(guid);
        }

        public static bool TryGetGroupIDFromRaycastHit(RaycastHit hit, out int groupID)
        {
            if (UseSceneBuilder)
            {
                // Scene-builder mode needs a loaded scene builder, otherwise −1 and false.
                if (WelmeTor.Viewer.SceneBuilderManager.Instance == null)
                {
                    Debug.Log("[VRC BIM] Scene builder not loaded");
                    groupID = -1;
                    return false;
                }
                return WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.TryGetGroupId(hit, out groupID);
            }
            else
            {
                // File mode parses the element's source id as the group id.
                groupID = -1;
                return TryGetElementFromRayhit(hit, out Element ele) && int.TryParse(ele.SourceID, out groupID);
            }
        }
        #endregion

        #region Editor level API
        public void UpdateHiddenElements(HashSet<int> hidden)
        {
            // An empty set unhides everything; otherwise elements dropped from the set are
            // unhidden unless still selected or hidden as doors, and newly listed ones are hidden
            // with their colliders. The stored set then becomes a copy of the argument.
            if (hidden.Count == 0)
            {
                UnHideAll();
            }
            else
            {
                foreach (var a in HiddenBIMElements.Where(x => !hidden.Contains(x)).ToList())
                {
                    HiddenBIMElements.Remove(a);
                    if (SelectedBIMObject.ContainsKey(a) || IsDoorHidden(a)) continue;
                    if (_useSceneBuilder)
                    {
                        WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.TryUnhideObject(a);
                    }
                    else if (TryGetElementFromGroupID(a, out Element ele) && TryGetMeta(ele.ID, out ElementMeta meta))
                    {
                        meta.Visibility.Value = true;
                        meta.Physics.Value = true;
                    }
                }
                foreach (var a in hidden)
                {
                    if (!HiddenBIMElements.Contains(a))
                    {
                        TryHideElement(a, true);
                    }
                }
            }
            Instance.HiddenBIMElements = new HashSet<int>(hidden);
        }
        public void TryHideElement(int elementId, bool modifyCollider = false)
        {
            // Hides rendering and, if asked, the collider too, then records the id as hidden in
            // the editor.
            if (_useSceneBuilder)
            {
                WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.TryHideObject(elementId, modifyCollider);
            }
            else
            {
                if (TryGetElementFromGroupID(elementId, out Element ele) && TryGetMeta(ele.ID, out ElementMeta meta))
                {
                    meta.Visibility.Value = false;
                    if (modifyCollider) (meta.Physics).Value = false;
                }
            }

            if (!HiddenBIMElements.Contains(elementId))
            {
                HiddenBIMElements.Add(elementId);
            }
        }

        public void UnHideAll()
        {
            // Scene-builder mode unhides everything and then re-hides selected objects and hidden
            // doors, which must stay hidden behind their highlighters or door fades.
            if (_useSceneBuilder)
            {
                WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.UnhideAll();
                foreach(var pair in SelectedBIMObject.Keys)
                {
                    WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.TryHideObject(pair);
                }
                foreach(var pair in HiddenDoors.Keys)
                {
                    WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.TryHideObject(pair);
                }
                WelmeTor.Viewer.ReactToGlobalValues.InvalidateRenderingAndMinimap();
            }
            else
            {
                // File mode shows all layers, projects, RPC objects and editor-hidden elements.
                SetAllVis(true);
            }
            // The editor-hidden set is emptied in both modes.
            HiddenBIMElements.Clear();
        }

        public void SelectElement(int elementId)
        {
            // Selection is counted: the first selection creates a highlighter from the element's
            // objects and hides the real element, and later selections only raise the count. Two
            // selected components of one element give 2, needing two deselects.
            if (!SelectedBIMObject.ContainsKey(elementId))
            {
                SelectedBIMObject[elementId] = 0;
                if (UseSceneBuilder)
                {
                    if (WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.TryGetGameObjects(elementId, out List<GameObject> go))
                    {
                        var highlighter = MeshHighlighterManager.Instance.CreateHighlighterForGameObjects(go);
                        _generatedHighlighter[elementId] = highlighter;
                        WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.TryHideObject(elementId);
                    }
                    else
                    {
                        Debug.LogError("[VRC BIM Manager] Unable to get game objects for id: " + elementId);
                    }
                }
                else
                {
                    if (TryGetElementFromGroupID(elementId, out Element element)
                        && TryGetGameObjectsFromElement(element, out List<GameObject> gameObjects))
                    {
                        // The highlighter is created only when the element has at least one
                        // collider object.
                        if (gameObjects.Count > 0)
                        {
                            var highlighter = MeshHighlighterManager.Instance.CreateHighlighterForGameObjects(gameObjects);
                            _generatedHighlighter[elementId] = highlighter;
                            if (TryGetMeta(element.ID, out ElementMeta eleMeta))
                            {
                                eleMeta.Visibility.Value = false;
                            }
                        }
                        // not able to get GameObject
                    }
                    else
                    {
                        Debug.LogError("[VRC BIM Manager] Unable to get game objects for id: " + elementId);
                    }
                }


            }
            SelectedBIMObject[elementId]++;
        }

        public void DeselectElement(int elementId)
        {
            if (!SelectedBIMObject.ContainsKey(elementId))
            {
                Debug.LogWarning("[VRC BIM Manager] Element not selected for id: " + elementId);
                return;
            }
            // When the count reaches zero the entry and its highlighter are removed.
            SelectedBIMObject[elementId]--;
            if (SelectedBIMObject[elementId] == 0)
            {
                SelectedBIMObject.Remove(elementId);
                if (_generatedHighlighter.TryGetValue(elementId, out MeshHighlighter outHighlighter) && outHighlighter != null && outHighlighter.gameObject != null)
                {
                    Destroy(outHighlighter.gameObject);
                    _generatedHighlighter.Remove(elementId);
                }
            }
            // The element is shown again only when nothing else keeps it hidden: not hidden in the
            // editor, not still selected and not a hidden door.
            if (!HiddenBIMElements.Contains(elementId) && !SelectedBIMObject.ContainsKey(elementId) && !IsDoorHidden(elementId))
            {
                if (UseSceneBuilder)
                {
                    WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.TryUnhideObject(elementId);
                }
                else
                {
                    if (TryGetElementFromGroupID(elementId, out Element ele) && TryGetMeta(ele.ID, out ElementMeta meta))
                    {
                        (meta.Visibility).Value = true;
                    }
                }

            }
        }

        public MeshHighlighter GetHighlightObject(int elementId)
        {
            // Logs a warning and returns null when no highlighter was created for the id.
            if (_generatedHighlighter.ContainsKey(elementId))
            {
                return _generatedHighlighter[elementId];
            }
            else
            {
                Debug.LogWarning("[VRC BIM Manager] Highlight not created for id: " + elementId);
                return null;
            }
        }
        #endregion

        #region FixedPosition
        /// <summary>
        /// Position and scale that put the model on the welcome-room table, set by
        /// CalculateScaledModelPositionScale.
        /// </summary>
        Vector3 _scaledModelPosition;
        float _scaledModelScale;

        public Vector3 ModelToNormalPosition(Vector3 pos)
        {
            // Turns a point on the table model back into full-size scene space. With scale 0.01,
            // model position (0, 1, 0) and SceneOffSet (50, 0, 30), the point (0.1, 1, 0) gives
            // (10, 0, 0) − (50, 0, 30) = (−40, 0, −30).
            return ((pos - _scaledModelPosition) / _scaledModelScale) - SceneOffSet;
        }

        public Vector3 NormalToModelPosition(Vector3 pos)
        {
            // Exact inverse of ModelToNormalPosition: (−40, 0, −30) with the same values gives
            // back (0.1, 1, 0).
            return ((pos + SceneOffSet) * _scaledModelScale) + _scaledModelPosition;
        }

        /// <summary>
        /// Center of the model's own bounds in file mode; zero in scene-builder mode, before an
        /// instance exists and once a data layer is set.
        /// </summary>
        public static Vector3 SceneOffSet => (UseSceneBuilder || Instance == null || DataLayer != null) ? Vector3.zero : Instance._originalSceneBound.center;

        public Transform GetDesiredKBCamTransform() => _desireDesktopCamSetup;
        /// <summary>
        /// In XR the head reference is the table model's position.
        /// </summary>
        public Vector3 GetDesiredXRHeadPosition() => _scaledModelPosition;

        public void ToggleWelcomeRoom(bool on)
        {
            // temp fix for false view minimap
            if (ModelViewRoom.Room && !GlobalData.Settings.caveSettings.IsActive)
            {
                ModelViewRoom.Room.SetActive(on);
            }
            if (!UseSceneBuilder)
            {
                // On: the roots move to the table position; off: back to −SceneOffSet, so the
                // scene center sits at the origin.
                _colliderRoot.position = on ? _scaledModelPosition : -SceneOffSet;
                _rendererRoot.position = on ? _scaledModelPosition : -SceneOffSet;
            }
            else
            {
                WelmeTor.Viewer.SceneBuilderManager.Instance.transform.position = on ? _scaledModelPosition : Vector3.zero;
            }



            // Table scale while on, full size while off; global illumination is forced off on the
            // table and otherwise follows the rendering mode.
            SetModelScale(on ? _scaledModelScale : 1f);
            if (on)
            {
                WelmeTorRenderControl.GetGlobalInstance().UseGI = WelmeTorRenderControl.OverrideBool.ForceFalse;
            }
            else
            {
                WelmeTorRenderControl.GetGlobalInstance().UseGI = WelmeTorRenderControl.OverrideBool.ByRenderingMode;
            }
            WelmeTorRenderControl.GetGlobalInstance().ForceUpdate();
            // The first time the room is shown, a thumbnail is taken.
            if (on && !ThumbnailDone)
            {
                TakeThumbnail();
            }
        }

        void Awake()
        {
            // Keeps the first instance; a duplicate removes only this component, not its
            // GameObject.
            if (Instance != null)
            {
                Debug.LogWarning("[VRCBIM Manager] Duplicate instance found");
                Object.Destroy(this);
                return;
            }
            Instance = this;
            RunMaterialConverterDebug = false;
        }
        void Start()
        {
            // File mode hooks the starting-quality check to the thumbnail event and loads from the
            // options folder; scene-builder mode activates the builder and relays its start and
            // finish events through this class.
            if (!UseSceneBuilder)
            {
                SceneAndThumbnailFinishedHandler += CheckStartingQuality;
                LoadFromFile(GlobalData.Options.FolderName);
            }
            else
            {
                sceneBuilder.gameObject.SetActive(true);

                WelmeTor.Viewer.SceneBuilderManager.SceneLoadingStartedHandler += OnSceneBuilderStartedLoaded;
                WelmeTor.Viewer.SceneBuilderManager.SceneLoadingFinishedHandler += OnProjectLoaded;
            }

        }

        void OnSceneBuilderStartedLoaded()
        {
            // Relays the scene builder's start event to this class's listeners.
            SceneLoadingStartedHandler?.Invoke();
        }

        void LateUpdate()
        {
            // Applies and clears the flags set during the frame by the reactive bindings, once per
            // frame.
            if (MeshInstanceApplyRequired)
            {
                WelmeTorRenderControl.GetGlobalInstance().MeshInstanceApplyChanges();
            }
            if (MinimapInvalidationRequired)
            {
                WelmeTor.Viewer.ReactToGlobalValues.InvalidateRenderingAndMinimap();
            }
            MeshInstanceApplyRequired = false;
            MinimapInvalidationRequired = false;
        }

        private void PopulateLayerAndProjectInfo()
        {
            // Reads every layer from the scene. For a merged project, a layer is grouped under its
            // project name, which starts visible. Each layer's state is taken from the scene and
            // applied again so its project's state is included. Layers containing "- RPC" are
            // grouped under a project named "RPC".
            List<string> layers = WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.GetLayers();
            if (layers != null)
            {
                foreach (string layer in layers)
                {
                    if (LayerLookUp.IsValidMergedProject)
                    {
                        var projectGuid = LayerLookUp.GetLayerGuidFromLayerName(layer);
                        string project = LayerLookUp.GetProjectName(projectGuid);
                        if (!string.IsNullOrEmpty(project))
                        {
                            if (!ProjectStates.ContainsKey(project))
                            {
                                ProjectStates[project] = true;
                            }

                            if (!_projectLayerMap.TryGetValue(project, out var l))
                            {
                                _projectLayerMap[project] = new List<string>();
                            }
                            _projectLayerMap[project].Add(layer);
                            _layerProjectMap[layer] = project;
                        }
                    }
                    LayerStates[layer] = WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.GetLayerVisibility(layer);
                    InternalSetLayerState(layer, WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.GetLayerVisibility(layer));
                    if (layer.Contains("- RPC"))
                    {
                        ProjectStates["RPC"] = true;
                        if (!_projectLayerMap.TryGetValue("RPC", out var l))
                        {
                            _projectLayerMap["RPC"] = new List<string>();
                        }
                        _projectLayerMap["RPC"].Add(layer);
                        _layerProjectMap[layer] = "RPC";
                    }
                }
            }
        }

        private void SetModelScale(float scale)
        {
            if (UseSceneBuilder)
            {
                // Scales the scene builder's transform or both roots; the render control's
                // conceptual stripe size follows the same scale.
                SceneBuilderManager.Instance.transform.localScale = scale * Vector3.one;
            }
            else
            {
                _colliderRoot.localScale = scale * Vector3.one;
                _rendererRoot.localScale = scale * Vector3.one;
            }
            WelmeTorRenderControl.GetGlobalInstance().SetConceptualStripeSize(scale);
        }

        private void CalculateScaledModelPositionScale()
        {
            // Fits the model's footprint on the table: the smaller of the width and depth ratios,
            // times 0.9. A 2 by 1 table and a 100 by 40 model give 0.02 and 0.025, so scale 0.018.
            // The height ratio is only logged.
            Bounds tableBound = Table.GetComponent<MeshRenderer>().bounds;
            var WidthScale = tableBound.size.x / _originalSceneBound.size.x;
            var DepthScale = tableBound.size.z / _originalSceneBound.size.z;
            var scaleCandidate = Mathf.Min(WidthScale, DepthScale);
            var HeightScale = tableBound.size.y / _originalSceneBound.size.y;
            Debug.Log(string.Format("[CalculateScaledModelPositionScale] WidthScale {0}", scaleCandidate));
            Debug.Log(string.Format("[CalculateScaledModelPositionScale] HeightScale {0}", HeightScale));

            _scaledModelScale = scaleCandidate * 0.9f;
            _scaledSceneBound = new Bounds(_scaledModelScale * _originalSceneBound.center, _scaledModelScale * _originalSceneBound.size);
            // Shifting by minus the scaled bound center brings the model's center to the table
            // position raised by the table height plus half the scaled model height.
            var offset = -_scaledSceneBound.center;
            _scaledModelPosition = Table.transform.position + new Vector3(0, tableBound.size.y + (_scaledSceneBound.size.y / 2), 0) + offset;
            // The roots start at full size in scene position; ToggleWelcomeRoom moves them to the
            // table.
            _colliderRoot.position = -SceneOffSet;
            _rendererRoot.position = -SceneOffSet;
        }

        private void LoadWelcomeRoom()
        {
            // Loads the room scene additively, sizes the model for the table and fits the sun's
            // shadow bounds to SceneBound.
            SceneManager.LoadScene("NewRoom", LoadSceneMode.Additive);
            CalculateScaledModelPositionScale();
            WelmeTorRenderControl.GetGlobalInstance().SunCustom.GetComponent<ManualShadowLight>().UpdateBoundMesh(SceneBound.min, SceneBound.max);

            // Multi-user clients, and folders that already hold a saved project thumbnail, do not
            // take a new one.
            if ((GlobalData.Options.IsClient && GlobalData.Options.MultiUser) || File.Exists(Path.Combine(Path.Combine(GlobalData.Options.FolderName, "session"), "ProjectThumbnail.jpg")))
            {
                ThumbnailDone = true;
            }

        }

        /// <summary>
        /// Once true no thumbnail is taken, and the load pipeline fires the scene-and-thumbnail
        /// event itself.
        /// </summary>
        bool ThumbnailDone = false;
        public void TakeThumbnail()
        {
            try
            {
                // Standalone runs never take a thumbnail. The camera sits at the desktop pose and
                // aims at the scaled model's center height above the table. A failure is logged
                // and still marks the thumbnail done, so it is not retried.
                if (!ThumbnailDone && !GlobalData.Options.IsStandalone)
                {
                    ScreenshotTaker.Instance.TakeThumbnail(_desireDesktopCamSetup.position, Table.transform.position + new Vector3(0, Table.GetComponent<MeshRenderer>().bounds.size.y + (_scaledSceneBound.size.y / 2), 0));
                    ThumbnailDone = true;
                    SceneAndThumbnailFinishedHandler?.Invoke();
                }
            }
            catch (Exception e)
            {
                Debug.Log("Something wrong with making thumbnail, ignore for this session\n" + e.Message);
                ThumbnailDone = true;
            }

        }

        /// <summary>
        /// Cached size of the geometry file in millions of bytes; 0 means not yet read.
        /// </summary>
        private uint fileSize = 0;

        private void OnProjectLoaded()
        {
            // Scene-builder counterpart of the end of ProcessBIMData: takes the bounds from the
            // scene builder, loads the welcome room, fills layer and project states, fires the
            // same events, then wires the door fade.
            Debug.Log("[VRC BIM] Project loaded");
            _originalSceneBound = WelmeTor.Viewer.SceneBuilderManager.Instance.Bounding;
            LoadWelcomeRoom();
            PopulateLayerAndProjectInfo();
            ModelLoadingFinishedHandler?.Invoke();

            if (ThumbnailDone)
            {
                SceneAndThumbnailFinishedHandler?.Invoke();
            }
            SceneLoadingFinishedHandler?.Invoke();
            _sceneUpdates.OnNext(++_sceneUpdateCount);

            // Same per-door fade as PrepareDoorHandling, except that hiding and showing go through
            // the scene's object hide calls and materials come from the scene builder by material
            // id.
            var doorHidingStreamDict = new ReactiveDictionary<int, ReactiveProperty<bool>>();
            var matDict = new Dictionary<int, List<KeyValuePair<Material, float>>>();
            var matRegisterDict = new Dictionary<int, List<Material>>();
            var smoothDict = new Dictionary<int, ValueSmoother>();
            var subscripts = new Dictionary<int, IDisposable>();
            doorHidingStreamDict.ObserveAdd().Subscribe(_ =>
            {
                _.Value.SkipLatestValueOnSubscribe().Throttle(TimeSpan.FromMilliseconds(50)).Subscribe(hide =>
                {
                    if (hide)
                    {
                        //Disable MeshInstance
                        WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.TryHideObject(_.Key);

                        var gos = new List<GameObject>();
                        // The third argument is passed as true; the objects returned are the ones
                        // that receive the temporary renderers.
                        WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.TryGetGameObjects(_.Key, out gos, true);

                        var mats = new List<KeyValuePair<Material, float>>();
                        matDict[_.Key] = mats;

                        List<List<int>> outArray = new List<List<int>>();
                        // Holds one list of material ids per object, in the same order as gos, so
                        // entry i gives the materials for object i.
                        WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.TryGetMaterialIds(_.Key, out outArray);
                        for (var i = 0; i < gos.Count; i++)
                        {
                            var g = gos[i];
                            if (g.GetComponent<MeshRenderer>())
                            {
                                DestroyImmediate(g.GetComponent<MeshRenderer>());
                            }

                            var matsToAssign = new List<Material>();
                            foreach (var matId in outArray[i])
                            {
                                Material sourceMaterial;
                                // Ids with no material in the scene builder are skipped, so an
                                // object can receive fewer materials than it has ids.
                                if (WelmeTor.Viewer.SceneBuilderManager.Instance.GetMaterialById(matId, out sourceMaterial))
                                {
                                    Material mat = new Material(sourceMaterial);

                                    mat.CopyPropertiesFromMaterial(sourceMaterial);
                                    mat.mainTextureOffset = sourceMaterial.mainTextureOffset;
                                    mat.mainTextureScale = sourceMaterial.mainTextureScale;

                                    if (mat.HasProperty("_Opacity") && mat.GetFloat("_Opacity") < 1f)
                                        SetStandardBlendingMode.SetupMaterialWithBlendMode(mat, SetStandardBlendingMode.BlendMode.Fade);
                                    else SetStandardBlendingMode.SetupMaterialWithBlendMode(mat, SetStandardBlendingMode.BlendMode.FadeOpaque);
                                    if (mat.HasProperty("_Opacity")) mat.SetFloat("_Opacity", Mathf.Min(mat.GetFloat("_Opacity"), 0.99f)); // for shadow modification in effect during hiding

                                    //register new material in order to get normal


                                    if (!matRegisterDict.ContainsKey(_.Key))
                                    {
                                        matRegisterDict[_.Key] = new List<Material>();
                                    }
                                    else
                                    {
                                        Debug.LogWarning("Material unregister might not work properly");
                                        foreach (var _g in matRegisterDict[_.Key])
                                        {
                                            WelmeTorRenderControl.RegisterMaterialUsage(_g, false, true);
                                        }
                                    }
                                    var registered = WelmeTorRenderControl.RegisterMaterialUsage(mat, true, true);
                                    matRegisterDict[_.Key].Add(mat);
                                    matsToAssign.Add(registered);
                                }
                            }
                            g.AddComponent<MeshRenderer>().materials = matsToAssign.ToArray();
                            foreach (var m in g.GetComponent<MeshRenderer>().sharedMaterials)
                            {
                                if (m.HasProperty("_Opacity"))
                                {
                                    mats.Add(new KeyValuePair<Material, float>(m, m.GetFloat("_Opacity")));
                                }
                            }
                        }
                        if (!smoothDict.ContainsKey(_.Key))
                        {
                            smoothDict[_.Key] = new ValueSmoother(0.15f, 1f, 0.004f, 2);
                        }

                        smoothDict[_.Key].reset(1f);
                        if (subscripts.ContainsKey(_.Key))
                        {
                            subscripts[_.Key].Dispose();
                        }
                        subscripts[_.Key] = Observable.EveryUpdate().Select(__ => smoothDict[_.Key].smooth(0f, Time.deltaTime)).TakeWhile(__ => !__.AlmostEquals(0f, 0.01f)).DoOnCompleted(() =>
                        {
                            foreach (var pair in mats)
                            {
                                if (pair.Key.HasProperty("_Opacity"))
                                {
                                    pair.Key.SetFloat("_Opacity", 0f);
                                }

                            }
                            Debug.Log("Finished hiding");
                            foreach (var g in gos)
                            {
                                g.GetComponent<MeshRenderer>().enabled = false;
                            }
                        }).Subscribe(__ =>
                        {
                            foreach (var pair in mats)
                            {
                                if (pair.Key.HasProperty("_Opacity"))
                                {
                                    pair.Key.SetFloat("_Opacity", pair.Value * __);
                                }
                            }
                        });

                    }
                    else
                    {
                        var gos = new List<GameObject>();
                        WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.TryGetGameObjects(_.Key, out gos, true);
                        var mats = new List<KeyValuePair<Material, float>>();
                        if (matDict.TryGetValue(_.Key, out mats))
                        {
                            if (subscripts.ContainsKey(_.Key))
                            {
                                subscripts[_.Key].Dispose();
                            }
                            if (smoothDict.ContainsKey(_.Key))
                            {
                                foreach (var g in gos)
                                {
                                    if (g.GetComponent<MeshRenderer>() != null && g.GetComponent<MeshRenderer>().enabled == false)
                                    {
                                        g.GetComponent<MeshRenderer>().enabled = true;
                                    }
                                }
                                subscripts[_.Key] = Observable.EveryUpdate().Select(__ => smoothDict[_.Key].smooth(1f, Time.deltaTime)).TakeWhile(__ => !__.AlmostEquals(1f, 0.01f)).DoOnCompleted(() =>
                                {
                                    foreach (var pair in mats)
                                    {
                                        if (pair.Key.HasProperty("_Opacity"))
                                        {
                                            pair.Key.SetFloat("_Opacity", pair.Value);
                                        }

                                    }
                                    Debug.Log("Finished unhiding");

                                    foreach (var g in gos)
                                    {
                                        DestroyImmediate(g.GetComponent<MeshRenderer>());
                                        if (!matRegisterDict.ContainsKey(_.Key)) Debug.LogWarning("Some mat is not registered!");
                                        else
                                        {
                                            foreach (var m in matRegisterDict[_.Key])
                                                WelmeTorRenderControl.RegisterMaterialUsage(m, false, true);
                                            matRegisterDict[_.Key].Clear();
                                            matRegisterDict.Remove(_.Key);
                                        }
                                    }
                                    WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.TryUnhideObject(_.Key);
                                }).Subscribe(__ =>
                                {
                                    foreach (var pair in mats)
                                    {

                                        if (pair.Key.HasProperty("_Opacity"))
                                        {
                                            pair.Key.SetFloat("_Opacity", __ * pair.Value);
                                        }
                                    }
                                });
                            }
                        }
                        else
                        {
                            foreach (var g in gos)
                            {
                                DestroyImmediate(g.GetComponent<MeshRenderer>());
                                if (!matRegisterDict.ContainsKey(_.Key)) Debug.LogWarning("Some mat is not registered!");
                                else
                                {
                                    foreach (var m in matRegisterDict[_.Key])
                                        WelmeTorRenderControl.RegisterMaterialUsage(m, false, true);
                                    matRegisterDict[_.Key].Clear();
                                    matRegisterDict.Remove(_.Key);
                                }
                            }
                            WelmeTor.Viewer.SceneBuilderManager.Instance.Scene.TryUnhideObject(_.Key);
                        }
                    }
                });
            });
            HiddenDoors.ObserveAdd().Subscribe(a =>
            {
                if (!doorHidingStreamDict.ContainsKey(a.Key))
                {
                    doorHidingStreamDict[a.Key] = new ReactiveProperty<bool>();
                }
                doorHidingStreamDict[a.Key].Value = true;
            });
            HiddenDoors.ObserveRemove().Where(a => !SelectedBIMObject.ContainsKey(a.Key)).Subscribe(a =>
            {
                if (!doorHidingStreamDict.ContainsKey(a.Key))
                {
                    doorHidingStreamDict[a.Key] = new ReactiveProperty<bool>();
                }
                doorHidingStreamDict[a.Key].Value = false;
            });
        }
        #endregion

        #region Miscs
        /// <summary>
        /// Static cache shared by all instances; null or empty means not read yet or not found.
        /// </summary>
        [SerializeField]
        private static string _transMinXYZ;
        public static string GetTransformMinXYZ
        {
            get
            {
                // Scans the meta rows of data.vrc for the minimum corner of the world bounding
                // box. Any failure leaves the cache empty, and an empty result is returned as ""
                // and read again on the next call.
                if (string.IsNullOrEmpty(_transMinXYZ))
                {
                    try
                    {
                        using (var _vrcFile = new SQLiteConnection(Path.Combine(GlobalData.Options.FolderName, "data.vrc"), true))
                        {
                            _vrcFile.Table<MetaTable>().ToList().ForEach(x =>
                            {
                                if (x.Key == "WorldBoundingBox_minXYZ")
                                {
                                    _transMinXYZ = x.Value;
                                }
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        _transMinXYZ = null;
                    }
                }

                if (!string.IsNullOrEmpty(_transMinXYZ))
                {
                    return _transMinXYZ;
                }

                return "";
            }
        }
        [SerializeField]
        private static string _transMaxXYZ;
        public static string GetTransformMaxXYZ
        {
            get
            {
                // Same lookup as GetTransformMinXYZ, for the maximum corner.
                if (string.IsNullOrEmpty(_transMaxXYZ))
                {
                    try
                    {
                        using (var _vrcFile = new SQLiteConnection(Path.Combine(GlobalData.Options.FolderName, "data.vrc"), true))
                        {
                            _vrcFile.Table<MetaTable>().ToList().ForEach(x =>
                            {
                                if (x.Key == "WorldBoundingBox_maxXYZ")
                                {
                                    _transMaxXYZ = x.Value;
                                }
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        _transMaxXYZ = null;
                    }
                }

                if (!string.IsNullOrEmpty(_transMaxXYZ))
                {
                    return _transMaxXYZ;
                }

                return "";
            }
        }
        #endregion

        private void OnDrawGizmosSelected()
        {
            // Draws SceneBound as a wire box in the editor when this object is selected.
            Bounds b = SceneBound;
            Gizmos.DrawWireCube(b.center, b.size);
        }
    }
}
