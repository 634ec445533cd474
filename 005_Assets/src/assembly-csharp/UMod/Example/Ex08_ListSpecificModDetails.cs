/*
 * When run in the editor outside play mode, Start only fills an empty directory path with the
 * persistent data folder plus "/Mods". In play it opens a ModDirectory at that path and looks up
 * the mod named modName. It then logs that mod's name, version, core version, author and
 * description, or an error if the directory has no mods or the name is not found.
 */
using UnityEngine;

namespace UMod.Example
{
	/// <summary>
	/// Lists the details of a specific installed mod.
	/// </summary>
	[ExecuteInEditMode]
	public class Ex08_ListSpecificModDetails : MonoBehaviour
	{
		private ModDirectory modDirectory;

		public string modDirectoryPath = "";
		public string modName = "ExampleMod";

		void Start()
        {
			// ExecuteInEditMode makes Start also run while editing, and that pass only sets a
			// default path without loading anything.
			if (Application.isEditor && !Application.isPlaying)
			{
				if (string.IsNullOrEmpty(modDirectoryPath))
					modDirectoryPath = Application.persistentDataPath + "/Mods";
			}
			else
			{
				modDirectory = new ModDirectory(modDirectoryPath, false, false);

				if(modDirectory.HasMods)
                {
					IModInfo mod = modDirectory.GetMod(modName);

					//Show the info if it is a valid mod
					if (mod != null)
                    {
						var details = string.Format("Name = {0}, Version = {1}, Core Version = {2}, Author = {3}, Description = {4}", mod.NameInfo.ModName, mod.NameInfo.ModVersion, mod.ModCoreVersion, mod.ModAuthor, mod.ModDescription);
						ModLogger.LogInfo(this, details);
					}
					else
					{
						ModLogger.LogError(this, string.Format("Failed to find an installed mod with the name '{0}'", modName));
					}
					
				}
                else 
				{
					ModLogger.LogError(this, string.Format("There are no mods installed, Can't display details for '{0}'", modName));
				}

			}
				
		}
	}
}
