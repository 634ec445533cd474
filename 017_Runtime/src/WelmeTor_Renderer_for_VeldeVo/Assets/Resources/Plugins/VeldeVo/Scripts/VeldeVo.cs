/*
 * Gathers a 3D scene for a Unity renderer (materials, single-material mesh groups with their
 * instances, cylinders, texts and derived lights) into shared dictionaries and lists, and reports
 * progress to a callback component. With the IPC command-line flag, Start wires VeldeVoNative
 * handlers that fill those collections and runs the native loop on a background thread. Without
 * it, Start reads "scene.vrc" from the project directory through SerializeFrom between OnStart and
 * OnEnd. OnEnd notifies the callback, schedules AfterEnd through a coroutine and stops the native
 * side. SerializeTo writes the same section layout that SerializeFrom reads, so the two must
 * change together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using UnityEngine;
using WelmeTor.Integration.Unity.CielaSpike;
using WelmeTor.UnityApp.BridgeVeldeVo;

namespace WelmeTor.UnityApp.Bridge
{
    /// <summary>
    /// The negative execution order runs this Awake before scripts with default order, so Instance
    /// and ComTypes are set before their own Awake or Start reads them.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class VeldeVo : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; if several instances exist, the last one to wake wins.
        /// </summary>
        public static VeldeVo Instance;
        /// <summary>
        /// If left unassigned, Awake takes one from the same GameObject; every use is null-checked,
        /// so the component also runs without a callback.
        /// </summary>
        public VeldeVoCallbackBase callback;

        /// <summary>
        /// Read by GetComTypeName on its first call; it must hold Node elements carrying ComType
        /// and Name attributes.
        /// </summary>
        public TextAsset layerXml;
        [SerializeField]
        private string projectPath;

        //------------------------------------------------------------------------------//
        // IPC下のみ
        //------------------------------------------------------------------------------//
        public bool logMaterials;
        /// <summary>
        /// These flags, with logMaterials, are only passed to VeldeVoNative.SetLoggingEnabled in
        /// RunVeldeVo; in file mode nothing reads them.
        /// </summary>
        public bool logMeshes;
        public bool logMeshInstances;
        public bool logCylinders;
        public bool logTexts;

        //------------------------------------------------------------------------------//
        // IPC下のみ
        //------------------------------------------------------------------------------//
        private Thread _pmThread;

        // 保存用ディレクトリ
        private string _projectDirPath;

        /// <summary>
        /// Maps com type ids to display names, filled from layerXml plus two fixed ids added in
        /// Awake.
        /// </summary>
        public readonly Dictionary<int, string>     ComTypes            = new Dictionary<int, string>();
        /// <summary>
        /// Keyed by material id; OnMeshInstance looks up a group's MaterialId here to test
        /// transparency.
        /// </summary>
        public readonly Dictionary<int, BridgeMaterial> BridgeMaterials = new Dictionary<int, BridgeMaterial>();
        /// <summary>
        /// Keyed by mesh id; each group owns its instances, so an instance whose mesh has not
        /// arrived yet is dropped.
        /// </summary>
        public readonly Dictionary<int, BridgeSingleMaterialMeshGroup> BridgeMeshes = new Dictionary<int, BridgeSingleMaterialMeshGroup>();
        public readonly List<BridgeCylinder>        BridgeCylinders     = new List<BridgeCylinder>();
        public readonly List<BridgeText>            BridgeTexts         = new List<BridgeText>();
        /// <summary>
        /// Filled by OnMeshInstance in IPC mode, or read directly from the file in file mode.
        /// </summary>
        public readonly List<BridgeLight>           BridgeLights        = new List<BridgeLight>();

        private void Awake()
        {
            Instance = this;

            if (callback == null)
            {
                callback = GetComponent<VeldeVoCallbackBase>();
            }

            // Called only for its side effect: while ComTypes is still empty it loads the XML
            // table. The fixed entries must come after, because once ComTypes is non-empty the XML
            // is never loaded.
            GetComTypeName(0);
            // These ids overwrite any XML entries that use the same numbers.
            ComTypes[1000000] = "参考物";
            ComTypes[1000001] = "水平面";

            // IPC下では以下は不要
            if (IsCalledFromVeldeVo()) 
            {
                // In IPC mode _projectDirPath stays unset until the native onPath handler supplies
                // it.
                return;
            }

            // Outside the editor this resolves to a "Scene" folder in the parent of
            // Application.dataPath; a null parent falls back to the relative path "Scene".
            _projectDirPath = Path.Combine(Path.GetDirectoryName(Application.dataPath) ?? string.Empty, "Scene");
            if (Application.isEditor)
            {
                // In the editor the serialized projectPath replaces the computed folder.
                _projectDirPath = projectPath;
            }
        }

        private void Start()
        {
            VeldeVoNative.ChangeTitle("WelmeTor Renderer for VeldeVo", "Simulation");
            if (IsCalledFromVeldeVo()) 
            {
                // IPC起動時
                RunVeldeVo();
            }
            else
            {
                // このプロジェクトの配布アプリをダブルクリックなどで起動した時

                if (callback != null)
                {
                    callback.BeforeStart();
                }

                // The ProjectDirPath getter creates the directory if it is missing before the file
                // name is appended.
                string filePath = Path.Combine(ProjectDirPath, "scene.vrc");

                //
                // BridgeVeldeVo.CallFromPmSoftが呼び出されていない時
                // フォルダ or ファイルが存在しない時
                //
                if (!Directory.Exists(ProjectDirPath) || 
                    !File.Exists(filePath))
                {
                    if (callback != null)
                    {
                        // AfterEnd still fires when there is no scene file, so the callback sees a
                        // finished run that had no OnStart or OnEnd.
                        callback.AfterEnd();
                    }
                    return;
                }

                // File mode runs synchronously on the main thread: OnStart, the load, then OnEnd.
                // SerializeFrom adds to the existing collections without clearing them.
                OnStart();

                Stopwatch sw = new Stopwatch();
                sw.Start();
                SerializeFrom(filePath);
                sw.Stop();
                UnityEngine.Debug.Log("SerializeFrom Time: " + sw.ElapsedMilliseconds);
                OnEnd();
            }
        }

        private void OnDisable()
        {
            // Together with OnApplicationQuit this can stop twice; StopVeldeVo tolerates a repeat
            // because its catch swallows errors.
            StopVeldeVo();
        }

        private void OnApplicationQuit()
        {
            StopVeldeVo();
        }

        //------------------------------------------------------------------------------//
        // IPC
        //------------------------------------------------------------------------------//
        public bool IsCalledFromVeldeVo()
        {
            // Needs an exact argument match; any prefix or other casing counts as file mode.
            return Environment.GetCommandLineArgs().Contains("--welmetor-veldevo-ipc");
        }

        public string GetComTypeName(int comType)
        {
            // The XML is parsed only while the table is empty, so after Awake later calls never
            // reload it.
            if (ComTypes.Count == 0)
            {
                var xmlDocument = new XmlDocument();
                // With no resolver, the document cannot pull in external entities or DTDs while
                // loading.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(layerXml.text);
                // "//Node" selects every Node element at any depth.
                var nodes = xmlDocument.SelectNodes("//Node");
                if (nodes == null)
                {
                    return comType.ToString();
                }

                for (int i = 0; i < nodes.Count; i++)
                {
                    var item = nodes.Item(i);

                    // PMSoftの???に設定されている名前で置き換えたいので、XMLで取得
                    if (item?.Attributes != null)
                    {
                        // A later Node with the same ComType replaces an earlier name; a
                        // non-integer ComType makes int.Parse throw FormatException.
                        ComTypes[int.Parse(item.Attributes["ComType"].Value)] = item.Attributes["Name"].Value;
                    }
                }
            }

            // An unknown id falls back to its decimal text, for example 42 gives "42".
            return ComTypes.TryGetValue(comType, out string name) ? name : comType.ToString();
        }

        //------------------------------------------------------------------------------//
        // IPC関係
        //------------------------------------------------------------------------------//
        public void RunVeldeVo()
        {
            // Fire-and-forget; the launch report does not delay setup.
            SendAnalyticsLaunchAsync();

            VeldeVoNative.SetLoggingEnabled(logMaterials, logMeshes, logMeshInstances, logCylinders, logTexts);
            // All handlers are assigned before the thread starts, so no native callback finds an
            // empty slot.
            VeldeVoNative.onStart = OnStart;
            VeldeVoNative.onEnd = OnEnd;
            VeldeVoNative.onPath = (sys, project) =>
            {
                // For example, a project path of "C:\p" sets the directory to "C:\p\WelmeTor".
                _projectDirPath = Path.GetFullPath(Path.Combine(project, "WelmeTor"));
            };
            VeldeVoNative.onMaterial = material =>
            {
                // A repeated material id replaces the earlier entry, and likewise for mesh ids
                // below.
                BridgeMaterials[material.MaterialId] = material;
            };
            VeldeVoNative.onMesh = mesh =>
            {
                BridgeMeshes[mesh.SingleMaterialMesh.MeshId] = mesh;
            };
            VeldeVoNative.onMeshInstance = OnMeshInstance;
            VeldeVoNative.onCylinder = cylinder =>
            {
                BridgeCylinders.Add(cylinder);
            };
            VeldeVoNative.onBridgeText = text =>
            {
                BridgeTexts.Add(text);
            };

            if (callback != null)
            {
                callback.BeforeStart();
            }

            // Index 0 is the executable, so the native loop gets the first real argument; this
            // mode is only entered when the IPC flag is present, so at least one argument exists.
            _pmThread = new Thread(() => VeldeVoNative.RunVeldeVo(Environment.GetCommandLineArgs()[1], true));
            _pmThread.Start();
        }

        public void StopVeldeVo()
        {
            // The native loop is asked to stop before its thread is aborted. When _pmThread is
            // null, as in file mode, the resulting exception is swallowed by the empty catch.
            VeldeVoNative.StopVeldeVo();
            try
            {
                _pmThread.Abort();
                _pmThread = null;
            }
            catch
            {
            }
        }

        //------------------------------------------------------------------------------//
        // 共通
        //------------------------------------------------------------------------------//
        private void OnStart()
        {
            if (callback != null)
            {
                callback.OnStart();
            }
        }

        private void OnEnd()
        {
            if (callback != null)
            {
                callback.OnEnd();
            }
            // AfterEnd is deferred to the coroutine, and StopVeldeVo runs after it has been
            // scheduled.
            StartCoroutine(AfterEndBackToMainThread());
            StopVeldeVo();
        }

        private IEnumerator AfterEndBackToMainThread()
        {
            // Ninja.JumpToUnity moves the rest of the coroutine onto the Unity main thread, so
            // AfterEnd can touch Unity objects.
            yield return Ninja.JumpToUnity;
            if (callback != null)
            {
                callback.AfterEnd();
            }
        }

        private void OnMeshInstance(BridgeMeshInstance instance)
        {
            // Instances are tied to a mesh id, so a mesh must be delivered before its instances or
            // they are discarded.
            if (!BridgeMeshes.TryGetValue(instance.MeshId, out BridgeSingleMaterialMeshGroup group))
            {
                return;
            }

            group.MeshInstances.Add(instance);
            // Only instances of com type 8714 whose material is transparent get a light; all other
            // instances are just stored.
            if (instance.VeldeVoComType == 8714 && 
                BridgeMaterials.TryGetValue(group.SingleMaterialMesh.MaterialId, out BridgeMaterial material) &&
                material.IsTransparent)
            {
                // Vertices are moved into world space by the instance matrix before the bounding
                // box is taken; an empty vertex array would make Min throw
                // InvalidOperationException.
                var vertices = group.SingleMaterialMesh.Vertices.Select(instance.Matrix.MultiplyPoint).ToArray();
                Vector3 from = new Vector3(
                    vertices.Select(v => v.x).Min(),
                    vertices.Select(v => v.y).Min(),
                    vertices.Select(v => v.z).Min());
                Vector3 to = new Vector3(
                    vertices.Select(v => v.x).Max(),
                    vertices.Select(v => v.y).Max(),
                    vertices.Select(v => v.z).Max());
                Vector3 center = (from + to) / 2f;
                // The light sits at the box's x and z centre, 0.1 below its bottom face: a box
                // from (0,2,0) to (2,3,4) gives (1,1.9,2).
                center.y = from.y - 0.1f;
                BridgeLights.Add(new BridgeLight(center, instance.VeldeVoComType, instance.VeldeVoVectorId));
            }
        }

        public void Clear()
        {
            // An empty path makes ProjectDirPath return null until it is set again. ComTypes is
            // kept, and mesh instances go with their groups.
            _projectDirPath = "";
            BridgeMaterials.Clear();
            BridgeMeshes.Clear();
            BridgeCylinders.Clear();
            BridgeTexts.Clear();
            BridgeLights.Clear();
        }

        /// <summary>
        /// バイナリファイルからデシリアライズ
        /// </summary>
        /// <param name="filePath"></param>
        public void SerializeFrom(string filePath)
        {
            // FileMode.Open throws FileNotFoundException if the file is missing.
            using var fs = new System.IO.FileStream(filePath, FileMode.Open, FileAccess.Read);
            using var br = new BinaryReader(fs);

            // 識別情報
            if (SerializationHelper.ReadUTF8String(br) != "--BridgeVeldeVo--")
            {
                // A wrong header returns silently and leaves the collections untouched.
                return;
            }

            // マテリアル
            int materialCount = br.ReadInt32();
            // Each section is an Int32 count followed by that many records, in the order
            // materials, meshes, cylinders, texts, lights, the same order SerializeTo writes.
            for (int i = 0; i < materialCount; ++i)
            {
                int          materialId = br.ReadInt32();
                BridgeMaterial material = new BridgeMaterial(br);
                // Ids from the file overwrite entries already in memory with the same key.
                BridgeMaterials[materialId] = material;
            }

            // メッシュ
            int meshCount = br.ReadInt32();
            for (int i = 0; i < meshCount; ++i)
            {
                int meshId = br.ReadInt32();
                BridgeSingleMaterialMeshGroup meshGroup = new BridgeSingleMaterialMeshGroup(br);
                BridgeMeshes[meshId] = meshGroup;
            }

            //----------------------------------//
            // BridgeCylinder
            //----------------------------------//
            int cylinderCount = br.ReadInt32();
            for (int i = 0; i < cylinderCount; ++i)
            {
                BridgeCylinders.Add(new BridgeCylinder(br));
            }

            //----------------------------------//
            // BridgeText
            //----------------------------------//
            int textCount = br.ReadInt32();
            for (int i = 0; i < textCount; ++i)
            {
                BridgeTexts.Add(new BridgeText(br));
            }

            //----------------------------------//
            // BridgeLight
            //----------------------------------//
            int lightCount = br.ReadInt32();
            for (int i = 0; i < lightCount; ++i)
            {
                // Lights are read as stored, not rebuilt from mesh instances.
                BridgeLights.Add(new BridgeLight(br));
            }
        }

        /// <summary>
        /// バイナリファイルにシリアライズ
        /// </summary>
        /// <param name="filePath"></param>
        public void SerializeTo(string filePath)
        {
            // FileMode.Create truncates any existing file.
            using var fs = new System.IO.FileStream(filePath, FileMode.Create, FileAccess.Write);
            using var bw = new BinaryWriter(fs);

            SerializationHelper.WriteUTF8String(bw, "--BridgeVeldeVo--");

            //----------------------------------//
            // マテリアル
            //----------------------------------//
            bw.Write(BridgeMaterials.Count);
            foreach (var pair in BridgeMaterials)
            {
                // The key is written with each record, so dictionary enumeration order does not
                // matter when reloading.
                bw.Write(pair.Key);
                pair.Value.Write(bw);
            }

            //----------------------------------//
            // メッシュ
            //----------------------------------//
            bw.Write(BridgeMeshes.Count);
            foreach (var pair in BridgeMeshes)
            {
                bw.Write(pair.Key);
                pair.Value.Write(bw);
            }

            //----------------------------------//
            // BridgeCylinder
            //----------------------------------//
            bw.Write(BridgeCylinders.Count);
            foreach (var pair in BridgeCylinders)
            {
                pair.Write(bw);
            }

            //----------------------------------//
            // BridgeText
            //----------------------------------//
            bw.Write(BridgeTexts.Count);
            foreach (var pair in BridgeTexts)
            {
                pair.Write(bw);
            }

            //----------------------------------//
            // BridgeLight
            //----------------------------------//
            bw.Write(BridgeLights.Count);
            foreach (var pair in BridgeLights)
            {
                pair.Write(bw);
            }
        }

        /// <summary>
        /// These helpers do nothing before Awake has set Instance. GetAwaiter without GetResult
        /// does not wait, so the send runs on and a failure is not observed here.
        /// </summary>
        public static void SendAnalyticsLaunchAsync()
        {
            if (Instance == null)
            {
                return;
            }

            Analytics.SendAnalyticsLaunch().GetAwaiter();
        }

        public static void SendAnalyticsPhotoTakeAsync(string size, float seconds)
        {
            if (Instance == null)
            {
                return;
            }

            Analytics.SendAnalyticsPhotoTake(size, seconds).GetAwaiter();
        }

        public static void SendAnalyticsAboutPageAsync()
        {
            if (Instance == null)
            {
                return;
            }

            Analytics.SendAnalyticsAboutPage().GetAwaiter();
        }

        // 共通設定の保存先。OS、ユーザーごと。
        public string SysDataDirPath
        {
            get
            {
                // Windows: %APPDATA%\Roaming
                // Mac:     ~/Library/Application/Support
                string dirPath = Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData), 
                    "com.welmetor.settings");

                // 存在しなければ作成
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }

                return dirPath;
            }
        }

        // IPC時はPMSoftから渡されたパス。それ以外はアプリと同じディレクトリのScene/。
        public string ProjectDirPath
        {
            get
            {
                // Null before the IPC path arrives, after Clear, or when an empty editor
                // projectPath was used.
                if (string.IsNullOrWhiteSpace(_projectDirPath))
                {
                    return null;
                }

                // 存在しなければ作成
                if (!Directory.Exists(_projectDirPath))
                {
                    Directory.CreateDirectory(_projectDirPath);
                }

                return _projectDirPath;
            }
        }

        public string ProjectVideosDirPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ProjectDirPath))
                {
                    return null;
                }

                // Built from ProjectDirPath, whose getter has already created the parent folder.
                string videosDirPath = Path.Combine(ProjectDirPath, "videos");
                if (!Directory.Exists(videosDirPath))
                {
                    Directory.CreateDirectory(videosDirPath);
                }
                return videosDirPath;
            }
        }

        // This function retrieves the path to the 'viewports' directory within the current project directory, creating it if it doesn't exist.
        // The 'viewports' directory is intended to store batch-rendered viewport images.
        public string ProjectViewportsDirPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ProjectDirPath))
                {
                    return null;
                }

                // Uses the same null check as the videos path, so both return null whenever no
                // project directory is set.
                string path = Path.Combine(ProjectDirPath, "viewports");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }
    }
}
