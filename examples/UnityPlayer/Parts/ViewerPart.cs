using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mirror;
using UnityEngine;
using WelmeTor.UnityApp;
using WelmeTor.UnityApp.Network;
using WelmeTor.UnityApp.Network.Adapter;
using WelmeTor.UnityApp.UI;
using WelmeTor.Viewer;
using Object = UnityEngine.Object;
using NetworkManager = WelmeTor.UnityApp.Network.NetworkManager;
using static UnityPlayer.Parts.ViewerUserRig;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// 005 viewer: the viewer scene's start (GlobalData, the global value structs, BIMManager with its collider and
    /// renderer roots, SceneBuilderManager with its Scene, ReactToGlobalValues, HttpClient and HttpClientHub, the
    /// network manager with its Mirror adapter, the desktop user's camera) reads the app's arguments
    /// (--welmetor-folder-name=DIR ...). An 008 project (manifest.json, data.vrc) is built by SceneBuilderManager;
    /// a data-layer folder (resources.db, as the Revit add-in exports it) by the live link's Builder reading the folder,
    /// which is also how the Revit live link (--welmetor-live-link) joins. The part runs frames until the model has
    /// loaded and prints what was built.
    /// </summary>
    public partial class ViewerPart : IPart
    {
        private string _folder;
        private bool _dataLayer;
        private bool _loaded;
        private bool _factory;
        private int _sessionFrames, _loadedFrame = -1, _batches, _waitBatches = 1;
        private WelmeTor.UnityApp.LiveLink.Builder _builder;
        private GameObject _rendererRoot, _colliderRoot;
        private ViewerActions _toolActions;

        public string Name => "Viewer";

        // The viewer scene's global values (struct/key:type), as its ReactiveStructs hold them, at their defaults.
        private const string GlobalValues =
            "Settings/AutoHideDoor:bool Cave/Separation:float Cave/WallWidth:float Cave/UserHeight:float " +
            "Cave/DistanceAboveFloor:float Cave/OffsetX:float Cave/DistanceToWall:float Cave/FlipFront:bool " +
            "Cave/LeftAngle:float Cave/FlipLeft:bool Cave/RightAngle:float Cave/FlipRight:bool KBUI/DisableVR:bool " +
            "Settings/GOEnable:bool Settings/GOThreshold:float Settings/HDR:bool Settings/SSREnable:bool " +
            "Settings/SSRWithVR:bool Settings/SSRAmount:float Settings/DoubleSided:bool " +
            "Session/SectionBoxHighlightInsides:bool Settings/HighlightColorfulMaterials:bool " +
            "Settings/HighlightColMatThreshold:float Session/SectionBoxRotation:float Session/SectionBoxRotationX:float " +
            "Session/SectionBoxRotationZ:float Session/SectionBoxPos:string Session/SectionBoxWidth:float " +
            "Session/SectionBoxDepth:float Session/SectionBoxHeight:float Session/SectionBoxHighlight:bool " +
            "Session/SectionBoxEnabled:bool Session/SectionBoxFront:bool Session/SectionBoxBack:bool " +
            "Session/SectionBoxLeft:bool Session/SectionBoxRight:bool Session/SectionBoxTop:bool " +
            "Session/SectionBoxBottom:bool Session/SectionBoxFirstPlane:float Settings/ShadedStyle:bool " +
            "KBUI/ShowSidePanel:bool Settings/AxisSetting:string Settings/MetricSystem:bool VRUI/ShowSidePanel:bool " +
            "UI/NoGrid:bool Session/RenderingMode:float Settings/OrbitMode:bool " +
            "Cave/PresentorInput:bool Cave/MouseSpeed:float Cave/WalkSpeed:float " +
            "UI/DoubleSidedButtonDisabled:bool KBUI/PointerMode:bool KBUI/WalkMode:bool KBUI/LocalUserName:string " +
            "Settings/Lines:bool Settings/LinesXRay:bool Settings/LinesSketch:bool KBUI/ViewDistance:float " +
            "Settings/InvertUpDown:bool KBUI/UserHeight:float KBUI/TeleportTarget:string KBUI/ShowGrid:bool " +
            "VRUI/ShowGrid:bool VRUI/WalkMode:bool Settings/SSRIncrease:float Settings/SSRRange:float " +
            "Settings/SSRQuality:float Settings/GOAmount:float Settings/GOWearAndDust:float Settings/GOGlare:float " +
            "Settings/GOReflection:float Settings/SceneChoice:string Settings/ShadowStyle:string " +
            "Settings/ShadowSoftness:float Settings/AmbientOcclusion:bool Settings/HDRBloom:float Settings/XRayDepth:float " +
            "Settings/WhiteMaterials:bool Settings/FieldOfView:float Settings/QuickMastering:bool Settings/Brightness:float " +
            "Settings/Contrast:float Settings/Saturation:float Settings/ColorWarmth:float VRUI/UserHeightOffset:float " +
            "Settings/MeasureBox:bool Cave/VerticalAdjust:bool UI/ScaffoldingText:string VRUI/ViewDistance:float " +
            "Session/SectionCut:string Cave/OffsetY:float KBUI/PanoramaScreenshot:bool KBUI/WalkMode:bool VRUI/WalkMode:bool " +
            "KBUI/ShowSidePanel:bool VRUI/ShowSidePanel:bool KBUI/DrawProjected:bool KBUI/CreateAndPlaceSelection:string KBUI/DetailPanelPage:string ";

        public void Start(string[] args)
        {
            if (Program.Arg(args, "--welmetor-folder-name") == null) throw new ArgumentException("--welmetor-folder-name=DIR names the project to view.");
            // the app resolves the name (a bare name is a folder of the WelmeTor library)
            _folder = GlobalData.Options.FolderName;
            _dataLayer = File.Exists(Path.Combine(_folder, "resources.db"));
            var liveLink = args.Any(a => a == "--welmetor-live-link");
            // the scene's BIMManager either hands an 008 project to SceneBuilderManager (the default) or loads the
            // folder itself with its BuilderFactory (--factory)
            _factory = args.Any(a => a == "--factory");
            // --session-frames=N: the viewer stays N frames in its session after the model has loaded
            _sessionFrames = int.Parse(Program.Arg(args, "--session-frames") ?? "0");
            // --batches=N: with the live link, the viewer stays until N batches have been built
            _waitBatches = int.Parse(Program.Arg(args, "--batches") ?? "1");
            // --do=ACTION,...: the user's actions once the model has loaded (ViewerActions.cs)
            StartActions(args);
            Console.WriteLine("Viewer: {0} ({1})", _folder, liveLink ? "Revit live link" : _dataLayer ? "data-layer folder" : "008 project");

            foreach (var group in GlobalValues.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Distinct().Select(v => v.Split('/', ':')).GroupBy(v => v[0]))
            {
                var values = new GameObject(group.Key + " (ReactiveStruct)");
                values.SetActive(false);
                var reactiveStruct = values.AddComponent<ReactiveStruct>();
                reactiveStruct.GlobalContextName = group.Key;
                foreach (var v in group)
                    reactiveStruct.StartValues.Add(new ReactiveStruct.ValueUI { Key = v[1], Value = v[2] == "bool" ? "false" : v[2] == "float" ? "0" : "", IsNumber = v[2] == "float" });
                values.SetActive(true);
            }

            // the app's string tables, as its Resources hold them (ViewerUIPages2.cs)
            ViewerUIPages2.RegisterLocales();
            new GameObject("GlobalData").AddComponent<GlobalData>();
            new GameObject("Dispatcher").AddComponent<Dispatcher>();
            new GameObject("UtilizationsTrackerManager").AddComponent<UtilizationsTrackerManager>();
            new GameObject("HttpClient").AddComponent<HttpClient>();
            new GameObject("HttpClientHub").AddComponent<HttpClientHub>();

            var network = new GameObject("NetworkManager");
            var adapterObject = new GameObject("Mirror");
            adapterObject.SetActive(false);
            // a standalone viewer is a host on this machine only: its offline transport listens on a free port
            var adapter = adapterObject.AddComponent<VRCMirrorNetworkManagerAdapter>();
            adapter.transport = adapterObject.AddComponent<Transport>();
            // a multi-user session meets on Mirror's port (7777); an offline one takes a free port
            if (!args.Any(a => a == "--welmetor-multi-user")) adapter.transport.port = 0;
            adapter.OfflineTransport = adapterObject.AddComponent<Transport>();
            adapter.OfflineTransport.port = 0;
            var networkManager = network.AddComponent<NetworkManager>();
            networkManager.AdapterObject = adapterObject;
            networkManager.UserPrefab = new GameObject("User (prefab)");
            networkManager.UserPrefab.SetActive(false);
            // the user's actions (--tool=NAME --click=X,Y...) and --do's: the session spawns the user prefab with its tools
            // for each user; the scene's session and UGC services (ViewerActions.cs)
            _toolActions = ViewerActions.FromArguments(args);
            if (_toolActions != null || _actions.Count > 0)
            {
                ViewerActions.BuildUserRig(args, networkManager);
                BuildUgcServices();
            }
            // --covers: the scene's loading and reconnect covers (ViewerUIPages2.cs)
            if (args.Contains("--covers")) StartCovers();

            // the renderer's shaders are assets: plain placeholders stand for them
            foreach (var shader in new[] { "Shaders/BlurEffectConeTaps", "Shaders/GIMoveToGIMap", "Shaders/GIProxy", "Shaders/SampleEnvironment", "Shaders/ScreenSpaceBuffer", "Shaders/ScreenSpaceReflection" })
                Resources.Register(shader, Shader.Find(shader));
            foreach (var material in new[] { "RenderToolsArrow", "RenderToolsBox", "RenderToolsBoxEdges", "RenderToolsPlane", "RenderToolsSphere" })
                Resources.Register("Materials/" + material, new Material(Shader.Find("Unlit/Color")) { name = material });
            Resources.Register("noise-bump-fallback", new Texture2D(4, 4) { name = "noise-bump-fallback" });
            var profile = ScriptableObject.CreateInstance<UnityEngine.Rendering.PostProcessing.PostProcessProfile>();
            profile.AddSettings<UnityEngine.Rendering.PostProcessing.Bloom>();
            profile.AddSettings<WelmeTorMastering>();
            profile.AddSettings<Kino.PostProcessing.Sharpen>();
            Resources.Register("PostProcessingProfile", profile);

            var render = new GameObject("WelmeTorRenderControl");
            render.SetActive(false);
            var renderControl = render.AddComponent<WelmeTorRenderControl>();
            renderControl.SunRotation = new GameObject("Sun Rotation");
            renderControl.SunDirectional = new GameObject("Sun", typeof(Light));
            renderControl.SunCustom = new GameObject("Sun Shadow", typeof(Light), typeof(ManualShadowLight));
            renderControl.RefProbe = new GameObject("Reflection Probe", typeof(ReflectionProbe));
            renderControl.RefProbe2 = new GameObject("GI Reflection Probe").AddComponent<TweakerReflectionProbe>();
            var gi = new GameObject("GI Origin");
            gi.SetActive(false);
            renderControl.GIOrigin = gi.AddComponent<GIRenderer>();
            renderControl.GIOrigin.CubemapRenderer = new GameObject("GI Cubemap Camera", typeof(Camera));
            renderControl.GIOrigin.CubemapRenderer.transform.SetParent(gi.transform, false);
            renderControl.GIOrigin.TraceSphere = new GameObject("GI Trace Sphere", typeof(SphereCollider));
            renderControl.GIOrigin.TraceSphere.transform.SetParent(gi.transform, false);
            renderControl.GIOrigin.LightInjectionMesh = new GameObject("GI Light Injection");
            renderControl.GIOrigin.LightInjectionMesh.transform.SetParent(gi.transform, false);
            gi.SetActive(true);
            renderControl.Skybox = new Material(Shader.Find("Skybox/Procedural")) { name = "Skybox" };
            renderControl.SunFlare = new Material(Shader.Find("Unlit/Color")) { name = "Sun flare" };
            renderControl.MainLineMat = new Material(Shader.Find("Unlit/Color")) { name = "Main lines" };
            foreach (var part in new[] { renderControl.SunRotation, renderControl.SunDirectional, renderControl.SunCustom, renderControl.RefProbe, renderControl.RefProbe2.gameObject, renderControl.GIOrigin.gameObject })
                part.transform.SetParent(render.transform, false);
            render.SetActive(true);

            var camera = new GameObject("Desktop Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";

            _rendererRoot = new GameObject("Renderers");
            _colliderRoot = new GameObject("Colliders");
            var bim = new GameObject("BIMManager");
            bim.SetActive(false);
            var bimManager = bim.AddComponent<BIMManager>();
            Set(bimManager, "_useSceneBuilder", !_dataLayer && !_factory);
            // a data-layer folder is built by the live link's Builder; BIMManager only keeps the BIM data's metas
            bimManager.enabled = !_dataLayer;
            BIMManager.SceneLoadingFinishedHandler += () => _loaded = true;
            Set(bimManager, "_rendererRoot", _rendererRoot.transform);
            Set(bimManager, "_colliderRoot", _colliderRoot.transform);
            Set(bimManager, "_lineMaterial", new Material(Shader.Find("Unlit/Color")) { name = "Lines" });
            // the selection's highlighter, which BIMManager asks for the selected element's highlight
            var highlighter = Prefab("MeshHighlighter").AddComponent<MeshHighlighter>();
            Set(highlighter, "_highlightMaterial", new Material(Shader.Find("Unlit/Color")) { name = "Highlight" });
            Set(new GameObject("MeshHighlighterManager").AddComponent<MeshHighlighterManager>(), "HighlighterPrefab", highlighter);
            // the welcome room's table, which the model is shown on at a small scale
            var table = new GameObject("Welcome Room Table", typeof(MeshFilter), typeof(MeshRenderer));
            table.GetComponent<MeshFilter>().sharedMesh = new Mesh { name = "Table", vertices = new[] { new Vector3(-1, 0, -0.5f), new Vector3(1, 0.8f, 0.5f) } };
            Set(bimManager, "Table", table);

            if (!_dataLayer && !_factory)
            {
                var sceneBuilderObject = new GameObject("SceneBuilderManager");
                sceneBuilderObject.SetActive(false);
                var sceneBuilder = sceneBuilderObject.AddComponent<SceneBuilderManager>();
                sceneBuilder.Scene = new GameObject("Scene").AddComponent<WelmeTor.Integration.Unity.Scene>();
                sceneBuilder.Scene.transform.SetParent(sceneBuilderObject.transform, false);
                sceneBuilder.Player = new GameObject("TutorialPlayer").AddComponent<TutorialPlayer>();
                sceneBuilder.MainLineMat = new Material(Shader.Find("Unlit/Color")) { name = "Main lines" };
                sceneBuilder.SelectionLineMat = new Material(Shader.Find("Unlit/Color")) { name = "Selection lines" };
                Set(bimManager, "sceneBuilder", sceneBuilder);
                sceneBuilderObject.SetActive(true);
            }
            bim.SetActive(true);

            if (_dataLayer)
            {
                var option = new WelmeTor.UnityApp.LiveLink.BuilderOption
                {
                    DefaultMaterial = new Material(Shader.Find("Standard")) { name = "Default" },
                    RendererRoot = _rendererRoot,
                    PhysicsRoot = _colliderRoot,
                    LoadFromFile = !liveLink
                };
                // the live link: the Revit add-in's pipe for this folder sends each change as a batch, which the
                // Builder applies
                _builder = new WelmeTor.UnityApp.LiveLink.Builder(option, _folder, (ids, batch) =>
                {
                    Console.WriteLine("[viewer] batch {0} built: {1} renderers in the scene", batch, _rendererRoot.transform.childCount);
                    _loaded = ++_batches >= _waitBatches;
                }, Debug.Log);
                ViewerToolReport.DataLayer = _builder.Transport;
            }
        }

        public bool Update(int frame)
        {
            if (!_loaded) return false;
            if (_loadedFrame < 0)
            {
                _loadedFrame = frame;
                // a data-layer folder is built by the live link's Builder, not by BIMManager: its offline session, which
                // spawns the user, starts as BIMManager starts a project's
                if (_dataLayer && (_toolActions != null || _actions.Count > 0)) NetworkManager.Instance.BeginOfflineSession();
            }
            if (!RunActions()) return false;
            if (frame - _loadedFrame < _sessionFrames) return false;
            if (_toolActions != null && !_toolActions.Update()) return false;
            if (_sessionFrames > 0)
                Console.WriteLine("Session: {0}, {1} users spawned", NetworkServer.active ? "host with " + NetworkServer.connections.Count + " connections" : NetworkClient.isConnected ? "client connected" : "not connected",
                    Object.FindObjectsOfType<NetworkIdentity>(true).Length);
            Console.WriteLine("Loaded at frame {0}.", _loadedFrame);
            if (GlobalData.Manifest != null)
                Console.WriteLine("Manifest: {0} ({1} {2})", GlobalData.Manifest.FileName, GlobalData.Manifest.Source?.Type, GlobalData.Manifest.Version);
            var levels = BIMManager.Instance.Levels;
            Console.WriteLine("Levels: {0}", levels == null ? "none" : string.Join(", ", levels.Select(l => l.GivenName + " at " + l.Elevation)));
            var grids = BIMManager.Instance.GridLines;
            Console.WriteLine("Grid lines: {0}", grids == null ? "none" : string.Join(", ", grids.Select(g => g.GivenName)));
            return true;
        }
    }
}
