/*
 * Loads the named mods from the example mod folder, at Start or after loadDelayTime seconds,
 * showing a countdown meanwhile.
 */
using System;
using UnityEngine;

namespace UMod.Example
{
	public class AutoModLoaded : MonoBehaviour
	{
		private float remainingDelay;

		public float loadDelayTime;

		public string[] loadModNames;

		public void LoadAllMods()
		{
			ModDirectory modDirectory = new ModDirectory(Application.dataPath + "/UMod/Examples/ExampleMods");
			foreach (string text in loadModNames)
			{
				Uri modPath = modDirectory.GetModPath(text);
				// A name not found is logged and skipped; the remaining names are still tried.
				if (modPath == null)
				{
					Debug.LogWarningFormat("Failed to find mod '{0}' in the default mod directory", new object[1] { text });
				}
				else
				{
					Mod.LoadAsync(modPath);
				}
			}
		}

		public void OnGUI()
		{
			if (remainingDelay > 0f)
			{
				GUILayout.Label("Mods will be loaded in: " + remainingDelay.ToString("f2"));
			}
		}

		public void Update()
		{
			if (remainingDelay > 0f)
			{
				remainingDelay -= Time.deltaTime;
			}
		}

		public void Start()
		{
			// Zero loads at once; otherwise Invoke does the timed load, and remainingDelay only
			// feeds the countdown label.
			if (loadDelayTime == 0f)
			{
				LoadAllMods();
				return;
			}
			remainingDelay = loadDelayTime;
			Invoke("LoadAllMods", loadDelayTime);
		}
	}
}
