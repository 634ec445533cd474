using System;
using System.IO;
using System.Linq;
using BrisaFen.Rendering.Nature;
using UnityEngine;
using UnityPlayer.Parts;
using Xunit;
using Object = UnityEngine.Object;

namespace BrisaFen.Rendering.Nature.Tests
{
    /// <summary>The NatureRenderer part's scene, run frame by frame by the player loop (one scene at a time).</summary>
    public class NatureRendererTests : IDisposable
    {
        private readonly NatureRenderer _renderer;
        private readonly Terrain _terrain;
        private readonly Camera _camera;

        public NatureRendererTests()
        {
            PlayerLoop.Initialize();
            _renderer = NatureRendererPart.CreateScene(out _terrain, out _camera);
        }

        public void Dispose()
        {
            foreach (var t in Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null)) Object.DestroyImmediate(t.gameObject);
            Graphics.ClearDraws();
        }

        // A built cell reaches the draws some frames later (the render threads prepare it for the next frame).
        private const int SettleFrames = 10;

        /// <summary>Runs frames until the builds are done and the same draws came SettleFrames frames running; returns the last frame's draws.</summary>
        private Graphics.DrawCall[] RunUntilSettled()
        {
            int last = -1, stable = 0;
            for (var frame = 0; frame < 2000 && stable < SettleFrames; frame++)
            {
                Graphics.ClearDraws();
                PlayerLoop.RunFrame();
                var instances = Graphics.Draws.Sum(d => d.Matrices.Length);
                stable = instances > 0 && instances == last && _renderer.GetPendingBuildTaskCount() == 0 ? stable + 1 : 0;
                last = instances;
                System.Threading.Thread.Sleep(1);
            }
            Assert.Equal(SettleFrames, stable);
            return Graphics.Draws.ToArray();
        }

        private Vector3[] Positions(Graphics.DrawCall[] draws, int layer)
        {
            var mesh = _renderer.TerrainData.DetailPrototypes[layer].Lods[0].Meshes[0].GetProperty<MeshData>().Mesh;
            return draws.Where(d => d.Mesh == mesh).SelectMany(d => d.Matrices).Select(m => (Vector3)m.GetColumn(3)).ToArray();
        }

        [Fact]
        public void OnEnableBuildsTheGridAndStreamsTheCellsNearTheCamera()
        {
            Assert.True(_renderer.IsInitialized);
            Assert.Equal(new[] { 4, 4 }, new[] { _renderer.Grid.Cells.GetLength(0), _renderer.Grid.Cells.GetLength(1) });
            Assert.Equal(new TerrainRect(96, 32, 32, 32).ToString(), _renderer.Grid.Cells[3, 1].LocalBounds.ToString());

            // Details drawn up to 20 m; cells streamed in up to 70 m, out beyond 120 m.
            _terrain.detailObjectDistance = 20;
            _camera.transform.position = new Vector3(16, 10, 16);
            var near = Positions(RunUntilSettled(), 0);
            Assert.NotEmpty(near);
            Assert.All(near, p => Assert.True(new Vector2(p.x - 16, p.z - 16).magnitude < 50));

            // The far corner's cells are streamed in when the camera gets there.
            _camera.transform.position = new Vector3(112, 10, 112);
            var far = Positions(RunUntilSettled(), 0);
            Assert.NotEmpty(far);
            Assert.All(far, p => Assert.True(new Vector2(p.x - 112, p.z - 112).magnitude < 50));
        }

        [Fact]
        public void PreCullDrawsTheInstancesThatTheDensityMapAsksFor()
        {
            var draws = RunUntilSettled();
            Assert.All(draws, d => Assert.True(d.Matrices.Length <= 1023 && d.Material.enableInstancing && d.Camera == _camera));
            var data = _terrain.terrainData;
            for (var layer = 0; layer < 2; layer++)
            {
                var density = data.GetDetailLayer(0, 0, NatureRendererPart.DetailResolution, NatureRendererPart.DetailResolution, layer);
                var positions = Positions(draws, layer);
                Assert.Equal(density.Cast<int>().Sum(), positions.Length);
                foreach (var p in positions)
                {
                    // 1 m texels: each instance stands in a texel that asks for it, on the ground.
                    Assert.True(density[(int)p.z, (int)p.x] > 0, string.Format("layer {0}: an instance at {1} on a texel of density 0", layer, p));
                    Assert.InRange(p.y, data.GetHeight((int)(p.x / 2), (int)(p.z / 2)) - 1.5f, data.GetHeight((int)(p.x / 2), (int)(p.z / 2)) + 1.5f);
                }
            }
        }

        [Fact]
        public void ThePlayerRefreshesRestartsAndMovesTheFloatingOrigin()
        {
            Dispose(); // the player makes its own scene
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            int exit;
            try { exit = UnityPlayer.Program.Main(new[] { "--part=NatureRenderer", "--frames=2000", "--origin=512,256" }); }
            finally
            {
                Console.SetOut(console);
                NatureRenderer.SetFloatingOrigin(0, 0);
            }
            var lines = output.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("'Grass Clump'")).ToArray();
            Assert.Equal(0, exit);
            Assert.Equal(4, lines.Length);
            Assert.Contains("8192 instances, floating origin offset (0, 0)", lines[0]); // before
            Assert.Contains("6144 instances, floating origin offset (0, 0)", lines[1]); // a quarter cleared, refreshed
            Assert.Contains("6144 instances, floating origin offset (0, 0)", lines[2]); // restarted
            Assert.Contains("6144 instances, floating origin offset (256, 256)", lines[3]); // the origin moved
        }

        [Fact]
        public void EditsAndMovesReachTheDraws()
        {
            RunUntilSettled();
            // two texels side by side, one each side of the cell border at x 32 m: both cells are rebuilt
            _terrain.terrainData.SetDetailLayer(31, 0, 0, new[,] { { 3, 3 } });
            _renderer.Refresh(NatureRenderer.RefreshFlags.DetailLayers);
            var before = Positions(RunUntilSettled(), 0);
            Assert.Equal(6, before.Count(p => p.z < 1 && p.x >= 31 && p.x < 33));

            // the terrain moved: the instances follow it once the renderers take them again
            _terrain.transform.position = new Vector3(10, 0, 0);
            RunUntilSettled();
            _renderer.Refresh(NatureRenderer.RefreshFlags.Renderers);
            var after = Positions(RunUntilSettled(), 0);
            for (var i = 0; i < 10 && after.Min(p => p.x) < 10; i++) after = Positions(RunUntilSettled(), 0); // the render thread takes them in a later frame
            Assert.Equal(before.Select(p => p.x + 10).OrderBy(x => x), after.Select(p => p.x).OrderBy(x => x));
        }

        [Fact]
        public void ANewNoiseSpreadRebuildsTheCells()
        {
            RunUntilSettled();
            var prototypes = _terrain.terrainData.detailPrototypes;
            prototypes[0].noiseSpread *= 2; // the instances' colours change: the cells are built again
            _terrain.terrainData.detailPrototypes = prototypes;
            _renderer.Refresh(NatureRenderer.RefreshFlags.Prototypes);
            var pending = 0;
            for (var frame = 0; frame < 30 && pending == 0; frame++)
            {
                PlayerLoop.RunFrame();
                pending = _renderer.GetPendingBuildTaskCount();
            }
            Assert.NotEqual(0, pending);
        }

        [Fact]
        public void ADelayedRefreshDoesNotRepeatTheOneBefore()
        {
            RunUntilSettled();
            _renderer.OnTerrainChanged(TerrainChangedFlags.Holes); // a delayed rebuild of all
            RunUntilSettled();
            _renderer.OnTerrainChanged(TerrainChangedFlags.RemoveDirtyDetailsImmediately); // nothing changed: nothing to build
            for (var frame = 0; frame < 30; frame++)
            {
                PlayerLoop.RunFrame();
                Assert.Equal(0, _renderer.GetPendingBuildTaskCount());
            }
        }
    }
}
