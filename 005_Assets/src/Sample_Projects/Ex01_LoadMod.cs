/*
 * When the component starts, it loads a mod from a folder path and reports the outcome through the
 * mod logger. On failure it logs the load result's message and sorts the error code into
 * missing-file or path problems versus every other cause.
 */
using UMod;
using System;
using UnityEngine;

namespace UMod.Example
{
    public class Ex01_LoadMod : MonoBehaviour
    {
        /// <summary>
        /// Public, so it can be set per instance in the Unity Inspector; it must form an absolute
        /// URI or the Uri constructor throws.
        /// </summary>
        public string modPath = "C:/Mods/Test Mod"; // Path to a folder containing a manifest.json

        void Start()
        {
            ModHost mod = Mod.Load(new Uri(modPath), true);
            if (mod.IsModLoaded)
            {
                ModLogger.LogInfo(this, "Mod Loaded!");
            }
            else
            {
                ModLogger.LogError(this, "Failed to load the mod");
                // LoadResult is read only here, after IsModLoaded has reported false.
                ModLogger.LogError(this, "Error message: " + mod.LoadResult.Message);
                switch (mod.LoadResult.Error)
                {
                    case ModLoadError.FileNotFound:
                    case ModLoadError.ManifestNotFound:
                    case ModLoadError.InvalidPath:
                        // During development they may be caused by forgeting to export the mod, or misspelling the path.
                        break;
                    case ModLoadError.IllegalCopyObject:
                    case ModLoadError.ManifestParsingException:
                    case ModLoadError.MissingRequiredFields:
                    case ModLoadError.DuplicatedUmodPath:
                    case ModLoadError.ObjectDependencyMissing:
                    case ModLoadError.ScriptCompilationFailed:
                    case ModLoadError.ModAlreadyLoaded:
                    case ModLoadError.Unknown:
                    default:
                        break;
                }
            }
        }
    }
}
