using System;
using System.Collections;
using UnityEngine;
using UMod;

namespace UMod.Example
{
    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, logging progress once per frame until
    /// IsDone. modPath must be an absolute path, or new Uri throws UriFormatException.
    /// </summary>
    public class Ex02_LoadModProgress : MonoBehaviour
    {
        // path to the mod package
        public string modPath = @"C:/Mods/Test Mod";

        // Start is called before the first frame update
        private IEnumerator Start()
        {
            // Load a mod package at a given URI.
            Uri modUri = new Uri(modPath);
            // Asynchronously load the mod using the Uri.
            ModAsyncOperation<ModHost> modLoadOperation = Mod.LoadAsync(modUri, true);

            // Keep looping while the operation is not able is done.
            while (!modLoadOperation.IsDone)
            {
                // UMod's operation wrapper prodivies a progress percentage field
                ModLogger.LogInfo(this, "Loading mod: " + modLoadOperation.ProgressPercentage.ToString() + "%");
                // wait for next frame
            	yield return null;
            }
        }
    }
}
