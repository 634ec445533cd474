/*
 * Loads a mod from a fixed path when the component starts, logs its progress each frame until
 * loading finishes, then logs success or the failure status.
 */
using System;
using System.Collections;
using UnityEngine;
using UMod;

namespace UMod.Example
{
	public class Ex12_LoadModAsyncProgress : MonoBehaviour
	{
		public string modPath = "C:/Mods/Test Mod";

		private void LogProgress(float progress)
		{
			ModLogger.LogInfo(this, string.Format("Loading Progress = {0}", progress));
		}

		private IEnumerator Start()
		{
			Uri modUri = new Uri(modPath);
			ModAsyncOperation<ModHost> operation = Mod.LoadAsync(modUri, true);
			while (!operation.IsDone)
			{
				LogProgress(operation.Progress);
				// Yielding null resumes this Unity coroutine on the next frame, so progress is
				// logged once per frame without blocking the game.
				yield return null;
			}
			if (operation.IsSuccessful)
			{
				ModLogger.LogInfo(this, "Mod Loaded!");
			}
			else
			{
				ModLogger.LogError(this, "Failed to load the mod");
				ModLogger.LogError(this, operation.Status);
			}
		}
	}
}
