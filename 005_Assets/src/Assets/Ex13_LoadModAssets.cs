/*
 * Loads a mod from modPath on start, stops with a logged error if loading fails or assetName is
 * missing, and otherwise spawns that asset at the origin.
 */
using UnityEngine;

namespace UMod.Example
{
	public class Ex13_LoadModAssets : MonoBehaviour
	{
		public string modPath = "C:/Mods/Test Mod";
		public string assetName = "Test Prefab";

		ModHost host;

		void Start()
		{
			host = Mod.Load(new System.Uri(modPath), true);

			if (!host.IsModLoaded)
			{
				global::ModLogger.LogError(this, "Failed to load the mod");
				return;
			}

			if (!host.Assets.Exists(assetName))
			{
				global::ModLogger.LogError(this, "An asset called '" + assetName + "' does not exist in the mod");
				return;
			}

			// The as cast yields null for an asset that is not a GameObject, so such an asset is
			// skipped.
			GameObject prefab = host.Assets.Load(assetName) as GameObject;

			if (prefab != null)
				Instantiate(prefab, Vector3.zero, Quaternion.identity);
		}
	}
}
