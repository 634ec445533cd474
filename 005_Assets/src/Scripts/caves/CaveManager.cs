/*
 * Decides at startup whether the app runs in cave mode and which cave adapter to use, and persists
 * cave settings as JSON. Awake reads the --cave, --mvr and --igloo flags case-insensitively. Cave
 * mode can also come from GlobalData's cave settings. The object is destroyed at once when cave
 * mode is off or an Instance already exists. The static save and load methods sync values with the
 * React side through VRCDefaultCaveAdapter.Instance and use a file named "cave" in
 * persistentDataPath.
 */
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using WelmeTor.Integration.Unity;

namespace WelmeTor.UnityApp.Cave
{
    

    public class CaveManager : MonoBehaviour
    {
        public static CaveManager Instance;

        /// <summary>
        /// Serialized, but Awake overwrites it from the command line, so only the --mvr flag turns
        /// it on at run time.
        /// </summary>
        [SerializeField] private bool _usingMiddleVR = false;

        [SerializeField] private bool _usingIgloo = false;

        private BaseCaveAdapter _caveAdapter;

        [SerializeField]
        private BaseCaveAdapter _mvr;

        [SerializeField]
        private BaseCaveAdapter _igloo;

        [SerializeField]
        private BaseCaveAdapter _default;
        

        public bool UsingMVR => _usingMiddleVR;
        public bool UsingIgloo => _usingIgloo;

        private void Awake()
        {
            bool caveMode = false;
            _usingMiddleVR = false;
            _usingIgloo = false;
            var args = System.Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].ToLower() == "--cave")
                    caveMode = true;
                if (args[i].ToLower() == "--mvr")
                    _usingMiddleVR = true;
                if (args[i].ToLower() == "--igloo")
                    _usingIgloo = true;
            }
            
            
            caveMode = caveMode || GlobalData.Settings.caveSettings.IsActive;
            // DestroyImmediate removes the whole GameObject before any other of its callbacks run.
            if (Instance != null || !caveMode)
            {
                DestroyImmediate(gameObject);
                return;
            }
            Instance = this;

            // MiddleVR takes precedence: with both --mvr and --igloo, the MVR adapter is chosen.
            if (_usingMiddleVR)
                _caveAdapter = _mvr;
            else
            if (_usingIgloo)
                _caveAdapter = _igloo;
            else
                _caveAdapter = _default;

            // Only the MVR and Igloo adapters are instantiated; the default adapter stays a
            // referenced object.
            if (_usingMiddleVR || _usingIgloo)
                Instantiate<BaseCaveAdapter>(_caveAdapter);
        }

        /// <summary>
        /// Pulls the current values from React into GlobalData first, then writes them. It does
        /// nothing when no default cave adapter exists.
        /// </summary>
        public static void SaveCaveSetting()
        {
            if (!VRCDefaultCaveAdapter.Instance)
                return;
            VRCDefaultCaveAdapter.Instance.UpdateCaveSettingFromReact();
            var savePath = Path.Combine(Application.persistentDataPath, "cave");
            var content = GlobalData._settings.caveSettings;
            File.WriteAllText(savePath, JsonConvert.SerializeObject(content));
        }

        /// <summary>
        /// Returns without change if no saved file exists; otherwise it replaces caveSettings
        /// wholesale and pushes the values to React.
        /// </summary>
        public static void LoadCaveSetting()
        {
            if (!VRCDefaultCaveAdapter.Instance)
                return;
            var loadPath = Path.Combine(Application.persistentDataPath, "cave");
            if (!File.Exists(loadPath))
                return;
            GlobalData._settings.caveSettings = JsonConvert.DeserializeObject<CaveSettings>(File.ReadAllText(loadPath));
            VRCDefaultCaveAdapter.Instance.UpdateCaveSettingToReact();
        }  
    }
}
