/*
 * Coroutine Start builds a Uri from modPath, yields on Mod.LoadAsync until it completes, then logs
 * the loaded mod's name info or the failure status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UMod.Example
{
	/// <summary>
	/// Demonstrates loading a mod asynchronously.
	/// </summary>
	public class Ex11_LoadModAsync : MonoBehaviour
	{
		public string modPath = "C:/Mods/Test Mod";

		IEnumerator Start()
		{
			// The Uri constructor throws on a relative path, so modPath must be absolute.
			var uri = new Uri(modPath);
			var asyncOp = Mod.LoadAsync(uri, true);

			yield return asyncOp;

			if(asyncOp.IsSuccessful)
			{
				ModLogger.LogInfo(this, "Mod Loaded!");
				ModHost host = asyncOp.Result;

				Debug.Log("Mod Async Load Complete: " + host.CurrentMod.NameInfo);
			}
			else
			{
				ModLogger.LogError(this, "Failed to load the mod");
				ModLogger.LogError(this, asyncOp.Status);
			}

			yield break;
		}
	}
}
