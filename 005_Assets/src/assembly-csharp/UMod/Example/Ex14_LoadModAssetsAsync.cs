/*
 * Loads a mod from a fixed folder path when the component starts, checks that the named asset
 * exists, loads it without blocking and places one copy at the world origin; a failed mod load or
 * a missing asset is logged instead.
 */
namespace UMod.Example
{
    using System.Collections;
    using UnityEngine;
    using Object = UnityEngine.Object;

    /// <summary>
    /// Example script showing how to asynchronously load and instantiate an asset from a mod
    /// </summary>
    public class Ex14_LoadModAssetsAsync : MonoBehaviour
    {
        public string modPath = "C:/Mods/Test Mod";
        public string assetName = "Test Prefab";

        private ModHost _mod;

        /// <summary>
        /// Start returns IEnumerator, so Unity runs it as a coroutine, which lets it yield partway
        /// through.
        /// </summary>
        IEnumerator Start()
        {
            _mod = Mod.Load(new System.Uri(modPath), true);

            if (_mod.IsModLoaded)
            {
                if (_mod.Assets.Exists(assetName))
                {
                    var request = _mod.Assets.LoadAsync(assetName);
                    // The request is yielded before its Result is read, so the load can progress
                    // across frames.
                    yield return request;

                    var prefab = request.Result as GameObject;
                    // The as-cast gives null when the asset is not a GameObject, so such assets
                    // are skipped without a log.
                    if (prefab)
                    {
                        Instantiate(prefab, Vector3.zero, Quaternion.identity);
                    }
                }
                else
                {
                    ModLogger.LogError(this, $"An asset called '{assetName}' does not exist in the mod");
                }
            }
            else
            {
                ModLogger.LogError(this, "Failed to load the mod");
            }
        }
    }
}
