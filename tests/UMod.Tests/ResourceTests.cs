using System.Collections.Generic;
using System.IO;
using System.Linq;
using UMod;
using UMod.Shared;
using UMod.Shared.Resources;
using UnityEngine;
using Xunit;

public class ResourceTests
{
    /// <summary>
    /// Builds a settings block in BinaryWriter's layout: an int count, then for each entry a
    /// length-prefixed name, the type as an int and a value of that type.
    /// </summary>
    private static byte[] SettingsBytes()
    {
        var data = new MemoryStream();
        using (var writer = new BinaryWriter(data))
        {
            // The count has to match the four entries written below.
            writer.Write(4);
            writer.Write("volume"); writer.Write((int)ModSettingType.Float); writer.Write(0.5f);
            writer.Write("fullscreen"); writer.Write((int)ModSettingType.Bool); writer.Write(true);
            writer.Write("lives"); writer.Write((int)ModSettingType.Int); writer.Write(3);
            writer.Write("nick"); writer.Write((int)ModSettingType.String); writer.Write("ace");
        }
        return data.ToArray();
    }

    [Fact]
    public void ModSettingsReadBackAndWriteTheSameBytes()
    {
        var bytes = SettingsBytes();
        var host = ModHost.Load(ModFolder.Write("SettingsMod", null, null, bytes), "SettingsMod");

        var settings = host.Settings;
        Assert.Equal(4, settings.SettingsCount);
        Assert.Equal(3, settings.Find("lives").GetIntValue());
        // Asking an int setting for a float gives back the default passed in (9), not the stored 3
        // converted.
        Assert.Equal(9f, settings.Find("lives").GetFloatValue(9f));
        Assert.Equal(0.5f, settings.Find("volume", ModSettingType.Float).GetFloatValue());
        Assert.True(settings.Find("fullscreen").GetBoolValue());
        Assert.Equal("ace", settings.Find("nick").GetStringValue());
        // A type filter makes Find return null when the name exists only under another type.
        Assert.Null(settings.Find("nick", ModSettingType.Int));
        Assert.False(settings.Exists("nick", ModSettingType.Bool));
        // Only "fullscreen" is a Bool, so exactly one match.
        Assert.Single(settings.FindAll(ModSettingType.Bool));
        host.UnloadMod();

        // Reading and writing again must give the input byte for byte, so the order and encoding
        // of entries are part of the format.
        var read = new ModSettings();
        ((IModSerialize)read).OnModDeserialize(new BinaryReader(new MemoryStream(bytes)));
        var written = new MemoryStream();
        ((IModSerialize)read).OnModSerialize(new BinaryWriter(written));
        Assert.Equal(bytes, written.ToArray());
    }

    [Fact]
    public void AssemblyEntriesReadBackWithTheirImagesAndSymbols()
    {
        var info = new ModAssemblyInfoResource();
        var withSymbols = new ModAssemblyEntry(typeof(ResourceTests).Assembly, "Game.dll", new byte[] { 1, 2, 3 }, new byte[] { 9, 8 });
        info.AddRequirement(withSymbols);
        info.AddRequirement(new ModAssemblyEntry(typeof(ModHost).Assembly, "Other.dll", new byte[] { 4 }));
        var stream = new MemoryStream();
        // RunToEnd drives the write enumerator to completion on this thread.
        ModArchiveOperation.RunToEnd(info.ModWriteToArchive(stream, new ModArchiveOperation(0, false)));

        var read = new ModAssemblyInfoResource();
        stream.Position = 0;
        // The reader is given the whole stream length as the size to consume.
        ModArchiveOperation.RunToEnd(read.ModReadFromArchive(stream, new ModArchiveOperation(stream.Length, false)));

        Assert.Equal(2, read.Assemblies.Count);
        // The name read back comes from the assembly passed in, not from the "Game.dll" asset
        // name.
        Assert.Equal(typeof(ResourceTests).Assembly.GetName().Name, read.Assemblies[0].AssemblyName);
        Assert.Equal("Game.dll", read.Assemblies[0].AssetName);
        Assert.Equal(new byte[] { 1, 2, 3 }, read.Assemblies[0].AssemblyImage);
        Assert.Equal(new byte[] { 9, 8 }, read.Assemblies[0].AssemblySymbolsImage);
        Assert.Equal("UMod", read.Assemblies[1].AssemblyName);
        // The second entry was built without a symbols image.
        Assert.False(read.Assemblies[1].HasDebugSymbols);
        Assert.Equal(new byte[] { 4 }, read.Assemblies[1].AssemblyImage);
    }

    [Fact]
    public void ABundleIsReadFromMemoryOrThroughAFileWhenPastTheMemoryBudget()
    {
        // The entry with empty content is listed as a scene path and not as an asset name.
        var bytes = ModFolder.Bundle(new Dictionary<string, string> { ["assets/a.txt"] = "A", ["assets/level.unity"] = "" });

        var inMemory = new ModBundleResource();
        ModArchiveOperation.RunToEnd(inMemory.ModReadFromArchive(new MemoryStream(bytes), new ModArchiveOperation(bytes.Length, false)));
        Assert.True(inMemory.IsLoaded);
        Assert.Equal(new[] { "assets/a.txt" }, inMemory.Bundle.GetAllAssetNames());
        Assert.Equal(new[] { "assets/level.unity" }, inMemory.Bundle.GetAllScenePaths());

        var budget = ModBundleResource.bundleMemoryBudget;
        // One byte under the bundle's size forces the path that first copies the bundle to a file.
        ModBundleResource.bundleMemoryBudget = bytes.Length - 1;
        try
        {
            var progress = new List<float>();
            var throughFile = new ModBundleResource();
            var operation = new ModArchiveOperation(bytes.Length, true, progress.Add);
            PlayerLoop.Initialize();
            var runner = new GameObject("runner").AddComponent<ModHostTests.Waiter>();
            runner.StartCoroutine(throughFile.ModReadFromArchive(new MemoryStream(bytes), operation));
            // Runs up to 200 frames and stops early once the bundle reports loaded.
            PlayerLoop.RunFrames(200, () => throughFile.IsLoaded, 5);

            Assert.True(throughFile.IsLoaded);
            Assert.Null(throughFile.LoadException);
            Assert.Equal("A", throughFile.Bundle.LoadAsset<TextAsset>("assets/a.txt").text);
            Assert.NotEmpty(progress);
            // Progress must never go backwards.
            Assert.Equal(progress.OrderBy(p => p), progress);
            // the copy to the file is the first half; the engine's request (done at once here) the second
            Assert.Equal(0.5f, progress.Last());
            Assert.Equal(1f, throughFile.LoadProgress);
            throughFile.Dispose();
            Assert.False(throughFile.IsLoaded);
        }
        finally
        {
            // The budget is static, so it is put back even when an assert fails.
            ModBundleResource.bundleMemoryBudget = budget;
        }

        var broken = new ModBundleResource();
        // Three bytes are no bundle: reading must end without a loaded bundle instead of throwing.
        ModArchiveOperation.RunToEnd(broken.ModReadFromArchive(new MemoryStream(new byte[] { 1, 2, 3 }), new ModArchiveOperation(3, false)));
        Assert.False(broken.IsLoaded);
    }

    [Fact]
    public void AGameLockComparesOnlyTheFieldsItSets()
    {
        // Only the first two fields are set; the empty ones are skipped when comparing, so a lock
        // with "2.0" and "guid" still matches.
        var gameLock = new ModLockInfo("Welme", "Viewer", "", "");
        var written = new MemoryStream();
        gameLock.OnModSerialize(new BinaryWriter(written));
        var read = new ModLockInfo();
        read.OnModDeserialize(new BinaryReader(new MemoryStream(written.ToArray())));

        Assert.True(read.IsLockedTo(new ModLockInfo("Welme", "Viewer", "2.0", "guid")));
        Assert.False(read.IsLockedTo(new ModLockInfo("Welme", "Editor", "2.0", "guid")));
        // The second constructor argument comes back as GameName.
        Assert.Equal("Viewer", read.GameName);
    }
}
