/*
 * Holds app-wide configuration: static values cached on first access, plus Inspector-serialized
 * instance values exposed through read-only properties. Options is parsed from the command line
 * once, and Manifest, Settings and OverrideLanguage all read Options, so touching any of them
 * triggers that parse first. Manifest and Settings read files from the project folder named in
 * Options.FolderName and keep the result for the rest of the run. GetManifest can also read a
 * manifest from any folder without caching it. When it reads the current project's manifest it may
 * raise the static isDownloadedWithVersion flag.
 */
using UnityEngine;
using System.IO;
using UnityEngine.SceneManagement;
using System;
using WelmeTor.Integration.Unity.CommandLine;
using WelmeTor.Integration.Unity;
using System.Collections.Generic;
using WelmeTor.Format;
using WelmeTor.Json;
using Newtonsoft.Json;

namespace WelmeTor.UnityApp
{
    public class GlobalData : MonoBehaviour
    {
        public const HubGlobal.BackendType BACKEND_CONFLUENCE = HubGlobal.BackendType.Confluence;
        #region New from stacked branch

        /// <summary>
        /// Backing caches for the lazy static properties below; null means not built yet.
        /// </summary>
        private static Options _options = null;
        private static Manifest _manifest = null;
        /// <summary>
        /// Set true only by GetManifest when the current project's manifest has source type
        /// "BIM360"; nothing in this class sets it back to false.
        /// </summary>
        public static bool isDownloadedWithVersion;
        /// <summary>
        /// Parses the command line on the first read and returns the same instance afterwards.
        /// </summary>
        public static Options Options
        {
            get
            {
                if (_options != null)
                    return _options;
                _options = WelmeTor.Integration.Unity.CommandLine.Options.Parse();
                return _options;
            }
        }
        /// <summary>
        /// Loads the manifest from the command-line project folder and marks it as the current
        /// project, so it can set isDownloadedWithVersion. A null result is not cached, so each
        /// later read retries the file.
        /// </summary>
        public static Manifest Manifest
        {
            get
            {
                if (_manifest != null)
                    return _manifest;
                _manifest = GetManifest(Options.FolderName, true); // Projects are loaded through CLI only
                return _manifest;
            }
        }

        /// <summary>
        /// Reads "manifest.json" from projectDir and returns null when the file is absent. GUID
        /// prefers an "OriginalGUID" entry and falls back to "GUID". The source type string is
        /// mapped through GetSourceType.
        /// </summary>
        public static Manifest GetManifest(string projectDir, bool isCurrentProject = false)
        {
            Manifest newManifest = null;
            var bestFilePath = Path.Combine(projectDir, "manifest.json");
            if (!File.Exists(bestFilePath))
            {
                return null;
            }

            try
            {
                // Any missing key or malformed JSON throws here or in the initializer, is logged
                // as a warning, and leaves newManifest null.
                JsonObject json = JsonConvert.DeserializeObject<JsonObject>(File.ReadAllText(bestFilePath));
                newManifest = new Manifest(json["FileName"].AsStringValue)
                {
                    Version = json["Version"].AsStringValue,
                    GUID = json.TryGet("OriginalGUID", out JsonNode gui) ? gui.AsStringValue : json["GUID"].AsStringValue,
                    CreatedTime = json["CreatedTime"].AsStringValue,
                    Source = new Source
                    {
                        Type = GetSourceType(json["Source"]["Type"].AsStringValue),
                        Version = json["Source"]["Version"].AsStringValue
                    }
                };
                // This runs only after the manifest object has been built, so the flag is raised
                // only for a manifest that parsed successfully.
                if (json["Source"]["Type"].AsStringValue == "BIM360" & isCurrentProject)
                {
                    isDownloadedWithVersion = true;
                }
            }

            catch (Exception e)
            {
                Debug.LogWarning(e.Message);
            }
            return newManifest;
        }

        /// <summary>
        /// Maps the exact, case-sensitive source names to enum values. Anything else, including
        /// null or different casing such as "fbx", falls through to BIM360.
        /// </summary>
        public static Format.Source.Types GetSourceType(string str)
        {
            switch (str)
            {
                case "ArchiCAD": return Format.Source.Types.ArchiCAD;
                case "FBX": return Format.Source.Types.FBX;
                case "Navisworks": return Format.Source.Types.Navisworks;
                case "SketchUp": return Format.Source.Types.SketchUp;
                case "Rhino": return Format.Source.Types.Rhino;
                case "Revit": return Format.Source.Types.Revit;
                case "Obj": return Format.Source.Types.Obj;
                case "BIM360": return Format.Source.Types.BIM360;
                default:
                    return Format.Source.Types.BIM360;
            }
        }
        #endregion

        /// <summary>
        /// Caches the language parsed from Options.Language. Once set it is never recomputed.
        /// </summary>
        private static SystemLanguage? _overrideLang = null;
        [SerializeField]
        private SystemLanguage overrideLanguage;
        /// <summary>
        /// Returns the command-line language on first access and the cached value afterwards. The
        /// serialized overrideLanguage field is not read here.
        /// </summary>
        public static SystemLanguage OverrideLanguage
        {
            get
            {
                if (_overrideLang != null)
                    return (SystemLanguage)_overrideLang;

                _overrideLang = ParseLanguage(Options.Language);
                return (SystemLanguage)_overrideLang;
            }
        }

        /// <summary>
        /// The instance fields from here down are set in the Inspector. Each is exposed through a
        /// getter-only property, so they can only be changed in the serialized data, not at runtime
        /// through this class.
        /// </summary>
        [SerializeField]
        private bool _multiUser;
        public bool MultiUser { get => _multiUser; }

        [SerializeField]
        private bool _internet;
        public bool UseInternet { get => _internet; }

        [SerializeField]
        private string _connectionCode;
        public string ConnectionCode { get => _connectionCode; }

        // CLIENT/SERVER SPECIFIC
        [SerializeField]
        private string _folderName;
        public string FolderName { get => _folderName; }

        [SerializeField]
        private string _serverAddress;
        public string ServerAddress { get => _serverAddress; }

        [SerializeField]
        private string _userName;
        public string UserName { get => _userName; }

        [SerializeField]
        private string _trialDays;
        public string TrialDays { get => _trialDays; }

        [SerializeField]
        private bool _isClient;
        public bool IsClient { get => _isClient; }

        [SerializeField]
        private bool _isBeta;
        public bool IsBeta { get => _isBeta; }

        [SerializeField]
        private bool _isStandalone;
        public bool IsStandalone { get => _isStandalone; }

        /// <summary>
        /// Cave display values: speeds, wall angles, offsets, screen enables and flips, and user
        /// height. They are passed through unchanged; this class does no unit conversion or
        /// validation.
        /// </summary>
        [SerializeField]
        private float _caveWalkSpeed;
        public float CaveWalkSpeed { get => _caveWalkSpeed; }

        [SerializeField]
        private float _caveMouseSpeed;
        public float CaveMouseSpeed { get => _caveMouseSpeed; }

        [SerializeField]
        private float _caveRightAngle;
        public float CaveRightAngle { get => _caveRightAngle; }

        [SerializeField]
        private float _caveLeftAngle;
        public float CaveLeftAngle { get => _caveLeftAngle; }

        [SerializeField]
        private float _caveOffsetY;
        public float CaveOffsetY { get => _caveOffsetY; }

        [SerializeField]
        private float _caveOffsetX;
        public float CaveOffsetX { get => _caveOffsetX; }

        [SerializeField]
        private float _caveDistanceToWall;
        public float CaveDistanceToWall { get => _caveDistanceToWall; }

        [SerializeField]
        private float _caveWallWidth;
        public float CaveWallWidth { get => _caveWallWidth; }

        [SerializeField]
        private float _caveSeparation;
        public float CaveSeparation { get => _caveSeparation; }

        [SerializeField]
        private bool _caveScreenRight;
        public bool CaveScreenRight { get => _caveScreenRight; }

        [SerializeField]
        private bool _caveScreenLeft;
        public bool CaveScreenLeft { get => _caveScreenLeft; }

        [SerializeField]
        private bool _cavePresentorInput;
        public bool CavePresentorInput { get => _cavePresentorInput; }

        [SerializeField]
        private bool _caveFlipLeft;
        public bool CaveFlipLeft { get => _caveFlipLeft; }

        [SerializeField]
        private bool _caveFlipRight;
        public bool CaveFlipRight { get => _caveFlipRight; }

        [SerializeField]
        private bool _caveFlipFront;
        public bool CaveFlipFront { get => _caveFlipFront; }

        [SerializeField]
        private bool _caveIsActive;
        public bool CaveIsActive { get => _caveIsActive; }

        [SerializeField]
        private float _caveDistanceAboveFloor;
        public float CaveDistanceAboveFloor { get => _caveDistanceAboveFloor; }

        [SerializeField]
        private float _caveUserHeight;
        public float CaveUserHeight { get => _caveUserHeight; }

        [SerializeField]
        private string _panoPath;
        public string PanoramaSkyboxPath { get => _panoPath; }

        [SerializeField]
        private string _logoPath;
        public string CompanyLogoPath { get => _logoPath; }

        [SerializeField]
        private List<string> _splashList;
        public List<string> CustomSplashList { get => _splashList; }

        [SerializeField]
        private WelmeTor.Integration.Unity.Cubemap _cube; 
        public WelmeTor.Integration.Unity.Cubemap Cube { get => _cube; }


        /// <summary>
        /// Public cache behind Settings. Assigning it before the first read makes Settings return
        /// that object without building one.
        /// </summary>
        public static WelmeTor.Integration.Unity.CommandLine.Settings _settings = null;

        /// <summary>
        /// Builds the settings once from the project folder in Options.FolderName. Reading
        /// Options.FolderName first is what fills _options before _options.IsStandalone is read
        /// below.
        /// </summary>
        public static WelmeTor.Integration.Unity.CommandLine.Settings Settings
        {
            get
            {
                if (_settings != null)
                    return _settings;

                try
                {
                    // A null result is replaced with cave settings that have the cave and both
                    // side screens off.
                    CaveSettings _caveSettings = WelmeTor.Integration.Unity.Settings.GetCaveSettings();
                    if (_caveSettings == null) {
                        _caveSettings = new CaveSettings() { IsActive = false, ScreenLeft = false, ScreenRight = false };
                    }
                    _settings = new WelmeTor.Integration.Unity.CommandLine.Settings()
                    {
                        caveSettings = _caveSettings,
                        splashList = WelmeTor.Integration.Unity.Settings.GetCustomSplashScreens(Options.FolderName),
                        panoramaSkybox = WelmeTor.Integration.Unity.Settings.GetPanoramaSkybox(Options.FolderName),
                        companyLogo = WelmeTor.Integration.Unity.Settings.GetCompanyLogo(Options.FolderName),
                        cubemap = WelmeTor.Integration.Unity.Settings.GetCubemap(Options.FolderName)
                    };

                    // Standalone runs always get the cave turned off, whatever the cave settings
                    // file says.
                    if (_options.IsStandalone)
                    {
                        var standaloneCaveSettings = new CaveSettings() { IsActive = false, ScreenLeft = false, ScreenRight = false };
                        _settings.caveSettings = standaloneCaveSettings;
                    }
                }
                catch (Exception e)
                {
                    // On any exception the fallback holds only inactive cave settings; the splash
                    // list, skybox, logo and cubemap stay unset.
                    UnityEngine.Debug.Log("Globale Data Settings exception = " + e.Data);
                    var standaloneCaveSettings = new CaveSettings() { IsActive = false, ScreenLeft = false, ScreenRight = false };
                    _settings = new WelmeTor.Integration.Unity.CommandLine.Settings()
                    {
                        caveSettings = standaloneCaveSettings
                    };

                }
                // Logged once, when the settings are first built, because later reads return from
                // the cache above.
                UnityEngine.Debug.Log("GLOBAL CAVE SETTTINGS EXPORTED IS = active = " + _settings.caveSettings.IsActive + " \nleftr  wall = " + _settings.caveSettings.ScreenLeft + " \nright wall = " + _settings.caveSettings.ScreenRight);

                return _settings;
            }
        }

        /// <summary>
        /// Compares case-insensitively against "en", "cn" and "ja". For example "CN" gives
        /// ChineseSimplified and "JA" gives Japanese. Null, empty or any other code gives English.
        /// </summary>
        static private SystemLanguage ParseLanguage(string language)
        {
            if(string.IsNullOrEmpty(language))
            {
                return SystemLanguage.English;
            }

            if (language.ToLower() == "en")
            {
                return SystemLanguage.English;
            }

            if (language.ToLower() == "cn")
            {
                return SystemLanguage.ChineseSimplified;
            }

            if (language.ToLower() == "ja")
            {
                return SystemLanguage.Japanese;
            }

            return SystemLanguage.English;
        }
    }
}
