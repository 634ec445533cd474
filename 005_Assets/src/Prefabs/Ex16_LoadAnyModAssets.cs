using UnityEngine;

namespace UMod.Example {
	/// <summary>
	/// Loads any asset from the Mod's asset bundles by using a name of the asset.
	/// </summary>
	public class Ex16_LoadAnyModAssets : ModScriptBehaviour {

		/// <summary>
		/// The asset name to load from the Mod
		/// </summary>
		public string assetName = "Test Prefab";

		/// <summary>
		/// Runs once when the behaviour starts. An asset that exists but is not a GameObject is
		/// skipped without any log entry. Only a missing asset reports an error, and a spawned
		/// prefab always appears at the world origin.
		/// </summary>
		void Start() {

			// Check if the asset exist in the mod
			if (ModAssets.Exists(assetName)) {

				// Load the asset and cast it as a prefab instance
				GameObject prefab = ModAssets.Load(assetName) as GameObject; //Load the asset and safely cast to GameObject

				// Check if the object is not null to make sure the asset was cast properly.
				if (prefab != null) {

					// Create the prefab in the scene
					Instantiate(prefab, Vector3.zero, Quaternion.identity);
				}
			} else {

				// Debug an error if the asset doesn't exist in the mod
				ModLogger.LogError(this, $"An asset called '{assetName}' does not exist in the mod");

			}

		}

	}
}
