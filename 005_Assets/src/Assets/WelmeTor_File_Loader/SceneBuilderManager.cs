/*
 * Loads a WelmeTor model into a Unity scene and keeps the data the viewer queries afterwards.
 * Start reads options from GlobalData or the command line, opens the model folder into
 * WelmeTorFile, and passes it to Scene.Build along with material and status callbacks. When the
 * build reports Finish, the file transaction is committed and site, grid, door and filter data are
 * gathered; then a network session starts and the finished event fires. The gathered levels and
 * grid intersections back the nearest-level and nearest-intersection queries, and OptimizeOffset
 * and ProjectRotation convert between Unity space and project space. Cave display settings move
 * between the registry, CurrentCaveSettings and the global "Cave" reactive values.
 */
using System;
using Microsoft.Win32;
using UniRx;
using UnityEngine.SceneManagement;
using WelmeTor.Format;
using WelmeTor.Format.Util;
using UnityEngine;
using WelmeTor.Integration.Unity;
using WelmeTor.UnityApp.Network;
using WelmeTor.Format.Resources;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LanveVex;
using Newtonsoft.Json;
using UnityEngine.UI;
using WelmeTor.BIM;
using WelmeTor.UnityApp;
using Debug = UnityEngine.Debug;
using Light = UnityEngine.Light;
using Material = UnityEngine.Material;
using Level = WelmeTor.BIM.Level;

namespace WelmeTor.Viewer
{
    public class SceneBuilderManager : MonoBehaviour
    {
        /// <summary>
        /// Chosen in ParseOptions and switched on at build Finish to start an offline session or a
        /// networked one.
        /// </summary>
        public enum ConnectionMethod
        {
            Offline,
            LocalNetwork,
            Internet
        }

        /// <summary>
        /// Raised from OnBuildStatusChange when the build reports Start, after the file transaction
        /// has begun.
        /// </summary>
        public static event WelmeTor.UnityApp.BIMManager.OnSceneLoadingStarted SceneLoadingStartedHandler;
        /// <summary>
        /// Raised last in the Finish branch, so subscribers see site, grid, door and filter data
        /// already gathered and the network session already started.
        /// </summary>
        public static event WelmeTor.UnityApp.BIMManager.OnSceneLoadingFinished SceneLoadingFinishedHandler;

        /// <summary>
        /// Set once, in Awake, by the first instance to survive the singleton check.
        /// </summary>
        public static string SessionID;
        public List<string> splashPaths = new List<string>();
        public ReactiveProperty<bool> NoDoors = new ReactiveProperty<bool>(false);
        public List<GameObject> MergedDoors = new List<GameObject>();
        public List<Filter> Filters = new List<Filter>();
        /// <summary>
        /// Set in Awake by the first manager; the lookups and gather steps read Levels,
        /// Intersections, SiteInfo and the file through it.
        /// </summary>
        public static SceneBuilderManager Instance;
        public WelmeTor.Format.WelmeTor WelmeTorFile;
        public WelmeTor.Integration.Unity.Scene Scene;
        public static WelmeTor.Integration.Unity.Scene SceneInstance;

        /// <summary>
        /// Angle in degrees about the up axis. GatherSiteInfo sets ProjectNorth to 0, so after
        /// loading this is the identity rotation.
        /// </summary>
        public Quaternion ProjectRotation => Quaternion.AngleAxis(ProjectNorth, Vector3.up);

        public Quaternion TrueRotation => Quaternion.AngleAxis(TrueNorth, Vector3.up);
        public List<Level> Levels = new List<Level>();
        public List<WelmeTor.BIM.GridLine> Lines = new List<WelmeTor.BIM.GridLine>();

        /// <summary>
        /// Keys are grid crossing points in the XZ plane of the grid line coordinates, stored with
        /// y = 0. Each value is the pair of lines that produced the point. The first pair found for
        /// a point is kept.
        /// </summary>
        public Dictionary<Vector3, KeyValuePair<WelmeTor.BIM.GridLine, WelmeTor.BIM.GridLine>> Intersections =
            new Dictionary<Vector3, KeyValuePair<WelmeTor.BIM.GridLine, WelmeTor.BIM.GridLine>>();

        public WelmeTor.Integration.Unity.CommandLine.Options _Options;
        private UserAccountData? _userData;
        public SiteInformation SiteInfo;
        public Vector3 OptimizeOffset;
        private static bool ManualDisconnect;
        private const string AppId = "YOUR_APP_ID";

        /// <summary>
        /// Reads the user account lazily from the launcher's registry value, parsed as JSON. The
        /// result is cached only once a value is found; while the value is missing, each access
        /// reads the registry again. A read or parse exception is logged, and the property returns
        /// null.
        /// </summary>
        public UserAccountData? UserData
        {
            get
            {
                if (!_userData.HasValue)
                {
                    try
                    {
                        object s = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\WelmeTor", "_Launcher.UserAccount", null);
                        if (s != null)
                        {
                            _userData = JsonUtility.FromJson<UserAccountData>((string)s);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.Log("Unable to get user data reason: " + ex.Message);
                    }
                }

                return _userData;
            }
        }

        public TutorialPlayer Player;
        public Vector3 RecoverDestination;
        public int ResoWidth = 1920;
        public int ResoHeight = 1080;

        [Header("UI")] public Slider ProgressBar;
        public Text StateText;
        [Header("Test Server Address")] public ConnectionMethod ConnectionMode;
        public bool Reconnection;
        public bool UseMirror;
        public bool StandAlone;
        public bool IsHost;
        public string ServerAddress;
        public string InternetRoomName;
        [Header("Test Model Folder name")] public string FolderName;
        public bool HasCustomSky;
        public string logoPath;
        public bool IsBeta;

        [Header("Cave")] public bool Cave;
        public bool MVRCave;
        public bool LeftWall;
        public bool RightWall;
        public bool NativeStereo;
        private int retryCount;

        public float ProjectNorth;
        public float TrueNorth;
        public float OverrideNorth;

        public Texture2D avatarTexture;
        public Texture2D logoImage;
        public Material MainLineMat;
        public Material SelectionLineMat;
        public Material HighlightBaseMat;

        public float LoadingTimeInSecs;
        public CaveSettings CurrentCaveSettings;
        private Stopwatch st;

        [Space] public bool SkipExistingDuringAssetGeneration = true;

        private readonly MaterialConverterV2 _materialConverterV2 = new MaterialConverterV2(
            TweakerShaderSupport.CreateTweakerShader, WelmeTorRenderControl.RegisterMaterialUsage);

        public Dictionary<string, Dictionary<int, List<GameObject>>> PrecreatedHighlighter =
            new Dictionary<string, Dictionary<int, List<GameObject>>>();

        public Dictionary<string, Material> PrecreatedGroupMaterial = new Dictionary<string, Material>();
        
        public Bounds Bounding
        {
            get { return Scene.Bounding; }
        }

        /// <summary>
        /// Only consults the converter's cache. It returns false for any material id not yet
        /// converted through OnRequestMaterial.
        /// </summary>
        public bool GetMaterialById(int matId, out Material mat)
        {
            return _materialConverterV2.TryGetCachedMaterial(matId, out mat);
        }

        /// <summary>
        /// Mirrors Scene.Progress into the optional slider every frame while the manager is
        /// enabled.
        /// </summary>
        protected void Update()
        {
            if (ProgressBar != null)
            {
                ProgressBar.value = (float)Scene.Progress;
            }
        }

        /// <summary>
        /// Serializes CurrentCaveSettings as JSON into the viewer's cave registry value. If the
        /// WelmeTor key is missing, it logs a warning and writes nothing.
        /// </summary>
        private void UpdateCaveRegistry()
        {
            try
            {
                RegistryKey subkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\WelmeTor", true);
                if (subkey == null)
                {
                    Debug.LogWarning("WelmeTor Reg not found");
                    return;
                }

                var reg = (string)subkey.GetValue("_Viewer.CaveSettings");
                reg = JsonUtility.ToJson(CurrentCaveSettings);
                subkey.SetValue("_Viewer.CaveSettings", reg);
                subkey.Close();
            }
            catch (Exception ex)
            {
                Debug.Log("Unable to get user data reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Publishes every cave setting into the global "Cave" reactive group. Note that the
        /// CaveUserHeight field is published under the key "UserHeight".
        /// </summary>
        private void UpdateCaveSettingToReact()
        {
            ReactiveStruct.SetGlobalValue("Cave", "Separation", CurrentCaveSettings.Separation);
            ReactiveStruct.SetGlobalValue("Cave", "WallWidth", CurrentCaveSettings.WallWidth);
            ReactiveStruct.SetGlobalValue("Cave", "DistanceToWall", CurrentCaveSettings.DistanceToWall);
            ReactiveStruct.SetGlobalValue("Cave", "OffsetX", CurrentCaveSettings.OffsetX);
            ReactiveStruct.SetGlobalValue("Cave", "LeftAngle", CurrentCaveSettings.LeftAngle);
            ReactiveStruct.SetGlobalValue("Cave", "RightAngle", CurrentCaveSettings.RightAngle);
            ReactiveStruct.SetGlobalValue("Cave", "FlipFront", CurrentCaveSettings.FlipFront);
            ReactiveStruct.SetGlobalValue("Cave", "FlipRight", CurrentCaveSettings.FlipRight);
            ReactiveStruct.SetGlobalValue("Cave", "FlipLeft", CurrentCaveSettings.FlipLeft);
            ReactiveStruct.SetGlobalValue("Cave", "PresentorInput", CurrentCaveSettings.PresentorInput);
            ReactiveStruct.SetGlobalValue("Cave", "MouseSpeed", CurrentCaveSettings.MouseSpeed);
            ReactiveStruct.SetGlobalValue("Cave", "WalkSpeed", CurrentCaveSettings.WalkSpeed);
            ReactiveStruct.SetGlobalValue("Cave", "DistanceAboveFloor", CurrentCaveSettings.DistanceAboveFloor);
            ReactiveStruct.SetGlobalValue("Cave", "UserHeight", CurrentCaveSettings.CaveUserHeight);
        }

        /// <summary>
        /// Reverse of UpdateCaveSettingToReact: pulls each "Cave" global into CurrentCaveSettings,
        /// reading floats and bools with the same keys.
        /// </summary>
        public void UpdateCaveSettingFromReact()
        {
            CurrentCaveSettings.Separation = ReactiveStruct.GetGlobalValue<float>("Cave", "Separation");
            CurrentCaveSettings.WallWidth = ReactiveStruct.GetGlobalValue<float>("Cave", "WallWidth");
            CurrentCaveSettings.DistanceToWall = ReactiveStruct.GetGlobalValue<float>("Cave", "DistanceToWall");
            CurrentCaveSettings.OffsetX = ReactiveStruct.GetGlobalValue<float>("Cave", "OffsetX");
            CurrentCaveSettings.LeftAngle = ReactiveStruct.GetGlobalValue<float>("Cave", "LeftAngle");
            CurrentCaveSettings.RightAngle = ReactiveStruct.GetGlobalValue<float>("Cave", "RightAngle");
            CurrentCaveSettings.FlipFront = ReactiveStruct.GetGlobalValue<bool>("Cave", "FlipFront");
            CurrentCaveSettings.FlipRight = ReactiveStruct.GetGlobalValue<bool>("Cave", "FlipRight");
            CurrentCaveSettings.FlipLeft = ReactiveStruct.GetGlobalValue<bool>("Cave", "FlipLeft");
            CurrentCaveSettings.PresentorInput = ReactiveStruct.GetGlobalValue<bool>("Cave", "PresentorInput");
            CurrentCaveSettings.MouseSpeed = ReactiveStruct.GetGlobalValue<float>("Cave", "MouseSpeed");
            CurrentCaveSettings.WalkSpeed = ReactiveStruct.GetGlobalValue<float>("Cave", "WalkSpeed");
            CurrentCaveSettings.DistanceAboveFloor = ReactiveStruct.GetGlobalValue<float>("Cave", "DistanceAboveFloor");
            CurrentCaveSettings.CaveUserHeight = ReactiveStruct.GetGlobalValue<float>("Cave", "UserHeight");
        }

        /// <summary>
        /// Loads the stored cave settings from the registry. When no value exists yet, it seeds a
        /// new CaveSettings from the current reactive globals and writes that back as JSON, so the
        /// next start finds a stored value.
        /// </summary>
        private void ReadCaveRegistry()
        {
            try
            {
                RegistryKey subkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\WelmeTor", true);
                if (subkey == null)
                {
                    Debug.LogWarning("WelmeTor Reg not found");
                    return;
                }

                var reg = (string)subkey.GetValue("_Viewer.CaveSettings");
                if (reg != null)
                {
                    CurrentCaveSettings = JsonUtility.FromJson<CaveSettings>(reg);
                }
                else
                {
                    //Load From react
                    CurrentCaveSettings = new CaveSettings();
                    UpdateCaveSettingFromReact();
                    reg = JsonUtility.ToJson(CurrentCaveSettings);
                    subkey.SetValue("_Viewer.CaveSettings", reg);
                    subkey.Close();
                }
            }
            catch (Exception ex)
            {
                Debug.Log("Unable to get user data reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads first, then publishes, so the reactive globals show the stored settings rather
        /// than the previous in-memory ones.
        /// </summary>
        public void HandleCaveStart()
        {
            ReadCaveRegistry();
            UpdateCaveSettingToReact();
        }

        /// <summary>
        /// Persists whatever CurrentCaveSettings holds; call UpdateCaveSettingFromReact first if
        /// the values were edited through the reactive globals.
        /// </summary>
        public void HandleCaveClosed()
        {
            UpdateCaveRegistry();
        }

        /// <summary>
        /// Cave flags are reset and then parsed from the process arguments, compared
        /// case-insensitively.
        /// </summary>
        protected void Awake()
        {
            MVRCave = false;
            Cave = false;
            LeftWall = false;
            RightWall = false;
            NativeStereo = false;
            string[] args = System.Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; ++i)
            {
                if (args[i].ToLower() == "--cave") Cave = true;
                if (args[i].ToLower() == "--left") LeftWall = true;
                if (args[i].ToLower() == "--right") RightWall = true;
                if (args[i].ToLower() == "--native") NativeStereo = true;
                // The width and height options take their value after '=', for example
                // "--cavewidth=3840" sets ResoWidth to 3840. A value that fails to parse leaves
                // the default in place.
                if (args[i].ToLower().Contains("--cavewidth"))
                {
                    int temp = 1920;
                    if (int.TryParse(args[i].Split('=')[1].Trim(' '), out temp))
                    {
                        ResoWidth = temp;
                    }
                }

                if (args[i].ToLower().Contains("--caveheight"))
                {
                    int temp = 1080;
                    if (int.TryParse(args[i].Split('=')[1].Trim(' '), out temp))
                    {
                        ResoHeight = temp;
                    }
                }
            }
            LeftWall = true; RightWall = true ;

            Debug.Log(Cave + " " + LeftWall + " " + RightWall + " " + NativeStereo + " " + ResoWidth + " " + ResoHeight);
            // Singleton guard: a second manager destroys its GameObject and returns before
            // touching SessionID, Instance or SceneInstance.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            SessionID = FirebasePushIDGenerator.GeneratePushID();
            Instance = this;
            SceneInstance = Scene;
        }

        /// <summary>
        /// Order matters: the edge materials are set before any geometry exists, and ParseOptions
        /// opens WelmeTorFile, which BuildGeometry then hands to Scene.Build.
        /// </summary>
        protected void Start()
        {
            EdgeGen.MainLineMaterial = MainLineMat;
            EdgeGen.SelectionLineMaterial = SelectionLineMat;
            ParseOptions();
            BuildGeometry();
        }


        /// <summary>
        /// Called from the Finish branch after the build, since SiteInformation reads the built
        /// Scene's file.
        /// </summary>
        private void GatherSiteInfo()
        {
            SiteInfo = new SiteInformation(Scene.WelmeTor);

            ProjectNorth = 0;
            // Scales the site's project north by 57.29578 (180/π) and subtracts 90. For example, a
            // value of π/2 gives 90 − 90 = 0.
            TrueNorth = 57.29578f * (float)Instance.SiteInfo.ProjectNorth - 90;
            // Zero counts as "not set". The model's "OverrideNorth" metadata is consulted only
            // then; GetMeta signals success by returning null. An override of exactly 0 therefore
            // leaves the computed TrueNorth.
            if (OverrideNorth == 0)
            {
                if (Scene.WelmeTor.GetMeta("OverrideNorth", out string northStr) == null)
                {
                    OverrideNorth = float.Parse(northStr);
                }
            }

            if (OverrideNorth != 0)
            {
                TrueNorth = OverrideNorth;
            }
        }

        /// <summary>
        /// Needs SiteInfo, so it must run after GatherSiteInfo. It reads OptimizeOffset, then keeps
        /// the levels and grid lines that fall within the model's vertical extent.
        /// </summary>
        private void GatherGridInfo()
        {
            // The metadata is expected as "x,y,z". If any part fails to parse, OptimizeOffset
            // keeps its current value.
            if (Scene.WelmeTor.GetMeta("OptimizeOffset", out string offsetStr) == null)
            {
                string[] splitedOffset = offsetStr.Split(',');
                if (float.TryParse(splitedOffset[0], out var x) &&
                    float.TryParse(splitedOffset[1], out var y) &&
                    float.TryParse(splitedOffset[2], out var z))
                {
                    OptimizeOffset = new Vector3(x, y, z);
                }
            }

            // The scene bounds are moved into project space and shifted down by the offset's y,
            // giving the box used to cull grid lines.
            var box = new Bounds(
                UnityToProjectSpace(Scene.Bounding.center) - Vector3.up * OptimizeOffset.y, Scene.Bounding.size);
            // The elevation window spans the model height around the offset, raised by the site
            // elevation when SiteInfo is valid. With offset y 10, height 20 and site elevation 5:
            // floor 5, ceiling 25, so a level at 30 is dropped.
            var floor = OptimizeOffset.y - Scene.Bounding.size.y / 2 +
                        (SiteInfo.Valid ? SiteInfo.Elevation : 0);
            var ceiling = OptimizeOffset.y + Scene.Bounding.size.y / 2 +
                          (SiteInfo.Valid ? SiteInfo.Elevation : 0);
            List<Format.Resources.Level> levels = new List<Format.Resources.Level>();
            if (Instance.WelmeTorFile.GetLevels(out levels) == null)
            {
                foreach (var level in levels)
                {
                    if (level.Elevation < floor || level.Elevation > ceiling) continue;
                    Levels.Add(new Level()
                    {
                        GivenName = level.Name,
                        Elevation = level.Elevation,
                        ProjectElevation = level.ProjectElevation,
                    });
                }

                // The list is sorted by elevation, lowest level first.
                Levels = Levels.OrderBy(x => x.Elevation).ToList();
            }

            List<Format.Resources.GridLine> lines = new List<Format.Resources.GridLine>();
            if (Instance.WelmeTorFile.GetGridLines(out lines) == null)
            {
                foreach (var g in lines)
                {
                    var gridline = new WelmeTor.BIM.GridLine()
                    {
                        GivenName = g.Name,
                        PointA_x = g.End1.X,
                        PointA_y = g.End1.Y,
                        PointA_z = g.End1.Z,
                        PointB_x = g.End2.X,
                        PointB_y = g.End2.Y,
                        PointB_z = g.End2.Z
                    };
                    Vector3 A_unity = new Vector3((float)gridline.PointA_x, (float)gridline.PointA_y,
                        (float)gridline.PointA_z);
                    Vector3 B_unity = new Vector3((float)gridline.PointB_x, (float)gridline.PointB_y,
                        (float)gridline.PointB_z);

                    if (!box.Contains(A_unity) && !box.Contains(A_unity))
                    {
                        if (!box.IntersectRay(new Ray(A_unity, (B_unity - A_unity).normalized))) continue;
                        if (!box.IntersectRay(new Ray(B_unity, (A_unity - B_unity).normalized))) continue;
                    }

                    // Each new line is tested in the XZ plane against the lines already kept.
                    // Every crossing is therefore recorded once, under the later line and an
                    // earlier one.
                    foreach (var gr in Lines)
                    {
                        Vector2 intersection = Vector2.zero;
                        if (VRCMathUtil.LineSegmentsIntersection(
                                new Vector2((float)gridline.PointA_x, (float)gridline.PointA_z),
                                new Vector2((float)gridline.PointB_x, (float)gridline.PointB_z),
                                new Vector2((float)gr.PointA_x, (float)gr.PointA_z),
                                new Vector2((float)gr.PointB_x, (float)gr.PointB_z),
                                out intersection))
                        {
                            if (!Intersections.ContainsKey(new Vector3(intersection.x, 0, intersection.y)))
                            {
                                Intersections[new Vector3(intersection.x, 0, intersection.y)] =
                                    new KeyValuePair<WelmeTor.BIM.GridLine, WelmeTor.BIM.GridLine>(gridline, gr);
                            }
                        }
                    }


                    Lines.Add(gridline);
                }
            }

            // Counts every grid line read from the file, including those culled above.
            if (lines.Count > 0)
            {
                ReactiveStruct.SetGlobalValue("UI", "NoGrid", false);
            }
        }

        /// <summary>
        /// Only runs when IsBeta is set. It builds, for each filter, a tinted material and
        /// hidden-parented mesh copies of its elements, keyed by the filter id as text and then by
        /// element id.
        /// </summary>
        private void GatherFilterInfo(bool spawn = false)
        {
            if (!IsBeta) return;
            List<Filter> filters = new List<Filter>();
            if (Scene.WelmeTor.GetFilters(out filters) == null)
            {
                // Filters is replaced only on a successful read; otherwise the existing list is
                // kept.
                Filters = filters;
            }

            foreach (var f in Filters)
            {
                //Precreate Matching GameObject
                Debug.Log(f.Id);
                var instances = new Dictionary<int, List<GameObject>>();
                PrecreatedHighlighter[f.Id.ToString()] = instances;
                PrecreatedGroupMaterial[f.Id.ToString()] = new Material(HighlightBaseMat);
                // The foreground colour's channels are scaled from 0–255 to 0–1; for example, 128
                // becomes about 0.502. The same colour is used for both shader properties.
                PrecreatedGroupMaterial[f.Id.ToString()].SetColor("_Color",
                    new Color(f.ForegroundColor.r / 255f, f.ForegroundColor.g / 255f, f.ForegroundColor.b / 255f, 1));
                PrecreatedGroupMaterial[f.Id.ToString()].SetColor("_ColorInside",
                    new Color(f.ForegroundColor.r / 255f, f.ForegroundColor.g / 255f, f.ForegroundColor.b / 255f, 1));
                foreach (var id in f.ElementIds)
                {
                    // Ids with no GameObjects in the scene are logged and skipped, so they get no
                    // entry in the instance dictionary.
                    if (!Instance.Scene.TryGetGameObjects(id, out var gos, false))
                    {
                        Debug.LogWarning("Element Id: " + id + " does not exist");
                        continue;
                    }

                    instances[id] = new List<GameObject>();
                    foreach (var go in gos)
                    {
                        var go_i = new GameObject();
                        // The source's local transform values are copied, then re-parenting with
                        // worldPositionStays false keeps them as local values under this manager.
                        go_i.transform.localPosition = go.transform.localPosition;
                        go_i.transform.localRotation = go.transform.localRotation;
                        go_i.transform.localScale = go.transform.localScale;
                        go_i.transform.SetParent(transform, false);
                        var filter = go_i.AddComponent<MeshFilter>();
                        filter.sharedMesh = go.GetComponent<MeshFilter>().sharedMesh;
                        var render = go_i.AddComponent<MeshRenderer>();
                        render.sharedMaterial = PrecreatedGroupMaterial[f.Id.ToString()];
                        instances[id].Add(go_i);
                        go_i.transform.SetParent(transform, true);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the direct children of every rendering-mesh child whose name contains "door",
        /// compared case-insensitively.
        /// </summary>
        private void GatherDoorInfo()
        {
            foreach (Transform child in Scene.RenderringMesh.transform)
            {
                if (child.gameObject.name.ToLower().Contains("door"))
                {
                    foreach (Transform c in child)
                    {
                        MergedDoors.Add(c.gameObject);
                    }
                }
            }

            if (MergedDoors.Count > 0)
            {
                NoDoors.Value = false;
            }
        }

        private bool TestIntersectionWithBox(Vector3 p1, Vector3 p2)
        {
            var box = Scene.Bounding;
            return true;
        }

        /// <summary>
        /// Matches the pair in either order. For example, ("A","1") finds an entry stored as
        /// ("1","A"). When several crossings match, the first in dictionary order is returned; when
        /// none match, result stays zero and the method returns false.
        /// </summary>
        public bool FindGridIntersectionByGridLineName(string gridlineA, string gridlineB, out Vector3 result)
        {
            result = Vector3.zero;
            var match = Intersections.Where(x =>
                (x.Value.Key.GivenName == gridlineA && x.Value.Value.GivenName == gridlineB) ||
                (x.Value.Key.GivenName == gridlineB && x.Value.Value.GivenName == gridlineA));
            if (match.ToList().Count == 0)
            {
                Debug.LogWarning("Intersection Not Found");
                return false;
            }
            result = match.First().Key;
            return true;
        }

        /// <summary>
        /// Inverse of ProjectToUnitySpace: it undoes the project rotation and then adds the offset.
        /// With ProjectNorth at 0, (1,2,3) plus an offset of (10,0,0) gives (11,2,3).
        /// </summary>
        public Vector3 UnityToProjectSpace(Vector3 UnityVec)
        {
            var projectVec = OptimizeOffset + Quaternion.Inverse(ProjectRotation) * UnityVec;
            return projectVec;
        }

        public Vector3 ProjectToUnitySpace(Vector3 ProjectVec)
        {
            // Removes the offset, then applies the project rotation, so that feeding a result of
            // UnityToProjectSpace back in returns the original vector.
            return ProjectRotation * (ProjectVec - OptimizeOffset);
        }

        /// <summary>
        /// Turns a level elevation into the scene's height frame. For example, elevation 12, offset
        /// y 2 and a valid site elevation of 5 give 5.
        /// </summary>
        public float OffsetedElevation(float elevation)
        {
            return elevation - Instance.OptimizeOffset.y - (SiteInfo.Valid ? (float)SiteInfo.Elevation : 0);
        }

        /// <summary>
        /// Converts each stored crossing to Unity space and compares horizontal distance only,
        /// ignoring y. With no intersections it returns the default pair.
        /// </summary>
        public KeyValuePair<Vector3, KeyValuePair<WelmeTor.BIM.GridLine, WelmeTor.BIM.GridLine>>
            GetNearestIntersection(Vector3 pos)
        {
            var nearest = float.PositiveInfinity;
            var result = new KeyValuePair<Vector3, KeyValuePair<WelmeTor.BIM.GridLine, WelmeTor.BIM.GridLine>>();
            foreach (var p in Instance.Intersections)
            {
                var tmp = ProjectToUnitySpace(p.Key);
                tmp.y = 0;
                var result0 = (tmp - new Vector3(pos.x, 0, pos.z)).magnitude;
                if (!(result0 < nearest)) continue;
                nearest = result0;
                result = p;
            }

            return result;
        }

        /// <summary>
        /// The difference pos.y minus the level height is negative for levels above; the largest
        /// negative difference is the closest one. A level exactly at pos.y is in neither
        /// direction. With no match, it returns an empty Level.
        /// </summary>
        public Level GetNearestLevelAbove(Vector3 pos)
        {
            if (Instance.Levels.Count == 0)
            {
                Debug.LogWarning("Try to get level when there are no level info");
                return new Level();
            }
            var nearest = Single.NegativeInfinity;
            var result = new Level();
            foreach (var p in Instance.Levels)
            {
                if (pos.y-OffsetedElevation((float)p.Elevation) < 0 && pos.y-OffsetedElevation((float)p.Elevation) > nearest)
                {
                    nearest = pos.y-OffsetedElevation((float)p.Elevation);
                    result = p;
                }
            }

            return result;
        }

        /// <summary>
        /// Mirror of GetNearestLevelAbove: it keeps the smallest positive difference. For pos.y 4
        /// and offset levels at 0, 3 and 8, the differences 4 and 1 qualify, so it picks the level
        /// at 3.
        /// </summary>
        public Level GetNearestLevelBelow(Vector3 pos)
        {
            if (Instance.Levels.Count == 0)
            {
                Debug.LogWarning("Try to get level when there are no level info");
                return new Level();
            }
            var nearest = Single.PositiveInfinity;
            var result = new Level();
            foreach (var p in Instance.Levels)
            {
                if (pos.y-OffsetedElevation((float)p.Elevation) > 0 && pos.y-OffsetedElevation((float)p.Elevation) < nearest)
                {
                    nearest = pos.y-OffsetedElevation((float)p.Elevation);
                    result = p;
                }
            }
            return result;
        }

        /// <summary>
        /// Prefers the level below. The empty Level returned when nothing is below is recognised by
        /// its empty GivenName, and the level above is used instead.
        /// </summary>
        public Level GetNearestLevel(Vector3 pos)
        {
            var below = GetNearestLevelBelow(pos);
            var above = GetNearestLevelAbove(pos);
            if (!string.IsNullOrEmpty(below.GivenName))
            {
                return below;
            }
            return above;
        }

        #region LineSegmentsIntersect

        /// <summary>
        /// Parametric test for two finite segments. When d, the cross product of the directions, is
        /// zero, the segments are parallel or collinear, and no point is reported.
        /// </summary>
        public static bool LineSegmentsIntersection(
            Vector2 p1, Vector2 p2, Vector2 p3, Vector3 p4,
            out Vector2 intersection)
        {
            intersection = Vector2.zero;

            var d = (p2.x - p1.x) * (p4.y - p3.y) - (p2.y - p1.y) * (p4.x - p3.x);

            if (d == 0.0f)
            {
                return false;
            }

            // u places the point on the first segment and v on the second; both must lie in [0,1].
            // For p1 (0,0), p2 (2,0), p3 (1,−1) and p4 (1,1): d = 4 and u = v = 0.5, giving (1,0).
            var u = ((p3.x - p1.x) * (p4.y - p3.y) - (p3.y - p1.y) * (p4.x - p3.x)) / d;
            var v = ((p3.x - p1.x) * (p2.y - p1.y) - (p3.y - p1.y) * (p2.x - p1.x)) / d;

            if (u < 0.0f || u > 1.0f || v < 0.0f || v > 1.0f)
            {
                return false;
            }

            intersection.x = p1.x + u * (p2.x - p1.x);
            intersection.y = p1.y + u * (p2.y - p1.y);

            return true;
        }

        /// <summary>
        /// Intersects the two infinite lines through the points and applies no [0,1] range check,
        /// so it reports crossings beyond the segments. For A (0,0)-(2,0) and B (1,−1)-(1,1): d =
        /// −4 and u = 0.5 along B, giving (1,0).
        /// </summary>
        public bool LineIntersection(
            Vector2 A1, Vector2 A2, Vector2 B1, Vector2 B2,
            out Vector2 Intersection)
        {
            Intersection = Vector2.zero;

            var d = (B2.x - B1.x) * (A2.y - A1.y) - (B2.y - B1.y) * (A2.x - A1.x);

            if (d == 0.0f)
            {
                return false;
            }

            var u = ((A1.x - B1.x) * (A2.y - A1.y) - (A1.y - B1.y) * (A2.x - A1.x)) / d;

            Intersection = new Vector2(
                B1.x + (B2.x - B1.x) * u,
                B1.y + (B2.y - B1.y) * u
            );

            return true;
        }

        #endregion

        /// <summary>
        /// Internet mode takes precedence over MultiUser, and IsHost is the inverse of the client
        /// flag.
        /// </summary>
        private void ParseOptions()
        {
            FolderName = GlobalData.Options.FolderName;
            ServerAddress = GlobalData.Options.ServerAddress;
            ConnectionMode = GlobalData.Options.MultiUser ? ConnectionMethod.LocalNetwork : ConnectionMethod.Offline;
            ConnectionMode = GlobalData.Options.Internet ? ConnectionMethod.Internet : ConnectionMode;
            IsHost = !GlobalData.Options.IsClient;
            IsBeta = GlobalData.Options.IsBeta;
            InternetRoomName = GlobalData.Options.ConnectionCode;
            StandAlone = GlobalData.Options.IsStandalone;
            if (UseMirror)
            {
                FolderName = GlobalData.Options.FolderName;
                ServerAddress = GlobalData.Options.ServerAddress;
                ConnectionMode = GlobalData.Options.MultiUser
                    ? ConnectionMethod.LocalNetwork
                    : ConnectionMethod.Offline;
                ConnectionMode = GlobalData.Options.Internet ? ConnectionMethod.Internet : ConnectionMode;
                IsHost = !GlobalData.Options.IsClient;
                IsBeta = GlobalData.Options.IsBeta;
                InternetRoomName = GlobalData.Options.ConnectionCode;
                StandAlone = GlobalData.Options.IsStandalone;
            }
            else
            {
                // Only this branch parses the command line into _Options, which the Internet room
                // naming below reads.
                _Options = WelmeTor.Integration.Unity.CommandLine.Options.Parse(System.Environment.GetCommandLineArgs());
                FolderName = _Options.FolderName;
                ServerAddress = _Options.ServerAddress;
                ConnectionMode = _Options.MultiUser ? ConnectionMethod.LocalNetwork : ConnectionMethod.Offline;
                ConnectionMode = _Options.Internet ? ConnectionMethod.Internet : ConnectionMode;
                IsHost = !_Options.IsClient;
                IsBeta = _Options.IsBeta;
                StandAlone = _Options.IsStandalone;
            }

            var commandLogoPath = Settings.GetCompanyLogo(FolderName);

            Debug.Log("Using Folder Name: " + FolderName);
            Debug.Log("Server Address: " + ServerAddress);
            Debug.Log("ConnectionMode: " + ConnectionMode);
            Debug.Log("IsHost?" + IsHost);

            if (IsBeta)
            {
                Debug.Log("!BETA VERSION!");
            }

            WelmeTor.Format.Error err;
            // Open reports failure by returning an Error. The failure is only logged, and loading
            // continues with whatever WelmeTorFile holds.
            if ((err = Format.WelmeTor.Open(new DirectoryInfo(FolderName), out WelmeTorFile)) != null)
            {
                Debug.LogError(err.Message);
            }

            // Returning here also keeps the room naming from reading _Options, which is not parsed
            // in the mirror path.
            if (UseMirror) return;
            if (ConnectionMode == ConnectionMethod.Internet)
            {
                // The room name is the short SHA-1 encoding of the UTC day, formatted dd/MM/yyyy,
                // followed by the connection code. Clients using the same code on the same UTC day
                // therefore derive the same name.
                InternetRoomName = Sha1Short.Encode(string.Format("{0:dd/MM/yyyy}", DateTime.UtcNow) + _Options.ConnectionCode);
                Debug.Log(InternetRoomName);
            }
        }

        /// <summary>
        /// The callbacks must be in place before Build, since Build raises status changes and
        /// material requests through them. The stopwatch started here is stopped in the Finish
        /// branch, or in the catch if Build throws.
        /// </summary>
        private void BuildGeometry()
        {
            Scene.OnBuildStatusChange = OnBuildStatusChange;
            Scene.OnRequestMaterial = OnRequestMaterial;
            try
            {
                st = new Stopwatch();
                st.Start();
                Scene.Build(WelmeTorFile, !MVRCave);
            }
            catch (Exception ex)
            {
                Debug.Log("Load failed" + ex.Message + "\n" + ex.StackTrace);
                st.Stop();
                AnalyticSystem.ModelLoad(status: false);
            }
        }

        /// <summary>
        /// 2P: Request the materials from scene
        /// </summary>
        private Material OnRequestMaterial(WelmeTor.Integration.Unity.Scene scene, int materialId)
        {
            // The converter's unsupported-shader flag is received and then ignored; only the
            // material is passed back to the scene.
            bool shaderDeemedUnsupported;
            return _materialConverterV2.OnSceneBuilderRequestMaterial(scene, scene.WelmeTor, materialId,
                out shaderDeemedUnsupported);
        }

        public void GenerateUnityAssets()
        {
        }
        
        /// <summary>
        /// 1P: On Scene build status change, do a couple of tasks
        /// </summary>
        private void OnBuildStatusChange(WelmeTor.Integration.Unity.Scene scene)
        {
            // Start opens a transaction on the file and Finish commits it, so the two branches
            // must both run for each build.
            switch (scene.BuildStatus)
            {
                case WelmeTor.Integration.Unity.Scene.BuildStatuses.Idle:
                    break;

                case WelmeTor.Integration.Unity.Scene.BuildStatuses.Start:
                    AnalyticSystem.ViewScene("start_loading");
                    _materialConverterV2.OnSceneBuilderStart(scene, scene.WelmeTor);
                    if (ProgressBar != null)
                    {
                        ProgressBar.value = 0;
                    }
                    
                    WelmeTorFile.BeginTransaction();
                    Debug.Log("Start loading");
                    SceneLoadingStartedHandler?.Invoke();
                    break;

                case WelmeTor.Integration.Unity.Scene.BuildStatuses.Loading:
                    if (StateText != null)
                    {
                        StateText.text = "Loading Model";
                    }

                    break;

                case WelmeTor.Integration.Unity.Scene.BuildStatuses.Finish:
                    Debug.Log("Loading finished");
                    AnalyticSystem.ViewScene("finished_loading");
                    st.Stop();
                    // Elapsed milliseconds become seconds; for example, 12500 ms gives 12.5.
                    LoadingTimeInSecs = (float)st.ElapsedMilliseconds / 1000;
                    UtilizationsTrackerManager.Instance.LoadingIsDone(FolderName, LoadingTimeInSecs);

                    Player.StopTutorial();
                    AnalyticSystem.ModelLoad(status: true);
                    WelmeTorFile.Commit();
                    WelmeTor.UnityApp.HttpClient.Instance.Setup();
                    // Site info is gathered before grid info because the grid step's elevation
                    // window uses SiteInfo.
                    GatherSiteInfo();
                    GatherGridInfo();
                    GatherDoorInfo();
                    GatherFilterInfo();

                    if (StateText != null)
                    {
                        StateText.text = "Connecting To Server";
                    }

                    // Both networked modes take the server address and host flag before starting a
                    // session; Offline starts a local session without them.
                    switch (ConnectionMode)
                    {
                        case ConnectionMethod.Offline:
                            NetworkManager.Instance.BeginOfflineSession();
                            break;
                        case ConnectionMethod.LocalNetwork:
                        {
                            NetworkManager.Instance.ServerAddress = ServerAddress;
                            NetworkManager.Instance.IsHost = IsHost;
                            NetworkManager.Instance.BeginSession();
                        }
                            break;
                        case ConnectionMethod.Internet:
                            NetworkManager.Instance.ServerAddress = ServerAddress;
                            NetworkManager.Instance.IsHost = IsHost;
                            NetworkManager.Instance.BeginSession();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // Fits the manual shadow light to the loaded model's bounds.
                    WelmeTorRenderControl.GetGlobalInstance().SunCustom.GetComponent<ManualShadowLight>()
                        .UpdateBoundMesh(Scene.Bounding.min, Scene.Bounding.max);
                    // When the converter parsed no non-Sketchup materials, the double-sided button
                    // is disabled and an enabled DoubleSided setting is switched off.
                    ReactiveStruct.GetGlobalDict("UI")
                        .SetValue("DoubleSidedButtonDisabled", !_materialConverterV2.ParsedNonSketchupMaterials);
                    if (!_materialConverterV2.ParsedNonSketchupMaterials &&
                        ReactiveStruct.GetGlobalDict("Settings").GetValue<bool>("DoubleSided"))
                    {
                        ReactiveStruct.GetGlobalDict("Settings").SetValue("DoubleSided", false);
                    }

                    SceneLoadingFinishedHandler?.Invoke();

                    break;
            }
        }

        /// <summary>
        /// Recalculates tangents on every mesh under the first child, then clears and reassigns
        /// each shared mesh, so the filter takes up the change.
        /// </summary>
        private void CalcTangents()
        {
            var first = transform.GetChild(0);
            if (first)
            {
                foreach (var mf in first.GetComponentsInChildren<MeshFilter>())
                {
                    var shared = mf.sharedMesh;
                    if (shared != null)
                    {
                        shared.RecalculateTangents();
                    }

                    mf.sharedMesh = null;
                    mf.sharedMesh = shared;
                }
            }
        }

        public void ApplicationQuit()
        {
            Application.Quit();
        }


        /// <summary>
        /// Releases the opened model file when the application exits.
        /// </summary>
        protected void OnApplicationQuit()
        {
            Debug.Log("Application Quit");
            WelmeTorFile.Close();
        }
    }
}
