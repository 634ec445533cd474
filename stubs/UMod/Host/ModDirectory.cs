// Stand-in for the UMod runtime's ModDirectory: the folder that holds the game's installed mods, one sub-folder per mod
// (the unpacked form of a .umod file): mod.info (name and version), mod.assemblies (the mod's assemblies), mod.bundle
// (its asset bundle), mod.settings (its settings), mod.references (names of the mods it references, one a line).
using System;
using System.IO;
using System.Linq;

namespace UMod
{
    public sealed class ModDirectory
    {
        public const string InfoFile = "mod.info";
        public const string AssembliesFile = "mod.assemblies";
        public const string BundleFile = "mod.bundle";
        public const string SettingsFile = "mod.settings";
        public const string ReferencesFile = "mod.references";

        public ModDirectory(string directoryPath) { DirectoryPath = Path.GetFullPath(directoryPath); }

        /// <summary>A directory of installed mods; createDirectory makes the folder when it is missing. The stand-in only
        /// reads the folder, so readOnly changes nothing.</summary>
        public ModDirectory(string directoryPath, bool createDirectory, bool readOnly) : this(directoryPath)
        {
            if (createDirectory) Directory.CreateDirectory(DirectoryPath);
        }

        public string DirectoryPath { get; }

        public string[] GetModNames() => Directory.Exists(DirectoryPath)
            ? Directory.GetDirectories(DirectoryPath).Where(d => File.Exists(Path.Combine(d, InfoFile))).Select(Path.GetFileName).OrderBy(n => n).ToArray()
            : new string[0];

        public bool HasMod(string modName) => File.Exists(Path.Combine(DirectoryPath, modName, InfoFile));

        /// <summary>The mod's folder, or null when the directory holds no such mod.</summary>
        public Uri GetModPath(string modName) => HasMod(modName) ? new Uri(Path.Combine(DirectoryPath, modName)) : null;

        public bool HasMods => GetModNames().Length > 0;

        public IModInfo GetMod(string modName) => HasMod(modName) ? ModInfo.Read(Path.Combine(DirectoryPath, modName, InfoFile)) : null;

        public IModInfo[] GetMods() => GetModNames().Select(GetMod).ToArray();
    }
}
