using System;
using UnityEngine;

namespace UMod.Example
{
	public class Ex04_BatchLoadMods : MonoBehaviour
	{
		/// <summary>
		/// Each path is turned into a Uri in Start, so entries must be absolute; a relative string
		/// makes the Uri constructor throw UriFormatException.
		/// </summary>
		public string[] modPaths = new string[]
		{
			"C:/Mods/Test Mod",
		};

		void Start()
		{
			Uri[] uris = new Uri[modPaths.Length];
			for (int i = 0; i < modPaths.Length; i++)
			{
				uris[i] = new Uri(modPaths[i]);
			}

			// Each returned host is checked on its own, so a failed mod is logged as an error and
			// the loop goes on to the rest.
			foreach (ModHost mh in Mod.LoadBatch (uris, true)) {
				if (mh.IsModLoaded) {
					ModLogger.LogInfo (this, string.Format ("Mod Loaded: {0}", mh.CurrentModPath));
				} else {
					ModLogger.LogError (this, string.Format ("Failed to load mod: {0}, ({1})", mh.CurrentModPath, mh.LoadResult.Message));
				}
			}
		}
	}
}
