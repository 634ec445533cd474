// Stand-in for the UMod runtime's Mod: the entry point that loads a mod package. A package here is the stand-in's
// plain form of a .umod file: a zip of a mod's folder (mod.info, mod.assemblies, mod.bundle, ...), or that folder
// itself. Load unpacks the zip into a folder of installed mods and loads it through ModHost.Load (the host's
// CurrentModPath is the mod's folder there).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;

namespace UMod
{
    public static class Mod
    {
        /// <summary>The directory of installed mods that the game browses.</summary>
        public static ModDirectory DefaultDirectory { get; set; } = new ModDirectory(Path.Combine(Application.persistentDataPath, "Mods"));

        /// <summary>Loads the mod package or folder; a mod that can't be loaded gives a host whose LoadResult says why.</summary>
        public static ModHost Load(Uri path, bool allowAssets = true)
        {
            if (path == null) return ModHost.Failed(null, ModLoadError.InvalidPath, "No mod path given");
            string file = path.IsFile ? path.LocalPath : path.OriginalString;
            ModDirectory directory;
            string modName;
            if (Directory.Exists(file))
            {
                directory = new ModDirectory(Path.GetDirectoryName(Path.GetFullPath(file).TrimEnd(Path.DirectorySeparatorChar)));
                modName = Path.GetFileName(Path.GetFullPath(file).TrimEnd(Path.DirectorySeparatorChar));
                if (!directory.HasMod(modName)) return ModHost.Failed(file, ModLoadError.ManifestNotFound, "No " + ModDirectory.InfoFile + " in " + file);
            }
            else if (File.Exists(file))
            {
                string root = Path.Combine(Application.temporaryCachePath, "Mods", Path.GetFileNameWithoutExtension(file));
                if (Directory.Exists(root)) Directory.Delete(root, true);
                Directory.CreateDirectory(root);
                ZipFile.ExtractToDirectory(file, root);
                directory = new ModDirectory(root);
                modName = directory.GetModNames().FirstOrDefault();
                if (modName == null) return ModHost.Failed(file, ModLoadError.ManifestNotFound, "No mod in package " + file);
            }
            else return ModHost.Failed(file, ModLoadError.FileNotFound, "Mod package not found: " + file);
            return ModHost.Load(directory, modName, allowAssets, allowAssets);
        }

        /// <summary>Loads the mod as Load does; the operation completes on the next frame with the host, or fails with its LoadResult's message.</summary>
        public static ModAsyncOperation<ModHost> LoadAsync(Uri path, bool allowAssets = true) => Load(path, allowAssets).LoadOperation();

        /// <summary>Loads every mod of the directory.</summary>
        public static ModHost[] LoadAll(bool allowAssets, ModDirectory directory) =>
            directory.GetModNames().Select(name => Load(directory.GetModPath(name), allowAssets)).ToArray();

        public static ModHost[] LoadBatch(Uri[] paths, bool allowAssets = true) => paths.Select(path => Load(path, allowAssets)).ToArray();
    }
}
