using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using WelmeTor.UnityApp.AssetsLibrary;
using Expanse;
using TheVegetationEngine;
using UMod;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.VFX;
using WelmeTor.UnityApp.Simulation;
using Object = UnityEngine.Object;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// 005 simulator. The scene holds AppLoader, which loads DIR/SimulateApp.vrc (--welmetor-folder-name=DIR; the part
    /// writes that package first when it is missing: a zip of a mod folder whose bundle holds the "SimulateApp"
    /// prefab's placeholder) and instantiates the prefab; then what that prefab and the scene hold: the runtime editor
    /// (Sim_RuntimeEditor, Sim_WindowManager with the scene window, Sim_RuntimeManager), the sky, volumes and lights that
    /// VolumeManager and EnviorSettings drive, the SDK (SimulateSDKImpl), the UI managers and the panels, VeldeVo and
    /// VeldeVoCallback, which read and build the VeldeVo project DIR/Scene/scene.vrc (the part writes a sample when it is
    /// missing). Serialized fields left empty get plain placeholders (UI controls, editors). The user's actions come as
    /// arguments; each prints what it changed:
    ///   --select=NAME [--rename=NEW] [--active=false]     select a scene object (of the VeldeVo project, or a placed
    ///                                                       crane), edit it in the inspector
    ///   --time=HH:MM --rain=0..1 --snow=0..1 --wind=0..1 --city=N   the environment panel's editors
    ///   --sdk-rain=0..1 --sdk-snow=0..1                    the same calls to the Simulate SDK (its host logs each)
    ///   --place=N [--animate]                               place the assets library's tower crane N times in the
    ///                                                       scene window (instanced on the GPU past 6), play its animation
    ///   --video-path=N [--video-duration=SECONDS]           make a video path of N nodes (camera poses), play it
    ///   --quick-shot --export-viewports --export-video      export a quick shot, two viewports, the path's frames
    ///                                                       (into DIR/Exports)
    ///   --veldevo-mode --save-project                       SROptions: VeldeVo camera mode, save the project (.vrc)
    ///   --top-bar=hide|show                                 the top bar's toggle (its DOTween animation)
    ///   --preview=SKY,ANGLE                                 the asset preview maker's sky and angle (0 or 1 each)
    /// </summary>
    public class SimulatorPart : IPart
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private string[] _args;
        private GameObject _app;
        private readonly List<IEnumerator<object>> _jobs = new List<IEnumerator<object>>();
        private FlatTowerCrane _crane;
        private GameObject _bridgeModel;

        public string Name => "Simulator";

        public void Start(string[] args)
        {
            _args = args;
            string folder = Program.Arg(args, "--welmetor-folder-name");
            if (string.IsNullOrEmpty(folder)) throw new ArgumentException("--welmetor-folder-name=DIR is required");
            folder = Path.GetFullPath(folder);
            // The app's data folder (unless --data-path gives one) beside the package: VeldeVo keeps its project (Scene/,
            // the video paths) beside it.
            if (Program.Arg(args, "--data-path") == null) Application.dataPath = Path.Combine(folder, "SimulateApp_Data");
            string package = Path.Combine(folder, "SimulateApp.vrc");
            if (!File.Exists(package)) WritePackage(package);
            string veldeVoScene = Path.Combine(Path.GetDirectoryName(Application.dataPath), "Scene", "scene.vrc");
            if (!File.Exists(veldeVoScene)) WriteVeldeVoScene(veldeVoScene);

            // The project's resources: the global settings asset (the language of the UI).
            Resources.Register("Global Settings", ScriptableObject.CreateInstance<GlobalSettings>());
            BuildEngineScene();
            _app = BuildSimulateApp();

            var loader = new GameObject("AppLoader");
            loader.AddComponent<AppLoader>();
            _bridgeModel.SetActive(true);
            SROptions.OnStartup(); // [RuntimeInitializeOnLoadMethod]: the debug options register when the scene has loaded
        }

        public bool Update(int frame)
        {
            // The scene window (made by the window manager at its start) holds the Sim_SceneComponent that VeldeVoCallback
            // turns to its model once built: the reference its inspector holds.
            if (frame == 1) VeldeVoCallback.Instance.sceneComponent = Object.FindObjectOfType<Sim_SceneComponent>();
            if (frame == 2)
            {
                Report("start", () =>
                {
                    var rte = IOC.Resolve<IRTE>();
                    Console.WriteLine("IOC: IRTE = {0}, Sim_RuntimeManager = {1}", rte?.GetType().Name, IOC.Resolve<Sim_RuntimeManager>() != null);
                    Console.WriteLine("Windows: {0}; active: {1}", string.Join(", ", rte.Windows.Select(w => w.name)), rte.ActiveWindow?.name);
                    var wm = Object.FindObjectOfType<Sim_WindowManager>();
                    Console.WriteLine("Window manager layout: {0}", string.Join(", ", wm.m_windows.Select(p => p.Key + " x" + p.Value.Count)));
                    Console.WriteLine("SRDebugger options: {0}", string.Join(", ", SRF.Service.SRServiceManager.GetService<SRDebugger.Internal.InternalOptionsRegistry>().Containers.Select(c => c.GetType().Name)));
                });
                _jobs.AddRange(Jobs());
            }
            // One job at a time; a job that waits for frames yields (one step a frame).
            while (frame > 2 && _jobs.Count > 0 && !_jobs[0].MoveNext()) _jobs.RemoveAt(0);
            return frame > 2 && _jobs.Count == 0;
        }

        private IEnumerable<IEnumerator<object>> Jobs()
        {
            yield return ModelImport();
            if (_args.Contains("--veldevo-mode")) yield return VeldeVoMode();
            if (_args.Contains("--save-project")) yield return Job("project save", SaveProject);
            if (new[] { "--time", "--rain", "--snow", "--wind", "--city" }.Any(a => Program.Arg(_args, a) != null))
                yield return Job("environment panel", EditEnvironment);
            if (Program.Arg(_args, "--sdk-rain") != null || Program.Arg(_args, "--sdk-snow") != null)
                yield return Job("simulate SDK", SdkWeather);
            string place = Program.Arg(_args, "--place");
            if (place != null)
            {
                yield return Job("assets library: place and instance", () => PlaceAsset(int.Parse(place, Invariant)));
                if (_args.Contains("--animate")) yield return CraneAnimation();
            }
            string select = Program.Arg(_args, "--select");
            if (select != null) yield return Job("select and inspect", () => SelectAndInspect(select));
            string preview = Program.Arg(_args, "--preview");
            if (preview != null) yield return Job("asset preview", () => Preview(preview));
            string topBar = Program.Arg(_args, "--top-bar");
            if (topBar != null) yield return TopBar(topBar == "hide");
            string nodes = Program.Arg(_args, "--video-path");
            if (nodes != null) yield return VideoPath(int.Parse(nodes, Invariant));
            if (_args.Contains("--quick-shot")) yield return QuickShot();
            if (_args.Contains("--export-viewports")) yield return ExportViewports();
            if (_args.Contains("--export-video")) yield return ExportVideo();
        }

        private static IEnumerator<object> Job(string name, Action action)
        {
            Report(name, action);
            yield break;
        }

        private IEnumerator<object> CraneAnimation()
        {
            for (float end = Time.time + 1f; Time.time < end;) yield return null;
            Report("crane animation", () => Console.WriteLine("After 1 s: upper part turned to {0:0.#} deg, car at {1:0.##}, hook at {2:0.##}; playing {3}",
                _crane.upperMainComponent.upperMain.localEulerAngles.y, _crane.upperMainComponent.carBone.localPosition.x,
                _crane.upperMainComponent.hookBone.localPosition.y, _crane.upperMainComponent.playAnimation));
        }

        private static void Report(string job, Action action)
        {
            Console.WriteLine("== " + job);
            action();
        }

        // ---- jobs

        private void SelectAndInspect(string name)
        {
            SceneGameObject target = Object.FindObjectsOfType<SceneGameObject>(true).FirstOrDefault(s => s.name == name)
                ?? throw new ArgumentException("no scene object named " + name);
            IRTE rte = IOC.Resolve<IRTE>();
            rte.Selection.activeObject = target.gameObject;
            SelectionState.SelectedSceneObject.Value = target;
            Console.WriteLine("Selected: {0} (selection: {1}; SelectionState: {2})", target.name,
                string.Join(", ", rte.Selection.gameObjects.Select(g => g.name)), SelectionState.SelectedSceneObject.Value?.name);

            // The inspector opens on the selection.
            var inspector = new GameObject("Inspector", typeof(RectTransform));
            inspector.SetActive(false);
            var editor = inspector.AddComponent<Sim_GameObjectEditor>();
            AddPlaceholders(editor);
            inspector.SetActive(true);
            var nameField = Field<TMPro.TMP_InputField>(editor, "InputName");
            var activeEditor = Field<BoolEditor>(editor, "IsActiveEditor");
            Console.WriteLine("Inspector: name '{0}', active {1}", nameField.text, activeEditor.GetValue());
            string rename = Program.Arg(_args, "--rename");
            if (rename != null)
            {
                nameField.text = rename;
                nameField.onEndEdit.Invoke(rename);
                Console.WriteLine("Renamed: object is now '{0}'", target.name);
            }
            string active = Program.Arg(_args, "--active");
            if (active != null)
            {
                activeEditor.SetValue(bool.Parse(active));
                Console.WriteLine("Active: {0} (activeSelf {1})", activeEditor.GetValue(), target.gameObject.activeSelf);
            }
        }

        private void EditEnvironment()
        {
            var panel = Object.FindObjectOfType<PanelContent_Envior>(true);
            var env = EnviorSettings.Instance;
            var vm = VolumeManager.Instance;
            PrintEnvironment("before", env, vm);
            string time = Program.Arg(_args, "--time");
            if (time != null)
            {
                DateTime t = DateTime.ParseExact(time, "HH:mm", Invariant);
                float value = env.GetValueFromDateTime(new DateTime(2018, 1, 1, t.Hour, t.Minute, 0));
                panel.timeOfDay.SetValue(value);
            }
            SetRange(panel.rain, "--rain");
            SetRange(panel.snow, "--snow");
            SetRange(panel.wind, "--wind");
            string city = Program.Arg(_args, "--city");
            if (city != null)
            {
                panel.presetDropdown.Select(int.Parse(city, Invariant));
                Console.WriteLine("City preset: {0}", panel.presetDropdown.SelectedText);
            }
            PrintEnvironment("after", env, vm);
        }

        private void SetRange(RangeEditor editor, string arg)
        {
            string value = Program.Arg(_args, arg);
            if (value != null) editor.SetValue(float.Parse(value, Invariant));
        }

        private void SdkWeather()
        {
            // SimulateSDKImpl, the host's side of the SDK, logs each call that reaches it.
            var sdk = SimulateSDK.GetInstance();
            string rain = Program.Arg(_args, "--sdk-rain"), snow = Program.Arg(_args, "--sdk-snow");
            if (rain != null) sdk.SetRainStrength(float.Parse(rain, Invariant));
            if (snow != null) sdk.SetSnowStrength(float.Parse(snow, Invariant));
        }

        private void PlaceAsset(int count)
        {
            // The library: the catalogue loaded at start; the crane's template names the prefab's address.
            AssetsManager assets = AssetsManager.Instance;
            Console.WriteLine("Library: {0} categories, catalogs {1}; materials {2}", assets.localAssetCatalog.categories.Count,
                string.Join(", ", assets.assetCatalogManager.allCatagories.Select(c => c.name)), string.Join(", ", assets.assetsByName.Keys));
            ModelTemplate template = ScriptableObject.CreateInstance<ModelTemplate>();
            template.label = "Flat Tower Crane";
            template.assetPath = "Assets/Library/FlatTowerCrane.prefab";
            GameObject prefab = assets.LoadAsset<GameObject>(template);
            Console.WriteLine("Loaded '{0}' from {1}", prefab.name, template.assetPath);

            var view = Object.FindObjectOfType<Sim_SceneViewImpl>();
            for (int i = 0; i < count; i++)
            {
                view.OnAssetGameObjectLoaded(prefab);
                view.OnPointerEnter();
                Field<GameObject>(view, "previewObject").transform.position = new Vector3(i * 15, 0, 40); // where the pointer is
                view.OnPointerUp();
            }
            view.OnCancel();
            var placed = Sim_RuntimeManager.AssetsContainer.GetComponentsInChildren<SceneGameObjectInstancer>();
            Console.WriteLine("Placed {0}: {1}", placed.Length, string.Join(", ", placed.Select(p => p.name + " at " + p.transform.position)));
            var manager = InstancerManager.Instance.prefabManager;
            foreach (var prototype in manager.prototypeList.OfType<GPUInstancer.GPUInstancerPrefabPrototype>())
                Console.WriteLine("GPU prototype '{0}': {1} instances, max distance {2}", prototype.name, manager.instances[prototype].Count, prototype.maxDistance);
            _crane = placed.First().GetComponent<FlatTowerCrane>();
            Console.WriteLine("Crane: {0} columns ({1:0.#} m high), jib of {2} elements ({3:0.#} m)", _crane.columnsComponent.columns.Count, _crane.heightActual,
                _crane.upperMainComponent.elements.Count, _crane.aimLongActual);
            if (_args.Contains("--animate")) _crane.playAnmition = true;
        }

        private IEnumerator<object> ModelImport()
        {
            var importer = Object.FindObjectOfType<WelmeTor.UnityApp.Bridge.BridgeRuntimeImporter>();
            bool ended = false;
            importer.OnImportEnd.AddListener(() => ended = true);
            for (int i = 0; i < 600 && !ended && importer.transform.childCount == 0; i++) yield return null;
            yield return null;
            Report("Bridge model", () => Console.WriteLine("Imported into '{0}': {1} objects, {2} renderers; camera turned to the model (facing {3}); loading screen shown {4}",
                importer.name, importer.GetComponentsInChildren<Transform>().Length - 1, importer.GetComponentsInChildren<Renderer>().Length,
                Camera.main.transform.forward, LoadingManager.Instance.loading.activeSelf));

            // VeldeVo's project, read at start: VeldeVoCallback builds it a second later, then turns the camera to the model.
            VeldeVoCallback callback = VeldeVoCallback.Instance;
            Func<SceneGameObject[]> built = () => Object.FindObjectsOfType<SceneGameObject>(true).Where(o => o.assstType == SourceApplication.VeldeVo).ToArray();
            for (float end = Time.time + 5f; Time.time < end && built().Length == 0;) yield return null;
            yield return null;
            Report("VeldeVo project", () =>
            {
                WelmeTor.UnityApp.Bridge.VeldeVo scene = callback.bridgeVeldeVo;
                Console.WriteLine("Read {0}: {1} meshes, {2} cylinders, {3} texts, {4} lights", Path.Combine(scene.ProjectDirPath, "scene.vrc"),
                    scene.BridgeMeshes.Count, scene.BridgeCylinders.Count, scene.BridgeTexts.Count, scene.BridgeLights.Count);
                Console.WriteLine("Scene objects: {0}", string.Join(", ", built().Select(o => o.name + " in " + o.transform.parent.name + " at " + o.transform.position)));
                Console.WriteLine("Lights: {0}", string.Join(", ", Sim_RuntimeManager.UserAssetsContainer.GetComponentsInChildren<Light>().Select(l => l.name + " at " + l.transform.position)));
                Console.WriteLine("Camera turned to the model: at {0}, facing {1}; loading screen shown {2}", Camera.main.transform.position,
                    Camera.main.transform.forward, LoadingManager.Instance.loading.activeSelf);
            });
        }

        private IEnumerator<object> VeldeVoMode()
        {
            Console.WriteLine("== VeldeVo mode (SROptions)");
            var input = Object.FindObjectOfType<Sim_SceneComponentInput>();
            Console.WriteLine("Before: free {0}, orbit {1}, up {2}, can select {3}, grid {4}", input.FreeButton, input.OrbitButton, input.MoveUpKey, input.SceneComponent.CanSelect, input.SceneComponent.IsGridVisible);
            SROptions.OptionsContainer.EnableVeldeVoMode();
            for (int i = 0; i < 6; i++) yield return null;
            Console.WriteLine("After:  free {0}, orbit {1}, up {2}, can select {3}, grid {4}", input.FreeButton, input.OrbitButton, input.MoveUpKey, input.SceneComponent.CanSelect, input.SceneComponent.IsGridVisible);
        }

        private void SaveProject()
        {
            MapRequestClient.DefaultFolder = ExportFolder();
            SROptions.OptionsContainer.SaveProject();
            PrintFiles(MapRequestClient.DefaultFolder, "*.vrc");
        }

        /// <summary>The asset preview maker's sky and angle dropdowns (--preview=SKY,ANGLE: 0 or 1 each).</summary>
        private void Preview(string choice)
        {
            var maker = Object.FindObjectOfType<PreviewMaker>(true);
            maker.gameObject.SetActive(true);
            int[] picks = choice.Split(',').Select(v => int.Parse(v, Invariant)).ToArray();
            maker.skyDropdown.Select(picks[0]);
            maker.angleDropdown.Select(picks[1]);
            maker.previewVolume.profile.TryGet(out HDRISky sky);
            Console.WriteLine("Preview: sky '{0}' ({1}), object turned {2}", maker.skyDropdown.SelectedText, sky.hdriSky.value.name,
                maker.previewUtility.Camera.GetComponent<ObjectToTexture>().defaultRotation);
        }

        private IEnumerator<object> TopBar(bool hide)
        {
            var bar = Object.FindObjectOfType<TopBar>();
            Console.WriteLine("== top bar");
            float before = bar.m_Animation.transform.localPosition.y;
            bar.PlayDirectionStep01(!hide); // the bar's toggle: forward hides it (slides up), backward shows it
            for (float end = Time.time + bar.m_Animation.duration + 0.1f; Time.time < end;) yield return null;
            Console.WriteLine("Top bar moved from y {0:0.#} to {1:0.#}", before, bar.m_Animation.transform.localPosition.y);
        }

        private IEnumerator<object> VideoPath(int count)
        {
            Console.WriteLine("== video path");
            Transform cam = Camera.main.transform;
            var video = Object.FindObjectOfType<PanelContent_Video>(true);
            video.gameObject.SetActive(true);
            PanelContent_VideoPath path = video.videoPathUI;
            path.gameObject.SetActive(true);
            cam.SetPositionAndRotation(new Vector3(0, 10, -30), Quaternion.identity);
            float duration = float.Parse(Program.Arg(_args, "--video-duration") ?? "2", Invariant);
            var data = new VideoPathData(duration);
            video.treeView.Add(data); // the new path in the panel's list
            path.DataBinding(data); // a new path adds its first node at the camera
            for (int i = 1; i <= count; i++)
            {
                while (path.CurrentData.Nodes.Count < i || ScreenshotUtility.Instance.isWorking) yield return null;
                if (i == count) break;
                cam.SetPositionAndRotation(new Vector3(20 * i, 10 + 5 * i, -30 + 10 * i), Quaternion.Euler(10, -20 * i, 0)); // the user moves the camera
                video.Capture();
            }
            while (path.CurrentData.Nodes.Count < count || ScreenshotUtility.Instance.isWorking) yield return null;
            Console.WriteLine("Nodes: {0}", string.Join("; ", path.CurrentData.Nodes.Select(n => n.cameraTransformValues.position + " (" + n.screenshot.width + "x" + n.screenshot.height + " shot)")));
            Console.WriteLine("Camera path: {0} control points, {1:0.#} m long; tree shows {2} nodes; saved {3}", path.CurrentData.CameraPath.ControlPointCount,
                path.CurrentData.CameraPath.Length, path.treeView.ItemsCount, Path.Combine(PanelContent_Video.ProjectVideosDir, "videos.json"));
            path.Play();
            var seen = new List<string>();
            float next = Time.time; // a sample each half second
            while (!path.IsAtEnd)
            {
                if (Time.time >= next)
                {
                    seen.Add(string.Format(Invariant, "{0:0.00}: {1}", path.PlaybackProgress, cam.position));
                    next += 0.5f;
                }
                yield return null;
            }
            Console.WriteLine("Played {0:0.#} s: camera at {1}", path.CurrentData.Duration, string.Join(", ", seen));
        }

        private IEnumerator<object> QuickShot()
        {
            Console.WriteLine("== quick shot");
            MapRequestClient.DefaultFolder = ExportFolder();
            var panel = Object.FindObjectOfType<PanelContent_QuickShot>(true);
            panel.gameObject.SetActive(true);
            yield return null; // Start
            Field<UnityEngine.UI.Button>(panel, "takeButton").onClick.Invoke();
            yield return null;
            while (ScreenshotUtility.Instance.isWorking) yield return null;
            yield return null;
            PrintFiles(MapRequestClient.DefaultFolder, "*.jpg");
        }

        private IEnumerator<object> ExportViewports()
        {
            Console.WriteLine("== export viewports");
            var panel = Object.FindObjectOfType<PanelContent_ExportViewports>(true);
            panel.gameObject.SetActive(true);
            yield return null; // Start
            panel.resolutionEditor.Select((int)ScreenResolution.HD_1280x720);
            string folder = Path.Combine(ExportFolder(), "Viewports");
            Directory.CreateDirectory(folder);
            panel.filePathEditor.SetValue(folder); // the user types the folder
            var views = new List<ViewportData>
            {
                new ViewportData { name = "North", cameraTransformValues = new TransformValue(new Vector3(0, 20, -60), Quaternion.identity, Vector3.one) },
                new ViewportData { name = "Aerial", cameraTransformValues = new TransformValue(new Vector3(0, 120, 0), Quaternion.Euler(90, 0, 0), Vector3.one) },
            };
            panel.Init(views);
            panel.exportButton.onClick.Invoke();
            while (panel != null && panel.gameObject != null && panel.isActiveAndEnabled && Directory.GetFiles(folder).Length < views.Count) yield return null;
            while (ScreenshotUtility.Instance.isWorking) yield return null;
            PrintFiles(folder, "*.jpg");
            Console.WriteLine("Camera left at {0}", Camera.main.transform.position);
        }

        private IEnumerator<object> ExportVideo()
        {
            Console.WriteLine("== export video");
            var panel = Object.FindObjectOfType<PanelContent_ExportVideo>(true);
            panel.gameObject.SetActive(true);
            yield return null; // Start
            panel.resolutionEditor.Select((int)ScreenResolution.HD_1280x720);
            string folder = Path.Combine(ExportFolder(), "Video");
            panel.filePathEditor.SetValue(Path.Combine(folder, "walkthrough.mp4"));
            panel.exportButton.onClick.Invoke();
            var capture = Object.FindObjectOfType<RenderHeads.Media.AVProMovieCapture.CaptureFromCamera>();
            yield return null;
            while (capture.IsCapturing()) yield return null;
            Console.WriteLine("Captured {0} frames at {1} fps, {2}", capture.CapturedFrameCount, capture.FrameRate, capture.CameraRenderResolution);
            MessageManager message = MessageManager.Instance;
            Console.WriteLine("Message shown: '{0}: {1}' ({2})", message.header.text, message.label.text, message.canvas.activeSelf ? "visible" : "hidden");
            PrintFiles(folder, "*.png", 3);
        }

        private string ExportFolder()
        {
            string folder = Path.Combine(Path.GetFullPath(Program.Arg(_args, "--welmetor-folder-name")), "Exports");
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static void PrintFiles(string folder, string pattern, int show = 10)
        {
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, pattern).OrderBy(f => f).ToArray() : new string[0];
            Console.WriteLine("{0} file(s) in {1}: {2}{3}", files.Length, folder,
                string.Join(", ", files.Take(show).Select(f => Path.GetFileName(f) + " (" + new FileInfo(f).Length + " bytes)")), files.Length > show ? ", ..." : "");
        }

        private static void PrintEnvironment(string when, EnviorSettings env, VolumeManager vm)
        {
            TimeValue t = vm.dateTimeController.m_timeLocal;
            Console.WriteLine("Environment {0}: sky time {1:0000}-{2:00}-{3:00} {4:00}:{5:00}, lat {6:0.##} lon {7:0.##}, rain {8:0.##} (rain VFX {9}, rate {10:0}, lens drops {11}), snow {12:0.##} (snow VFX {13}, rate {14:0}), wind {15:0.##}, cloud coverage {16:0.###}, fog {17:0.##}",
                when, t.year, t.month, t.day, t.hour, t.minute, vm.dateTimeController.m_latitude, vm.dateTimeController.m_longitude,
                env.RainIntensity, vm.rainVFX.gameObject.activeSelf, vm.rainVFX.GetFloat("Rate"), vm.raindropFX.active,
                env.SnowIntensity, vm.snowVFX.gameObject.activeSelf, vm.snowVFX.GetFloat("Rate"), env.WindPower,
                vm.proceduralCloudVolume.m_coverageIntensity, vm.weatherFog.m_density);
        }

        // ---- the package

        /// <summary>Writes SimulateApp.vrc: a zip of the mod folder "SimulateApp" (mod.info, and mod.bundle holding the
        /// "SimulateApp" prefab's placeholder, which names the components the real prefab holds).</summary>
        private static void WritePackage(string package)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(package));
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            {
                using (var writer = new BinaryWriter(zip.CreateEntry("SimulateApp/" + ModDirectory.InfoFile).Open()))
                {
                    writer.Write("SimulateApp"); // mod.info: the mod's name and version, as UMod's ModNameInfo writes them
                    writer.Write("1.0.0");
                }
                var bundle = new MemoryStream();
                using (var inner = new ZipArchive(bundle, ZipArchiveMode.Create, true))
                using (var writer = new StreamWriter(inner.CreateEntry("SimulateApp").Open()))
                    writer.Write("prefab SimulateApp: Sim_RuntimeEditor, Sim_WindowManager, Sim_RuntimeManager, VolumeManager, EnviorSettings, SimulateSDKImpl, UIManager, panels");
                using (var stream = zip.CreateEntry("SimulateApp/" + ModDirectory.BundleFile).Open())
                    stream.Write(bundle.ToArray(), 0, (int)bundle.Length);
            }
            Console.WriteLine("Wrote " + package);
        }

        /// <summary>Writes a sample VeldeVo project, scene.vrc in VeldeVo's own format (VeldeVo.SerializeTo): a slab (a
        /// mesh of VeldeVo type 1000), a column (a cylinder of type 1504) and two lights.</summary>
        private static void WriteVeldeVoScene(string file)
        {
            var holder = new GameObject("VeldeVo (writer)");
            holder.SetActive(false); // never woken: its data and writer only
            var scene = holder.AddComponent<WelmeTor.UnityApp.Bridge.VeldeVo>();
            scene.BridgeMaterials[1] = new WelmeTor.UnityApp.Bridge.BridgeMaterial(1, new Color(0.6f, 0.6f, 0.6f, 1f), null);
            scene.BridgeMaterials[2] = new WelmeTor.UnityApp.Bridge.BridgeMaterial(2, new Color(0.8f, 0.3f, 0.2f, 1f), null);
            var slab = new WelmeTor.UnityApp.Bridge.BridgeSingleMaterialMeshGroup(1, 1);
            for (int i = 0; i < 8; i++) // the corners of a 10 x 0.3 x 10 m box
            {
                slab.SingleMaterialMesh.Vertices.Add(new Vector3(10 * (i & 1), 0.3f * ((i >> 1) & 1), 10 * (i >> 2)));
                slab.SingleMaterialMesh.UV.Add(Vector2.zero);
            }
            slab.SingleMaterialMesh.Triangles.AddRange(new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5 });
            slab.MeshInstances.Add(new WelmeTor.UnityApp.Bridge.BridgeMeshInstance(1, 1000, 1, Matrix4x4.Translate(new Vector3(0, 3, 0))));
            scene.BridgeMeshes[1] = slab;
            var column = new WelmeTor.UnityApp.Bridge.BridgeCylinder(0.3f, 2, 1504, 2);
            column.Points.AddRange(new[] { new Vector3(5, 0, 5), new Vector3(5, 3, 5) });
            scene.BridgeCylinders.Add(column);
            scene.BridgeLights.Add(new WelmeTor.UnityApp.Bridge.BridgeLight(new Vector3(2.5f, 2.9f, 2.5f), 8714, 3));
            scene.BridgeLights.Add(new WelmeTor.UnityApp.Bridge.BridgeLight(new Vector3(7.5f, 2.9f, 7.5f), 8714, 4));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            scene.SerializeTo(file);
            Object.DestroyImmediate(holder);
            Console.WriteLine("Wrote " + file);
        }

        // ---- what the scene holds

        private void BuildEngineScene()
        {
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            cam.AddComponent<HDAdditionalCameraData>();
            cam.transform.position = new Vector3(0, 10, -30);

            var expanse = new GameObject("Expanse");
            expanse.AddComponent<DateTimeController>();
            expanse.AddComponent<ProceduralCloudVolume>();
            Child(expanse, "Weather Fog").AddComponent<AtmosphereLayer>();
            foreach (string body in new[] { "Sun", "Moon" })
            {
                GameObject root = Child(expanse, body);
                GameObject deferred = Child(root, "Directional Light");
                deferred.AddComponent<Light>();
                deferred.AddComponent<HDAdditionalLightData>();
                if (body == "Sun") deferred.AddComponent<LensFlareComponentSRP>();
                GameObject forward = Child(root, "Directional Light (Forward)");
                forward.AddComponent<Light>();
                forward.AddComponent<HDAdditionalLightData>();
            }

            var tve = new GameObject("TVE Manager");
            tve.SetActive(false);
            TVEManager manager = tve.AddComponent<TVEManager>();
            manager.globalControl = Child(tve, "Global Control").AddComponent<TVEGlobalControl>();
            manager.globalMotion = Child(tve, "Global Motion").AddComponent<TVEGlobalMotion>();
            tve.SetActive(true);

            // The Bridge model of the folder, imported when the scene starts (as the Bridge part does), its import
            // events handled by the simulator (loading screen, camera focus).
            new GameObject("AutoCombiner", typeof(WelmeTor.UnityApp.Bridge.AutoCombiner));
            var bridge = _bridgeModel = new GameObject("Bridge Model");
            bridge.SetActive(false);
            bridge.transform.SetParent(new GameObject("User Assets").transform, false); // the user assets' container
            var importer = bridge.AddComponent<WelmeTor.UnityApp.Bridge.BridgeRuntimeImporter>();
            importer.executionType = WelmeTor.UnityApp.Bridge.RuntimeImporterExecutionType.Demand;
            var materialImporter = ScriptableObject.CreateInstance<WelmeTor.UnityApp.Bridge.DefaultMaterialImporter>();
            foreach (var field in new[] { "buildInOpaque", "buildInTransparent", "buildInWater" })
                SetField(materialImporter, field, new Material(Shader.Find("Standard")) { name = field });
            importer.modelImportSettings = ScriptableObject.CreateInstance<WelmeTor.UnityApp.Bridge.BridgeModelImportSettings>();
            importer.modelImportSettings.modelImportSettings = new WelmeTor.UnityApp.Bridge.ModelImportSettings { materialImporter = materialImporter };
            importer.OnImportBegin = new UnityEngine.Events.UnityEvent();
            importer.OnImportProgress = new UnityEngine.Events.UnityEvent<float>();
            importer.OnImportEnd = new UnityEngine.Events.UnityEvent();
            bridge.AddComponent<BridgeImportEvents>();
            bridge.AddComponent<WelmeTor.UnityApp.Bridge.WelmeTorModelImporter>();
        }

        private GameObject BuildSimulateApp()
        {
            var app = new GameObject("SimulateApp (scene)");
            app.SetActive(false);

            // Volumes and effects that VolumeManager reads.
            var volumes = new Dictionary<string, Volume>();
            foreach (string v in new[] { "lightingVolume", "postVolume", "shadowVolume", "rainDropVolume", "forwardSkyVolume" })
            {
                Volume volume = Child(app, v).AddComponent<Volume>();
                volume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
                volumes[v] = volume;
            }
            volumes["postVolume"].profile.Add<WhiteBalance>();
            volumes["postVolume"].profile.Add<ColorAdjustments>();
            volumes["lightingVolume"].profile.Add<GlobalIllumination>();
            volumes["lightingVolume"].profile.Add<ScreenSpaceReflection>();
            volumes["shadowVolume"].profile.Add<HDShadowSettings>();
            volumes["forwardSkyVolume"].profile.Add<VisualEnvironment>();
            volumes["rainDropVolume"].profile.Add<RaindropFX.RaindropFX_GPU>();

            GameObject runtime = Child(app, "RuntimeEditor");
            runtime.AddComponent<RuntimeObjects>();
            runtime.AddComponent<RTEAppearance>();
            // Sim_RuntimeEditor runs first (its DefaultExecutionOrder is -92): it registers IRTE, which the others resolve.
            runtime.AddComponent<Sim_RuntimeEditor>();
            var windowManager = runtime.AddComponent<Sim_WindowManager>();
            var runtimeManager = runtime.AddComponent<Sim_RuntimeManager>();
            runtimeManager.assetsContainer = Child(app, "Assets").transform;
            runtimeManager.userAssetsContainer = _bridgeModel.transform.parent;
            runtimeManager.templateContainer = Child(app, "Templates").transform;

            // The scene window's content prefab: the camera window with the scene component and its input.
            GameObject sceneContent = new GameObject("Scene Window", typeof(RectTransform));
            sceneContent.SetActive(false);
            sceneContent.AddComponent<RuntimeCameraWindow>().Camera = Camera.main;
            sceneContent.AddComponent<Sim_SceneComponent>();
            sceneContent.AddComponent<Sim_SceneComponentInput>();
            sceneContent.AddComponent<Sim_SceneView>();
            sceneContent.AddComponent<Sim_SceneViewImpl>();
            SetField(windowManager, "m_sceneWindow", new WindowDescriptor { ContentPrefab = sceneContent, Header = "Scene", Args = "Scene_f1b2", MaxWindows = 1 });
            GameObject uiRoot = Child(app, "UI Root", true);
            SetField(windowManager, "m_uiRoot", uiRoot.transform);
            windowManager.m_rightLayoutRoot = Child(Child(app, "Right Side", true), "Right Layout", true).transform;
            SetField(windowManager, "m_componentsRoot", Child(app, "Components").transform);

            GameObject instancer = Child(app, "InstancerManager");
            instancer.AddComponent<GPUInstancer.GPUInstancerPrefabManager>();
            instancer.AddComponent<GPUInstancer.GPUInstancerGUIInfo>();
            instancer.AddComponent<InstancerManager>();

            GameObject environment = Child(app, "Environment");
            VolumeManager volumeManager = environment.AddComponent<VolumeManager>();
            foreach (var p in volumes) typeof(VolumeManager).GetField(p.Key).SetValue(volumeManager, p.Value);
            volumeManager.editor = runtimeManager;
            SetField(volumeManager, "expanseRoot", GameObject.Find("Expanse"));
            volumeManager.snowVFX = Child(environment, "Snow VFX").AddComponent<VisualEffect>();
            volumeManager.rainVFX = Child(environment, "Rain VFX").AddComponent<VisualEffect>();
            EnviorSettings settings = environment.AddComponent<EnviorSettings>();
            settings.volumeManager = volumeManager;
            var cloud = ScriptableObject.CreateInstance<Sim_UniversalCloudLayer>();
            cloud.universalCloud = ScriptableObject.CreateInstance<UniversalCloudLayer>();
            cloud.universalCloud.name = "Cumulus";
            cloud.universalCloud.coverageIntensity = 0.35f;
            settings.cloudPresets = new[] { cloud };

            // The assets library: its catalogue in Addressables (as the content build holds it) and the crane's prefab.
            var local = ScriptableObject.CreateInstance<SimAssetCategory>();
            local.categories = new List<WelmeTor.UnityApp.AssetsLibrary.AssetCategory> { new WelmeTor.UnityApp.AssetsLibrary.AssetCategory { label = "Machines" } };
            UnityEngine.AddressableAssets.Addressables.Register("LocalModelCategory", local);
            var catalogs = ScriptableObject.CreateInstance<AssetCatalogManager>();
            catalogs.allCatagories = new List<NewAssetCatalog> { new NewAssetCatalog { name = "Materials" }, new NewAssetCatalog { name = "Concrete" } };
            UnityEngine.AddressableAssets.Addressables.Register("CatalogManager", catalogs);
            var concrete = ScriptableObject.CreateInstance<WelmeTor.UnityApp.AssetsLibrary.AssetMaterial>();
            concrete.label = "Concrete C30";
            concrete.mainCategory = "Materials";
            concrete.subCategory = "Concrete";
            UnityEngine.AddressableAssets.Addressables.Register("MaterialAsset", concrete);
            UnityEngine.AddressableAssets.Addressables.Register("Assets/Library/FlatTowerCrane.prefab", CranePrefab());
            Child(app, "AssetsManager").AddComponent<AssetsManager>();

            // The VeldeVo renderer's callback (the simulator's side of the VeldeVo bridge), which builds the project that
            // VeldeVo reads: its material templates, the text and light prefabs, the map of VeldeVo codes to library
            // assets (none).
            GameObject veldeVo = Child(app, "VeldeVo");
            veldeVo.AddComponent<WelmeTor.UnityApp.Bridge.VeldeVo>().layerXml = new TextAsset("<Layers></Layers>"); // the layer names: none
            VeldeVoCallback callback = veldeVo.AddComponent<VeldeVoCallback>();
            callback.opaqueMaterialTemplate = new Material(Shader.Find("Standard")) { name = "VeldeVo Opaque" };
            callback.transparentMaterialTemplate = new Material(Shader.Find("Standard")) { name = "VeldeVo Transparent" };
            callback.fallBackMaterialTemplate = new Material(Shader.Find("Standard")) { name = "VeldeVo Fallback" };
            callback.waterMaterialTemplate = new Material(Shader.Find("Standard")) { name = "VeldeVo Water" };
            var prefabs = new GameObject("VeldeVo Prefabs");
            prefabs.SetActive(false);
            callback.lightPrefab = Child(prefabs, "VeldeVo Light");
            callback.lightPrefab.AddComponent<Light>().type = LightType.Point;
            callback.textPrefab = Child(prefabs, "VeldeVo Text");
            Child(callback.textPrefab, "Text").AddComponent<TMPro.TextMeshPro>();
            callback.assetsMap = veldeVo.AddComponent<VeldeVoAssetsMap>();
            callback.assetsMap.modelMap = new List<PMAssetMap>();

            GameObject sdk = Child(app, "SimulateSDK");
            sdk.AddComponent<SimulateSDKImpl>().simulateUIComponents = new GameObject[0];

            GameObject managers = Child(app, "UI Managers", true);
            managers.transform.SetSiblingIndex(0); // LoadingManager wakes before AssetsManager, which opens it
            managers.AddComponent<UIManager>();
            managers.AddComponent<LoadingManager>();
            managers.AddComponent<MessageManager>();
            managers.AddComponent<CommandManager>();
            // The assets' preview maker: its camera with ObjectToTexture, its volume's HDRI sky, two sky textures.
            GameObject previewer = Child(app, "Preview Maker", true);
            previewer.SetActive(false);
            PreviewMaker maker = previewer.AddComponent<PreviewMaker>();
            maker.previewUtility = Child(previewer, "Preview Utility").AddComponent<ResourcePreviewUtility>();
            maker.previewUtility.Camera = Child(previewer, "Preview Camera").AddComponent<Camera>();
            maker.previewUtility.Camera.gameObject.AddComponent<Battlehub.RTCommon.ObjectToTexture>();
            maker.previewVolume = Child(previewer, "Preview Volume").AddComponent<Volume>();
            maker.previewVolume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
            maker.previewVolume.profile.Add<HDRISky>();
            maker.skys = new List<Texture> { new Texture2D(8, 4) { name = "Studio" }, new Texture2D(8, 4) { name = "Overcast" } };
            GameObject topBar = Child(app, "TopBar", true);
            topBar.AddComponent<TopBar>().m_Animation = topBar.AddComponent<DG.Tweening.DOTweenAnimation>();
            topBar.GetComponent<DG.Tweening.DOTweenAnimation>().endValueFloat = 80f; // slides up out of view

            GameObject panels = Child(app, "Panels", true);
            Child(panels, "Environment", true).AddComponent<PanelContent_Envior>();
            // The graphic panel: its colour presets (Default) and quality presets (low, normal, high).
            PanelContent_Graphic graphic = Child(panels, "Graphic", true).AddComponent<PanelContent_Graphic>();
            graphic.graphicDatas = new List<GraphicData> { new GraphicData { name = "Default" } };
            graphic.graphicQualities = new List<GraphicQuality>
            {
                new GraphicQuality { name = "Low", giQuality = 0, shadowQuality = 0, shadowDistance = 500 },
                new GraphicQuality { name = "Normal", giQuality = 1, shadowQuality = 1, shadowDistance = 1000 },
                new GraphicQuality { name = "High", GiEnabled = 1, SsrEnabled = 1, giQuality = 2, shadowQuality = 2, shadowDistance = 1500 },
            };
            new GameObject("CurvyCameraPaths");
            Child(app, "ScreenshotUtility").AddComponent<ScreenshotUtility>().addLogo = false;
            GameObject videoMode = Child(app, "Video Mode", true);
            videoMode.AddComponent<VideoMode>();
            videoMode.SetActive(false);
            // The video panels, closed until opened: the paths list and the path editor, whose tree shows each node
            // with the node item prefab.
            GameObject videoPanel = Child(panels, "Video", true);
            videoPanel.SetActive(false);
            var video = videoPanel.AddComponent<PanelContent_Video>();
            GameObject pathPanel = Child(videoPanel, "Video Path", true);
            pathPanel.SetActive(false);
            video.videoPathUI = pathPanel.AddComponent<PanelContent_VideoPath>();
            GameObject nodeItem = Child(app, "VideoNode Item", true);
            nodeItem.SetActive(false);
            nodeItem.AddComponent<UnityEngine.UI.Toggle>();
            GameObject preview = Child(nodeItem, "Preview", true);
            preview.AddComponent<UnityEngine.UI.RawImage>();
            preview.AddComponent<UnityEngine.UI.AspectRatioFitter>();
            AddPlaceholders(nodeItem.AddComponent<TreeViewItem_VideoNode>());
            AddPlaceholders(video.videoPathUI);
            video.videoPathUI.treeView.ItemContainerPrefab = nodeItem;
            // The export dialogs (each in its window, as the window manager opens them).
            foreach (Type dialog in new[] { typeof(PanelContent_QuickShot), typeof(PanelContent_ExportViewports), typeof(PanelContent_ExportVideo) })
            {
                GameObject window = Child(panels, dialog.Name + " Window", true);
                GameObject content = Child(window, dialog.Name, true);
                content.SetActive(false);
                content.AddComponent(dialog);
            }
            Camera.main.gameObject.AddComponent<RenderHeads.Media.AVProMovieCapture.CaptureFromCamera>();
            GameObject renderWindow = new GameObject("Video Render", typeof(RectTransform));
            renderWindow.SetActive(false);
            AddPlaceholders(renderWindow.AddComponent<VideoRenderWindow>());
            SetField(windowManager, "m_customWindows", new[] { new CustomWindowDescriptor { TypeName = "videorender", Descriptor = new WindowDescriptor { ContentPrefab = renderWindow, Header = "Render", Args = "Render_f03d", MaxWindows = 1 } } });

            foreach (MonoBehaviour behaviour in app.GetComponentsInChildren<MonoBehaviour>(true)) AddPlaceholders(behaviour);
            app.SetActive(true);
            return app;
        }

        /// <summary>The tower crane's prefab (under an inactive holder, as an asset is outside the scene): the crane with
        /// its mast (column pieces) and upper part (jib pieces, car and hook bones), blank pieces of geometry.</summary>
        private static GameObject CranePrefab()
        {
            var holder = new GameObject("Library Prefabs");
            holder.SetActive(false);
            GameObject Piece(string name, params string[] children)
            {
                GameObject piece = GameObject.CreatePrimitive(PrimitiveType.Quad);
                piece.name = name;
                piece.transform.SetParent(holder.transform, false);
                foreach (string c in children) Child(piece, c);
                return piece;
            }
            GameObject main = Piece("CraneUpper", "BindingPoint", "CarBone", "HookBone");
            GameObject crane = Child(holder, "FlatTowerCrane");
            crane.SetActive(false);
            FlatTowerCrane component = crane.AddComponent<FlatTowerCrane>();
            MachineColumnsComponent columns = crane.AddComponent<MachineColumnsComponent>();
            columns.parent = component;
            columns.columnPrefab = Piece("Column");
            columns.columnHeight = 4f;
            FlatTowerCraneUpperComponent upper = crane.AddComponent<FlatTowerCraneUpperComponent>();
            upper.parent = component;
            upper.mainPrefab = main;
            upper.aimElementPrefab = Piece("JibElement", "RopePoint");
            upper.aimEndPrefab = Piece("JibEnd");
            upper.aimElementLong = 5f;
            upper.speed = 200f;
            component.columnsComponent = columns;
            component.upperMainComponent = upper;
            component.heightExpected = 40f;
            component.aimLongExpected = 30f;
            crane.SetActive(true);
            return crane;
        }

        // ---- placeholders

        private static GameObject Child(GameObject parent, string name, bool ui = false)
        {
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static void SetField(object target, string name, object value)
        {
            FieldInfo field = null;
            for (Type t = target.GetType(); field == null && t != null; t = t.BaseType)
                field = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            field.SetValue(target, value);
        }

        private static T Field<T>(object target, string name) where T : class
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) return field.GetValue(target) as T;
            }
            return null;
        }

        /// <summary>
        /// Serialized fields of UI controls, property editors and child objects that the prefab's inspector would hold
        /// and that are empty get a blank child object (with that component, filled the same way), as the prefab's
        /// children are.
        /// </summary>
        private static void AddPlaceholders(Component owner, int depth = 0)
        {
            if (depth > 3) return;
            for (Type t = owner.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsPublic && field.GetCustomAttributes(typeof(SerializeField), true).Length == 0) continue;
                    Type type = field.FieldType;
                    if (type == typeof(GameObject) && field.GetValue(owner) as Object == null)
                    {
                        var blank = new GameObject(field.Name, typeof(RectTransform));
                        blank.SetActive(false);
                        blank.transform.SetParent(owner.transform, false);
                        field.SetValue(owner, blank);
                        continue;
                    }
                    if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform)) continue;
                    if (field.GetValue(owner) as Object != null) continue;
                    string ns = type.Namespace ?? "";
                    bool editor = false;
                    for (Type b = type; b != null && !editor; b = b.BaseType) editor = b.IsGenericType && b.GetGenericTypeDefinition() == typeof(PropertyEditor<>);
                    bool ui = editor || ns.StartsWith("UnityEngine.UI") || ns.StartsWith("TMPro") || ns.StartsWith("Battlehub.UIControls") || type == typeof(RectTransform);
                    if (!ui) continue;
                    var go = new GameObject(field.Name, typeof(RectTransform));
                    go.SetActive(false);
                    go.transform.SetParent(owner.transform, false);
                    Component c = type == typeof(RectTransform) ? go.GetComponent<RectTransform>() : go.AddComponent(type);
                    if (c is UnityEngine.UI.Button) go.AddComponent<TMPro.TextMeshProUGUI>(); // the button's icon text
                    AddPlaceholders(c, depth + 1);
                    field.SetValue(owner, c);
                    go.SetActive(true);
                }
            }
        }
    }
}
