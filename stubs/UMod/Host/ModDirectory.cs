// Stand-in for the UMod runtime's ModDirectory: the folder that holds the game's installed mods, one sub-folder per mod
// (the unpacked form of a .umod file): mod.info (name and version), mod.assemblies (the mod's assemblies), mod.bundle
// (its asset bundle), mod.settings (its settings), mod.references (names of the mods it references, one a line).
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

        public string DirectoryPath { get; }

        public string[] GetModNames() => Directory.Exists(DirectoryPath)
            ? Directory.GetDirectories(DirectoryPath).Where(d => File.Exists(Path.Combine(d, InfoFile))).Select(Path.GetFileName).OrderBy(n => n).ToArray()
            : new string[0];

        public bool HasMod(string modName) => File.Exists(Path.Combine(GetModPath(modName), InfoFile));

        public string GetModPath(string modName) => Path.Combine(DirectoryPath, modName);
    }
}
