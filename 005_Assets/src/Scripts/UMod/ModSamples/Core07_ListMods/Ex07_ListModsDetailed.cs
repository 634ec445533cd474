using UnityEngine;

namespace UMod.Example
{
    // NOTE: Not really necessary, but this provides realtime refreshing of options within the Editor.
    // Without this the options will only update on scene play.
    [ExecuteInEditMode]
    public class Ex07_ListModsDetailed : MonoBehaviour
    {
        public string modDirectoryPath = string.Empty;
        ModDirectory modDirectory;

        void Start()
        {
            // ExecuteInEditMode makes Start also run in the Editor outside play mode; there only a
            // default path is filled in, and no mods are read or logged.
            if (Application.isEditor && Application.isPlaying == false)
            {
                // An empty path falls back to persistentDataPath plus "/Mods"; a path set in the
                // inspector is kept.
                if (string.IsNullOrEmpty(modDirectoryPath)) { modDirectoryPath = Application.persistentDataPath + "/Mods"; }
                return;
            }
            modDirectory = new ModDirectory(modDirectoryPath, false, false);
            if (modDirectory.HasMods)
            {
                foreach (IModInfo mod in modDirectory.GetMods())
                { ModLogger.LogInfo(this, string.Format("Name = {0}, Version = {1}, Core Version = {2}, Author = {3}, Description = {4}", mod.NameInfo.ModName, mod.NameInfo.ModVersion, mod.ModCoreVersion, mod.ModAuthor, mod.ModDescription)); }
            }
            else
            { ModLogger.LogError(this, "There are no mods installed in the mod directory"); }
        }
    }
}
