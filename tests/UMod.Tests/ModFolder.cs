using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using UMod;
using UMod.Shared;
using UMod.Shared.Resources;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Writes a mod's folder as UMod's exporter leaves it: name info, assemblies, bundle, settings.</summary>
internal static class ModFolder
{
    public static ModDirectory Write(string modName, Assembly[] assemblies, Dictionary<string, string> bundleEntries, byte[] settings = null)
    {
        // The mod's folder sits under a fresh temp root, and the ModDirectory is given that root,
        // not the mod folder.
        var root = Path.Combine(Path.GetTempPath(), "umod-tests-" + Path.GetRandomFileName());
        var path = Directory.CreateDirectory(Path.Combine(root, modName)).FullName;
        using (var writer = new BinaryWriter(File.Create(Path.Combine(path, ModDirectory.InfoFile))))
            new ModNameInfo { ModName = modName, ModVersion = "1.2.0" }.OnModSerialize(writer);
        if (assemblies != null)
        {
            var info = new ModAssemblyInfoResource();
            foreach (var assembly in assemblies)
                info.AddRequirement(new ModAssemblyEntry(assembly, assembly.GetName().Name + ".dll", File.ReadAllBytes(assembly.Location)));
            using (var stream = File.Create(Path.Combine(path, ModDirectory.AssembliesFile)))
                ModArchiveOperation.RunToEnd(info.ModWriteToArchive(stream, new ModArchiveOperation(0, false)));
        }
        if (bundleEntries != null) File.WriteAllBytes(Path.Combine(path, ModDirectory.BundleFile), Bundle(bundleEntries));
        if (settings != null) File.WriteAllBytes(Path.Combine(path, ModDirectory.SettingsFile), settings);
        return new ModDirectory(root);
    }

    public static byte[] Bundle(Dictionary<string, string> entries)
    {
        var data = new MemoryStream();
        using (var zip = new ZipArchive(data, ZipArchiveMode.Create, true))
        {
            foreach (var entry in entries)
                using (var writer = new StreamWriter(zip.CreateEntry(entry.Key).Open()))
                    writer.Write(entry.Value);
        }
        return data.ToArray();
    }
}
