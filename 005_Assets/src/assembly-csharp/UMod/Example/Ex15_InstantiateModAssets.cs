/*
 * Loads a mod from a fixed folder path on start and, if the mod loaded and has the named asset,
 * creates an instance of that asset straight away; otherwise it logs which step failed.
 */
namespace UMod.Example
{
    using UnityEngine;
    using Object = UnityEngine.Object;

    /// <summary>
    /// Example script showing how to Load the mod and Instantiate asset prefab
    /// </summary>
    public class Ex15_InstantiateModAssets : MonoBehaviour
    {
        public string modPath = "C:/Mods/Test Mod";
        public string assetName = "Test Prefab";

        private ModHost _mod;

        private void Start()
        {
            _mod = Mod.Load(new System.Uri(modPath), true);

            if (_mod.IsModLoaded)
            {
                if ( _mod.Assets.Exists( assetName ) )
				{
					var prefab = _mod.Assets.Instantiate( assetName ) as GameObject;
					// Instantiate is called here with only the asset name, so the returned object
					// is moved to the origin afterwards.
					prefab.transform.position = Vector3.zero;
				}
				else
				{
					ModLogger.LogError( this, $"An asset called '{assetName}' does not exist in the mod" );
				}
            }
            else
            {
                ModLogger.LogError(this, "Failed to load the mod");
            }
        }
    }
}
