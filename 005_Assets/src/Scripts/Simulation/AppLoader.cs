using System;
using System.IO;
using UMod;
using UnityEngine;
using WelmeTor.UnityApp.Bridge;
using Object = UnityEngine.Object;

namespace WelmeTor.UnityApp.Simulation
{
    /// <summary>
    /// Loads the app package once on Awake and parents its main asset under this object.
    /// </summary>
    public class AppLoader : MonoBehaviour
    {
        private string AppPath
        {
            get
            {
                // In the editor the path comes from the serialized field; in a build it is always
                // SimulateApp.vrc inside the command-line folder.
                return Application.isEditor
                    ? appPath
                    : Path.Combine(CommandLineArgs.FolderName, "SimulateApp.vrc");
            }
        }

        private const string MainAsset = "SimulateApp";

        [SerializeField]
        private string appPath;

        private void Awake()
        {
            // Do nothing if there is no mod path to load from.
            if (string.IsNullOrWhiteSpace(AppPath))
            {
                return;
            }

            // Do nothing if the file doesn't exist.
            if (!File.Exists(AppPath))
            {
                return;
            }

            // Start loading the mod package
            var mod = Mod.Load(new Uri(AppPath), true);

            // Check to see if the mod has any assets in it.  
            // Do nothing if there are no assets
            if (!mod.HasAssets)
            {
                // Release the package opened above, since it holds nothing to instantiate.
                mod.UnloadMod();
                return;
            }

            // Load the main prefab resource
            var resource = mod.Assets.Load(MainAsset);

            // Do nothing if the asset couldn't be retrieved.
            if (resource == null)
            {
                return;
            }

            // All good, lets instantiate.
            var instance = Object.Instantiate(resource, transform);
            Debug.Log("SimulateApp Loaded: " + instance.name);
        }
    }
}
