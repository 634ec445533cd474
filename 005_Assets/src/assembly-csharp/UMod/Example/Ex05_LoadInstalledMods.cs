/*
 * Loads installed mods from a folder when play starts and logs each mod's path as loaded or
 * failed. In the editor outside play mode it only fills in a default folder path.
 */
using UnityEngine;

namespace UMod.Example
{
    [ExecuteInEditMode]
    public class Ex05_LoadInstalledMods : MonoBehaviour
    {
        public string modDirectoryPath = "";

        ModDirectory modDirectory;

        void Start()
        {
            // ExecuteInEditMode makes Start run in the editor too, so it stops here before any mod
            // loading happens outside play mode.
            if (Application.isEditor && !Application.isPlaying)
            {
                if (string.IsNullOrEmpty(modDirectoryPath))
                {
                    // The default is set only when the field is empty, so a path set in the
                    // Inspector is kept.
                    modDirectoryPath = Application.persistentDataPath + "/Mods";
                }
                return;
            }
            modDirectory = new ModDirectory(modDirectoryPath, false, false);

            if (modDirectory.HasMods == true)
            {
                // The results can include mods that failed to load, so each one is checked.
                ModHost[] loadedMods = Mod.LoadAll(true, modDirectory);
                foreach (ModHost loadedMod in loadedMods)
                {
                    // Handle mod that successfully loaded
                    if (loadedMod.IsModLoaded == true)
                    {
                        global::ModLogger.LogInfo(this, string.Format("Mod Loaded: {0}", loadedMod.CurrentModPath));
                    }
                    // Handle mod that failed to load
                    else
                    {
                        global::ModLogger.LogError(this, string.Format("Failed to load mod: {0}, ({1})", loadedMod.CurrentModPath, loadedMod.LoadResult.Message));
                    }

                }
            }
            else
            {
                // An empty mod directory is reported as an error rather than passed silently.
                global::ModLogger.LogError(this, "There are no mods installed in the mod directory");
            }
        }
    }
}
