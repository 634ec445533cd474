using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UMod;
using UnityEngine;
using UnityPlayer.Parts;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in's scene and UMod's loaded hosts are global: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit makes a new instance per test, so each test gets its own folder and a freshly initialised
/// player loop; Dispose empties the shared scene.
/// </summary>
public class ExtrasTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "welmetor-extras-tests-" + Guid.NewGuid().ToString("N"));

    public ExtrasTests() => PlayerLoop.Initialize();

    public void Dispose()
    {
        // Mods are unloaded before their objects' roots are destroyed; both searches include
        // inactive objects.
        foreach (var host in Object.FindObjectsOfType<ModHost>(true)) host.UnloadMod();
        // Only roots are destroyed, and their children go with them.
        foreach (var root in Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null))
            Object.DestroyImmediate(root.gameObject);
    }

    private (int exit, string output, string errors) Run(params string[] args)
    {
        var output = new StringWriter();
        var errors = new StringWriter();
        // Main writes to the process console, so the console is swapped for writers while Main
        // runs and restored even if Main throws.
        var (stdout, stderr) = (Console.Out, Console.Error);
        Console.SetOut(output);
        Console.SetError(errors);
        // Main runs in this process, so its scene stays for the test to inspect.
        try { return (UnityPlayer.Program.Main(args), output.ToString(), errors.ToString()); }
        finally { Console.SetOut(stdout); Console.SetError(stderr); }
    }

    [Fact]
    public void TheUModExampleLoadsTheModRunsItsScriptAndInstantiatesItsPrefab()
    {
        var run = Run("--part=UModExample", "--example=Ex15", "--data-path=" + _dir);

        Assert.Equal(0, run.exit);
        // There must be no error output at all.
        Assert.Equal("", run.errors);
        Assert.Contains("Mod host: ExampleMod loaded True (Loaded), assets 2", run.output);
        // Ex15 instantiates the mod's "Test Prefab"; the mod's own script GrowingScaleMod instantiates "Sphere" and grows it.
        Assert.Contains("Mod objects: Sphere(Clone), Test Prefab(Clone)", run.output);
        Assert.NotNull(GameObject.Find("Test Prefab(Clone)").GetComponent<MeshRenderer>());
        var scale = GameObject.Find("Sphere(Clone)").transform.localScale.x;
        // The sphere is mid-growth: its scale is above 0.01 and not past 1.
        Assert.InRange(scale, 0.01f, 1f);
    }

    [Fact]
    public void AMissingModGivesTheExamplesError()
    {
        var run = Run("--part=UModExample", "--example=Ex01", "--mod=NoSuchMod", "--data-path=" + _dir);

        Assert.Contains("[Ex01_LoadMod]: Failed to load the mod", run.errors);
        // The mod is looked for under Mods in the data path.
        Assert.Contains("[Ex01_LoadMod]: Error message: Mod package not found: " + Path.Combine(_dir, "Mods", "NoSuchMod"), run.errors);
        var host = Assert.Single(Object.FindObjectsOfType<ModHost>());
        Assert.False(host.IsModLoaded);
        Assert.Equal(ModLoadError.FileNotFound, host.LoadResult.Error);
        Assert.Null(GameObject.Find("Sphere(Clone)"));
    }

    [Fact]
    public void ModLoadingErrorsAndUnloadingFollowTheirRules()
    {
        // A real mod, next to a folder with no mod.info.
        var modPath = UModExamplePart.WriteMod(Path.Combine(_dir, "Mods"), UModExamplePart.ModName);
        Directory.CreateDirectory(Path.Combine(_dir, "Mods", "NotAMod"));
        var directory = new ModDirectory(Path.Combine(_dir, "Mods"), false, true);

        // Only folders with a mod.info are mods; a missing one has no path (AutoModLoaded's warning).
        Assert.Equal(new[] { UModExamplePart.ModName }, directory.GetModNames());
        Assert.Null(directory.GetModPath("NotAMod"));
        Assert.Equal("WelmeTor", directory.GetMod(UModExamplePart.ModName).ModAuthor);

        var notAMod = Mod.Load(new Uri(Path.Combine(_dir, "Mods", "NotAMod")));
        Assert.Equal(ModLoadError.ManifestNotFound, notAMod.LoadResult.Error);
        // A null URI fails as InvalidPath.
        Assert.Equal(ModLoadError.InvalidPath, Mod.Load(null).LoadResult.Error);

        // The async load completes on a later frame: with the host, or failed with the load's message.
        var missing = Mod.LoadAsync(new Uri(Path.Combine(_dir, "Mods", "Missing")));
        var loading = Mod.LoadAsync(new Uri(modPath));
        // Not done right after the call, because completion comes on a later frame.
        Assert.False(loading.IsDone);
        // At most three frames, stopping when both loads are done.
        PlayerLoop.RunFrames(3, () => loading.IsDone && missing.IsDone);
        Assert.True(loading.IsSuccessful);
        Assert.True(loading.Result.IsModLoaded);
        Assert.False(missing.IsSuccessful);
        Assert.Null(missing.Result);
        Assert.Contains("Mod package not found", missing.Status);

        // Unloading keeps the mod's objects when asked (Ex03), else destroys them.
        PlayerLoop.RunFrame();
        // The frame just run lets the mod's script create the Sphere that this unload is to keep.
        loading.Result.UnloadMod(false);
        PlayerLoop.RunFrame();
        Assert.NotNull(GameObject.Find("Sphere(Clone)"));
        // The second load makes a second Sphere, which its plain UnloadMod destroys; the Sphere
        // left is the one kept by UnloadMod(false).
        var second = Mod.Load(new Uri(modPath));
        PlayerLoop.RunFrame();
        second.UnloadMod();
        PlayerLoop.RunFrame();
        Assert.False(second.IsModLoaded);
        Assert.Single(Object.FindObjectsOfType<Transform>().Where(t => t.name == "Sphere(Clone)"));
    }

    [Fact]
    public void TerrainToMeshExportsTheTerrainAsAMeshFileAndItsMaps()
    {
        var run = Run("--part=TerrainToMesh", "--example=ExportMeshAndSplatmap", "--out=" + _dir);

        Assert.Equal(0, run.exit);
        var lines = File.ReadAllLines(Path.Combine(_dir, "ExportMeshAndSplatmap.obj"));
        // The .obj is written with '.' decimals, so it is parsed with the invariant culture
        // whatever the machine's locale.
        var vertices = lines.Where(l => l.StartsWith("v ")).Select(l => l.Split(' ').Skip(1).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray()).ToList();
        // A grid of 33 by 33 vertices has 32 by 32 cells of two triangles each, which makes 2048
        // faces.
        Assert.Equal(33 * 33, vertices.Count);
        Assert.Equal(32 * 32 * 2, lines.Count(l => l.StartsWith("f ")));
        // Vertex (x = 8, row 0) lies on the terrain's heightmap sample: 0.5 + 0.25 sin(pi / 2) of the 20 high terrain.
        Assert.Equal(25f, vertices[8][0]);
        // Column 8 of 32 across the 100-wide terrain gives x = 8 / 32 × 100 = 25; the height is 20
        // × (0.5 + 0.25) = 15, to three decimals.
        Assert.Equal(15f, vertices[8][1], 3);
        Assert.Equal(0f, vertices[8][2]);
        // One normal per vertex.
        Assert.Equal(vertices.Count, lines.Count(l => l.StartsWith("vn ")));
        foreach (var map in new[] { "_Control", "_Splat0", "_MainTex", "_BumpMap" })
            Assert.True(File.Exists(Path.Combine(_dir, "ExportMeshAndSplatmap" + map + ".png")), map);
        // The control map holds the terrain's alphamaps: its one layer at full weight (red).
        var control = (Texture2D)GameObject.Find("ExportMeshAndSplatmap").GetComponent<Renderer>().sharedMaterial.GetTexture("_Control");
        // Any pixel will do, since the one layer covers the whole terrain at full weight.
        Assert.Equal(new Color(1, 0, 0, 0), control.GetPixel(7, 3));
    }

    [Fact]
    public void TerrainToMeshPlacesTheTreesAndRocksOnTheTerrain()
    {
        // Both examples run in this process, so both exports stay in the scene side by side.
        Run("--part=TerrainToMesh", "--example=ExportTrees", "--out=" + _dir);
        Run("--part=TerrainToMesh", "--example=ExportDetailMesh", "--out=" + _dir);

        var trees = GameObject.Find("ExportTrees").transform.Cast<Transform>().ToList();
        Assert.Equal(2, trees.Count);
        Assert.All(trees, t => Assert.True(t.gameObject.activeInHierarchy && t.GetComponent<MeshFilter>().sharedMesh != null));
        // The first tree stands at (0.25, 0.5) of the 100 x 100 terrain, on its crest (height 10), twice as high as wide.
        Assert.Equal(new Vector3(25, 10, 50), trees[0].localPosition);
        Assert.Equal(new Vector3(1, 2, 1), trees[0].localScale);
        // The rocks: the detail-mesh layer's 3 + 2 instances, in the cells (4, 4) and (12, 10) of its 16 x 16.
        var rocks = GameObject.Find("ExportDetailMesh").transform.Cast<Transform>().ToList();
        Assert.Equal(5, rocks.Count);
        Assert.All(rocks, r => Assert.True(r.gameObject.activeInHierarchy && r.GetComponent<MeshFilter>().sharedMesh != null));
        // 16 cells over 100 are 6.25 wide: cell 4 covers 25..31.25 along x, and cell 10 covers
        // 62.5..68.75 along z.
        Assert.All(rocks.Take(3), r => Assert.InRange(r.localPosition.x, 25f, 31.25f));
        Assert.All(rocks.Skip(3), r => Assert.InRange(r.localPosition.z, 62.5f, 68.75f));
    }

    [Fact]
    public void TheCameraJitterCyclesAndTheVelocityPassDrawsTheMovingCube()
    {
        // 17 frames make one full cycle of 16 offsets plus the frame that starts the cycle again.
        var run = Run("--part=CameraEffects", "--frames-to-run=17");

        Assert.Equal(0, run.exit);
        Assert.DoesNotContain("missing shader", run.output);
        Assert.Contains(Graphics.Draws, d => d.Mesh == GameObject.Find("Moving Cube").GetComponent<MeshFilter>().sharedMesh);
        // CTAA's jitter goes through its 16 offsets from the camera's own projection each frame: frame 17 is frame 1's.
        var jitter = run.output.Split('\n').Where(l => l.Contains("camera jitter")).Select(l => float.Parse(l.Substring(l.LastIndexOf(' ') + 1), CultureInfo.InvariantCulture)).ToList();
        // Each "camera jitter" line ends with its offset, one line per frame.
        Assert.Equal(17, jitter.Count);
        // Frame 17 repeats frame 1.
        Assert.Equal(jitter[0], jitter[16]);
        Assert.All(jitter, j => Assert.InRange(j, -0.002f, 0.002f));
    }

    [Fact]
    public void TheExportedChunkAndNormalsFollowTheTerrain()
    {
        var terrain = TerrainToMeshPart.CreateTerrain();
        var exporter = AmazingAssets.TerrainToMesh.TerrainToMeshExtension.TerrainToMesh(terrain);

        // Chunk (1, 2) of 4 x 4 covers x 25..50 and z 50..75, in terrain space or from the chunk's corner.
        var chunk = exporter.ExportMesh(5, 5, 4, 4, 1, 2, true, AmazingAssets.TerrainToMesh.Normal.Top, null);
        // The 4 by 4 chunks of the 100-wide terrain are 25 wide; with 5 by 5 vertices, vertex 24
        // is the chunk's far corner.
        Assert.Equal(new Vector3(25, terrain.GetInterpolatedHeight(0.25f, 0.5f), 50), chunk.vertices[0]);
        Assert.Equal(new Vector3(50, terrain.GetInterpolatedHeight(0.5f, 0.75f), 75), chunk.vertices[24]);
        // Normal.Top makes every normal point straight up.
        Assert.All(chunk.normals, n => Assert.Equal(Vector3.up, n));
        var local = exporter.ExportMesh(5, 5, 4, 4, 1, 2, false, AmazingAssets.TerrainToMesh.Normal.CalculateFromHeights, null);
        // Outside terrain space, the first vertex sits at the chunk's corner, at the same height.
        Assert.Equal(new Vector3(0, chunk.vertices[0].y, 0), local.vertices[0]);

        // On the rising flank at x = 0 the normals lean back (-x); at the crest (x = 25) they stand up.
        var mesh = exporter.ExportMesh(33, 33, AmazingAssets.TerrainToMesh.Normal.CalculateFromHeights);
        Assert.True(mesh.normals[0].x < -0.1f);
        // Vertex 8 of 33 lies at x = 25, the crest.
        Assert.True(Mathf.Abs(mesh.normals[8].x) < 0.01f);

        var trees = exporter.ExportTreeData(33, 33);
        // One tree prototype holds both trees.
        Assert.Equal(2, trees.Single().position.Count);
        Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), trees[0].scale[1]);
    }
}
