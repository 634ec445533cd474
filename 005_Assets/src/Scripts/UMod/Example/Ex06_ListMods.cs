/*
 * Logs each mod name found in the configured mod directory when play starts, or logs an error if
 * there are none; in edit mode it only fills an empty path with a default.
 */
using UnityEngine;

namespace UMod.Example
{
	[ExecuteInEditMode]
	public class Ex06_ListMods : MonoBehaviour
	{
		public string modDirectoryPath = "";

		private ModDirectory modDirectory;

		private void Start()
		{
			if (Application.isEditor && !Application.isPlaying)
			{
				if (string.IsNullOrEmpty(this.modDirectoryPath))
				{
					// This default is applied only in edit mode, so an empty path at runtime
					// reaches ModDirectory unchanged.
					this.modDirectoryPath = Application.persistentDataPath + "/Mods";
				}
				return;
			}
			this.modDirectory = new ModDirectory(this.modDirectoryPath, false, false);
			if (this.modDirectory.HasMods)
			{
				string[] modNames = this.modDirectory.GetModNames();
				for (int i = 0; i < modNames.Length; i++)
				{
					string texts = modNames[i];
					ModLogger.LogInfo(this, texts);
				}
				return;
			}
			ModLogger.LogError(this, "There are no mods installed in the mod directory");
		}
	}
}
