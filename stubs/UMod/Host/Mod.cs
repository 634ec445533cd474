// Stand-in for the UMod runtime's Mod: the entry point that loads a mod package. A package here is the stand-in's
// plain form of a .umod file: a zip of a mod's folder (mod.info, mod.assemblies, mod.bundle, ...), or that folder
// itself. Load unpacks the zip into a folder of installed mods (CurrentModPath is the mod's folder there) and loads
// it through ModHost.Load.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;

namespace UMod
{
    public static class Mod
    {
        /// <summary>The folder of the mod loaded last.</summary>
        public static string CurrentModPath { get; private set; }

        public static ModHost Load(Uri path, bool allowAssets = true)
        {
            string file = path.IsFile ? path.LocalPath : path.OriginalString;
            ModDirectory directory;
            string modName;
            if (Directory.Exists(file))
            {
                directory = new ModDirectory(Path.GetDirectoryName(Path.GetFullPath(file).TrimEnd(Path.DirectorySeparatorChar)));
                modName = Path.GetFileName(Path.GetFullPath(file).TrimEnd(Path.DirectorySeparatorChar));
            }
            else if (File.Exists(file))
            {
                string root = Path.Combine(Application.temporaryCachePath, "Mods", Path.GetFileNameWithoutExtension(file));
                if (Directory.Exists(root)) Directory.Delete(root, true);
                Directory.CreateDirectory(root);
                ZipFile.ExtractToDirectory(file, root);
                directory = new ModDirectory(root);
                modName = directory.GetModNames().FirstOrDefault();
                if (modName == null)
                {
                    Debug.LogError("No mod in package " + file);
                    return null;
                }
            }
            else
            {
                Debug.LogError("Mod package not found: " + file);
                return null;
            }
            CurrentModPath = directory.GetModPath(modName);
            return ModHost.Load(directory, modName, allowAssets, allowAssets);
        }
    }
}
