using System;
using System.Collections.Generic;
using UMod;
using UnityEngine;
using Xunit;

namespace UMod.Tests.Mod
{
    /// <summary>A mod's behaviour: the tests load this assembly as the mod's assembly.</summary>
    public class ContextProbe : ModScriptBehaviour
    {
        public int loadedCount;
        public int assetsSeenOnLoad = -1;

        public override void OnModLoaded()
        {
            loadedCount++;
            // Read inside OnModLoaded, so the count is what the mod sees at load.
            assetsSeenOnLoad = ModAssets.AssetCount;
        }
    }

    /// <summary>A mod's entry script: the host makes it and gives it the context through its bridge field.</summary>
    public class EntryScript : ModScript
    {
        public static IModContext Seen;

        public override void OnModLoaded() => Seen = this;
    }
}

public class ModHostTests
{
    /// <summary>
    /// One text asset and one scene. The asset count of 1 the tests expect leaves out the scene.
    /// </summary>
    private static readonly Dictionary<string, string> Bundle = new Dictionary<string, string>
    {
        ["assets/textures/logo.txt"] = "logo",
        ["assets/scenes/level.unity"] = ""
    };

    [Fact]
    public void AModScriptBehaviourGetsItsHostContext()
    {
        PlayerLoop.Initialize();
        var directory = ModFolder.Write("ContextMod", new[] { typeof(UMod.Tests.Mod.ContextProbe).Assembly }, Bundle);
        var host = ModHost.Load(directory, "ContextMod");
        var modAssembly = Assert.Single(host.Assemblies);
        // The host loads its own copy of the assembly, so the mod's types differ from the test's.
        Assert.NotSame(typeof(UMod.Tests.Mod.ContextProbe).Assembly, modAssembly);

        var probeObject = new GameObject("probe");
        // The type comes from the mod's copy, which is what ties the component to this host.
        var probe = (ModScriptBehaviour)probeObject.AddComponent(modAssembly.GetType(typeof(UMod.Tests.Mod.ContextProbe).FullName));
        PlayerLoop.RunFrame();

        Assert.Same(host, probe.ModHost);
        Assert.Equal(1, (int)probe.GetType().GetField("loadedCount").GetValue(probe));
        Assert.Equal(1, (int)probe.GetType().GetField("assetsSeenOnLoad").GetValue(probe));
        // Asset paths are given without the assets/ prefix and without the extension.
        Assert.Equal("logo", probe.ModAssets.Load<TextAsset>("textures/logo").text);
        Assert.Equal("level", probe.ModScenes.DefaultScene.Name);
        Assert.True(probe.ModSecurity.CanLoadScenes);
        Assert.NotNull(probe.ModDebug);
        Assert.NotNull(probe.ModPersistentData);
        Assert.NotNull(probe.GameAssets);

        var entry = (IModContext)modAssembly.GetType(typeof(UMod.Tests.Mod.EntryScript).FullName).GetField("Seen").GetValue(null);
        Assert.Same(host, entry.ModHost);
        Assert.Same(probe.ModAssets, entry.ModAssets);

        // The game's own copy of the type belongs to no loaded mod: it has no context.
        var own = new GameObject("own").AddComponent<UMod.Tests.Mod.ContextProbe>();
        // Reading ModHost on the game's own copy throws.
        Assert.Throws<NullReferenceException>(() => own.ModHost);

        host.UnloadMod();
        PlayerLoop.RunFrame();
        // Unloading destroys the mod's objects, and a destroyed object converts to false.
        Assert.False(probeObject);
        Assert.False(host.IsModLoaded);
    }

    [Fact]
    public void AModAsyncOperationCompletesAndReportsProgress()
    {
        PlayerLoop.Initialize();
        var host = ModHost.Load(ModFolder.Write("AsyncMod", null, Bundle), "AsyncMod");

        var operation = host.Assets.LoadAsync<TextAsset>("logo");
        Assert.False(operation.IsDone);
        Assert.Equal(0, operation.ProgressPercentage);
        // MoveNext stays true until the operation is done, which lets a coroutine yield on it.
        Assert.True(operation.MoveNext());

        var waiter = new GameObject("waiter").AddComponent<Waiter>();
        waiter.StartCoroutine(waiter.Wait(operation));
        // Stops after 10 frames or once the coroutine resumes, so fewer than 10 means the yield
        // ended on completion.
        var frames = PlayerLoop.RunFrames(10, () => waiter.resumed);

        Assert.True(frames < 10);
        Assert.True(operation.IsDone);
        Assert.True(operation.IsSuccessful);
        Assert.Equal(100, operation.ProgressPercentage);
        Assert.Equal("logo", operation.Result.text);
        Assert.False(operation.MoveNext());

        // A missing asset fails at once, with its name in the status.
        var missing = host.Assets.LoadAsync("nothing");
        Assert.True(missing.IsDone);
        Assert.False(missing.IsSuccessful);
        Assert.Contains("nothing", missing.Status);
        host.UnloadMod();
    }

    public class Waiter : MonoBehaviour
    {
        public bool resumed;

        public System.Collections.IEnumerator Wait(ModAsyncOperation operation)
        {
            yield return operation;
            resumed = true;
        }
    }
}
