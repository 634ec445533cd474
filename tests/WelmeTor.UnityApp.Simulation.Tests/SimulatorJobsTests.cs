using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using WelmeTor.UnityApp.Common;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in's scene and the simulator's singletons are global: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each job of the player's Simulator part, run as the README runs it, on a folder holding the Bridge sample model.</summary>
public class SimulatorJobsTests : IDisposable
{
    /// <summary>
    /// Unique per test instance; Dispose deletes it.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "welmetor-sim-tests-" + Guid.NewGuid().ToString("N"));

    public SimulatorJobsTests()
    {
        // The jobs write into the folder, Exports among others, so each test works on its own copy
        // of the sample.
        string sample = Path.Combine(AppContext.BaseDirectory, "BridgeSample");
        Directory.CreateDirectory(folder);
        foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
        {
            // Each file keeps its path under the sample; the + 1 drops the separator after the
            // sample root.
            string target = Path.Combine(folder, file.Substring(sample.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        // The app reads its folder from the process's command line (--welmetor-folder-name), as the player gives it.
        typeof(CommandLineArgs).GetField(nameof(CommandLineArgs.FolderName)).SetValue(null, folder);
    }

    public void Dispose()
    {
        // Every root object goes, so the next test's run starts with an empty scene.
        foreach (var root in Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null))
            Object.DestroyImmediate(root.gameObject);
        Directory.Delete(folder, true);
    }

    private string Run(params string[] args)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        int exit;
        // Each run names the Simulator part and this folder, and the test's own options follow.
        try { exit = UnityPlayer.Program.Main(new[] { "--part=Simulator", "--welmetor-folder-name=" + folder }.Concat(args).ToArray()); }
        finally { Console.SetOut(console); }
        // Every job must exit with 0; on failure, the message is what it printed.
        Assert.True(exit == 0, output.ToString());
        return output.ToString();
    }

    [Fact]
    public void TheAppLoadsItsPackageRegistersTheEditorLaysOutTheSceneWindowAndImportsTheModel()
    {
        string text = Run();
        Assert.True(File.Exists(Path.Combine(folder, "SimulateApp.vrc")));
        Assert.Contains("SimulateApp Loaded: SimulateApp(Clone)", text);
        Assert.Contains("IOC: IRTE = Sim_RuntimeEditor, Sim_RuntimeManager = True", text);
        Assert.Contains("Windows: scene; active: scene", text);
        Assert.Contains("Window manager layout: scene x1", text);
        Assert.Contains("SRDebugger options: SROptions", text);
        Assert.Contains("Imported into 'Bridge Model': 5 objects, 5 renderers", text);
        // The folder's VeldeVo project (the part's sample Scene/scene.vrc), built by VeldeVoCallback into the user assets.
        Assert.Contains("scene.vrc: 1 meshes, 1 cylinders, 0 texts, 2 lights", text);
        Assert.Contains("Scene objects: Mesh_1 in 1000 at (0.0, 3.0, 0.0), Mesh_-3 in 1504 at (0.0, 0.0, 0.0)", text);
        Assert.Contains("Lights: VeldeVo Light(Clone) at (2.5, 2.9, 2.5), VeldeVo Light(Clone) at (7.5, 2.9, 7.5)", text);
        // The camera is turned to the bounds of what the user assets' container holds, and sees them whole.
        var renderers = WelmeTor.UnityApp.Simulation.Sim_RuntimeManager.UserAssetsContainer.GetComponentsInChildren<Renderer>();
        // The bounds start from the first renderer's, because a default Bounds would pull the
        // origin into the box.
        Bounds bounds = renderers[0].bounds;
        foreach (Renderer r in renderers) bounds.Encapsulate(r.bounds);
        Transform cam = Camera.main.transform;
        Assert.True(Vector3.Angle(cam.forward, bounds.center - cam.position) < 0.5f, cam.forward + " to " + bounds.center);
        // 2 × extents.magnitude is the box's full diagonal: the camera stands that far from the
        // centre, to two decimals.
        Assert.Equal(2 * bounds.extents.magnitude, Vector3.Distance(cam.position, bounds.center), 2);
    }

    [Fact]
    public void SelectingAnObjectOfTheVeldeVoProjectShowsItInTheInspectorWhichRenamesAndHidesIt()
    {
        string text = Run("--select=Mesh_-3", "--rename=Column_A", "--active=false");
        Assert.Contains("Selected: Mesh_-3 (selection: Mesh_-3; SelectionState: Mesh_-3)", text);
        // The inspector reports the selected object before the rename and the hide.
        Assert.Contains("Inspector: name 'Mesh_-3', active True", text);
        Assert.Contains("Renamed: object is now 'Column_A'", text);
        Assert.Contains("Active: False (activeSelf False)", text);
    }

    [Fact]
    public void TheEnvironmentPanelSetsTheSkysTimeTheCityAndTheWeather()
    {
        // City 3 is reported as Lhasa, with its latitude and longitude.
        string text = Run("--time=18:30", "--rain=0.8", "--snow=0.2", "--city=3");
        Assert.Contains("City preset: Lhasa", text);
        Assert.Contains("Environment after: sky time 2000-01-01 18:30, lat 29.65 lon 91.08, rain 0.8 (rain VFX True, rate 8060, lens drops True), snow 0.2 (snow VFX True, rate 1840)", text);
    }

    [Fact]
    public void TheSimulateSdksCallsReachTheHost()
    {
        string text = Run("--sdk-rain=0.4", "--sdk-snow=0.05");
        Assert.Contains("Host: SetRainStrength 0.4", text);
        Assert.Contains("Host: SetSnowStrength 0.05", text);
    }

    [Fact]
    public void PlacingTheLibrarysCraneBuildsASelectableSceneObjectAndInstancesItOnTheGpuPastTheThreshold()
    {
        // Seven cranes are placed and the last one is selected.
        string text = Run("--place=7", "--animate", "--select=FlatTowerCrane_GPUIRender_7");
        Assert.Contains("Library: 1 categories, catalogs Materials, Concrete; materials Concrete C30", text);
        // From x 0 to x 90 across seven cranes there are six gaps of 15 m.
        Assert.Contains("Placed 7: FlatTowerCrane_GPUIRender_1 at (0.0, 0.0, 40.0)", text);
        Assert.Contains("FlatTowerCrane_GPUIRender_7 at (90.0, 0.0, 40.0)", text);
        Assert.Contains("GPU prototype 'FlatTowerCrane': 7 instances, max distance 2000", text);
        // 40 m over 10 columns is 4 m each; 30 m over 6 elements is 5 m each.
        Assert.Contains("Crane: 10 columns (40 m high), jib of 6 elements (30 m)", text);
        Assert.Matches(@"upper part turned to [0-9.]+ deg.*playing True", text);
        // With --animate, the upper part has turned away from 0.
        Assert.DoesNotMatch(@"upper part turned to 0 deg", text);
        Assert.Contains("Selected: FlatTowerCrane_GPUIRender_7", text);
        // A jib asked shorter than the least (two elements) is built at the least.
        var crane = Object.FindObjectOfType<WelmeTor.UnityApp.Simulation.FlatTowerCrane>();
        // 4 is below the least of two elements.
        crane.aimLongExpected = 4;
        crane.GenerateOrUpdate();
        Assert.Equal(2, crane.upperMainComponent.elements.Count);
    }

    [Fact]
    public void AVideoPathTakesANodeAtEachCameraPoseAndPlaysAlongItsSpline()
    {
        string text = Run("--video-path=2", "--video-duration=1");
        Assert.Contains("Nodes: (0.0, 10.0, -30.0) (320x180 shot); (20.0, 15.0, -20.0) (320x180 shot)", text);
        // Two control points, from (0, 10, -30) to (20, 15, -20): sqrt(20² + 5² + 10²) = sqrt(525)
        // ≈ 22.9 m.
        Assert.Contains("Camera path: 2 control points, 22.9 m long; tree shows 2 nodes", text);
        // The file's path is taken from the run's own output.
        string saved = System.Text.RegularExpressions.Regex.Match(text, "saved (.*videos.json)").Groups[1].Value;
        var paths = Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(saved));
        // One saved path, holding both nodes.
        Assert.Equal(2, Assert.Single(paths)["Nodes"].Count());
        Assert.Contains("Played 1 s: camera at", text);
    }

    [Fact]
    public void DeletingAVideoNodeRemovesThatNodeFromThePathAndFromTheTree()
    {
        Run("--video-path=2", "--video-duration=1");
        var path = Object.FindObjectOfType<WelmeTor.UnityApp.Simulation.PanelContent_VideoPath>(true);
        // Pressing remove on a row other than the selected one shows that the row deletes its own
        // node, not the selection.
        var nodes = path.CurrentData.Nodes.ToArray();
        // The user presses delete on the first node's row (the selected row, if any, is another).
        Assert.NotEqual(nodes[0], path.treeView.SelectedItem);
        ((WelmeTor.UnityApp.Simulation.TreeViewItem_VideoNode)path.treeView.GetItemContainer(nodes[0])).remove.onClick.Invoke();
        // Both the path's data and the tree are left with only the second node.
        Assert.Equal(new[] { nodes[1] }, path.CurrentData.Nodes);
        Assert.Equal(new object[] { nodes[1] }, path.treeView.Items.Cast<object>());
    }

    [Fact]
    public void TheExportsWriteTheQuickShotTheViewportsAndTheVideosFramesIntoFiles()
    {
        string text = Run("--video-path=2", "--video-duration=0.3", "--quick-shot", "--export-viewports", "--export-video");
        string exports = Path.Combine(folder, "Exports");
        // One quick shot.
        Assert.Single(Directory.GetFiles(exports, "*.jpg"));
        Assert.Equal(new[] { "Aerial.jpg", "North.jpg" }, Directory.GetFiles(Path.Combine(exports, "Viewports")).Select(Path.GetFileName).OrderBy(n => n));
        Assert.Contains("Camera left at (0.0, 120.0, 0.0)", text);
        Assert.Contains("Captured 18 frames at 60 fps, HD_1280x720", text); // 0.3 s at 60 fps
        // One PNG per captured frame.
        Assert.Equal(18, Directory.GetFiles(Path.Combine(exports, "Video"), "walkthrough_*.png").Length);
        Assert.Contains("Message shown: 'Export Video: Complete' (visible)", text);
    }

    [Fact]
    public void ThePreviewMakersDropdownsSetItsSkyAndTheObjectsAngle()
    {
        Assert.Contains("Preview: sky 'Overcast' (Overcast), object turned (26.0, 135.0, -24.0)", Run("--preview=1,0"));
    }

    [Fact]
    public void TheTopBarsToggleSlidesItOutOfView()
    {
        Assert.Contains("Top bar moved from y 0 to 80", Run("--top-bar=hide"));
    }

    [Fact]
    public void VeldeVoModeTurnsTheSceneInputToTheVeldeVoCameraAndSaveWritesTheProject()
    {
        string text = Run("--veldevo-mode", "--save-project");
        Assert.Contains("Before: free LeftMouse, orbit RightMouse, up E, can select True, grid True", text);
        Assert.Contains("After:  free LeftMouse, orbit LeftMouse, up Q, can select False, grid False", text);
        string saved = Directory.GetFiles(Path.Combine(folder, "Exports"), "*.vrc").Single();
        // The saved project's header names BridgeVeldeVo within its first 40 characters.
        using (var reader = new BinaryReader(File.OpenRead(saved))) Assert.Contains("BridgeVeldeVo", new string(reader.ReadChars(40)));
    }
}
