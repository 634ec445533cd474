using System;
using System.Globalization;
using System.Linq;
using BrisaFen.Rendering.Nature;
using UnityEngine;
using TerrainData = UnityEngine.TerrainData;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// 018 the nature renderer: a 128 x 128 m terrain with two detail layers (grass clumps placed by their
    /// TerrainDetailSettings, on a checkerboard of 16 m squares; grass from a texture, two blades a texel in a circle), a NatureRenderer
    /// on it and a main camera above. The renderer streams the grid's cells; each frame's camera pre-cull renders them.
    /// Once instances are drawn, the part clears the clumps of one quarter and calls Refresh, then Restart, then
    /// SetFloatingOrigin (--origin=X,Z), printing the draw calls after each.
    /// </summary>
    public class NatureRendererPart : IPart
    {
        public const int DetailResolution = 128;

        private NatureRenderer _renderer;
        private Terrain _terrain;
        private Vector2 _origin;
        private int _step;
        private int _lastInstances = -1;
        private int _stableFrames;

        // A built cell reaches the draws some frames later: the render threads prepare it for the next frame, and that
        // frame's draws are read in the update after it. Under load that takes more than a few frames.
        private const int SettleFrames = 10;

        public string Name => "NatureRenderer";

        public void Start(string[] args)
        {
            var origin = (Program.Arg(args, "--origin") ?? "512,256").Split(',');
            _origin = new Vector2(float.Parse(origin[0], CultureInfo.InvariantCulture), float.Parse(origin[1], CultureInfo.InvariantCulture));
            _renderer = CreateScene(out _terrain, out _);
            var grid = _renderer.Grid;
            Console.WriteLine("Nature Renderer: {0} x {1} cells of {2} m, {3} detail layers ({4})", grid.Cells.GetLength(0), grid.Cells.GetLength(1),
                grid.Cells[0, 0].LocalBounds.Width, _renderer.TerrainData.DetailPrototypes.Length, string.Join(", ", _renderer.TerrainData.DetailPrototypes.Select(p => p.Name)));
        }

        public bool Update(int frame)
        {
            var instances = Graphics.Draws.Sum(d => d.Matrices?.Length ?? 0);
            _stableFrames = instances > 0 && instances == _lastInstances && _renderer.GetPendingBuildTaskCount() == 0 ? _stableFrames + 1 : 0;
            _lastInstances = instances;
            if (_stableFrames == SettleFrames)
            {
                Print(frame);
                switch (_step++)
                {
                    case 0:
                        var none = new int[DetailResolution / 2, DetailResolution / 2];
                        _terrain.terrainData.SetDetailLayer(0, 0, 0, none);
                        Console.WriteLine("Cleared the clumps of the quarter (0, 0)-(64, 64) m; Refresh(DetailLayers)");
                        _renderer.Refresh(NatureRenderer.RefreshFlags.DetailLayers);
                        break;
                    case 1:
                        Console.WriteLine("Restart()");
                        _renderer.Restart();
                        break;
                    case 2:
                        Console.WriteLine("SetFloatingOrigin({0}, {1})", _origin.x, _origin.y);
                        NatureRenderer.SetFloatingOrigin(_origin.x, _origin.y);
                        break;
                    default:
                        return true;
                }
                _lastInstances = -1;
                _stableFrames = 0;
            }
            Graphics.ClearDraws();
            return false;
        }

        private void Print(int frame)
        {
            var draws = Graphics.Draws;
            Console.WriteLine("Frame {0}: {1} draw calls, {2} instances", frame, draws.Count, draws.Sum(d => d.Matrices.Length));
            foreach (var prototype in _renderer.TerrainData.DetailPrototypes)
            {
                var mesh = prototype.Lods[0].Meshes[0].GetProperty<MeshData>().Mesh;
                var mine = draws.Where(d => d.Mesh == mesh).ToList();
                var offset = mine.Select(d => d.Properties.GetVector("_FloatingOriginOffset_Color")).FirstOrDefault();
                Console.WriteLine("  '{0}': {1} draw calls, {2} instances, floating origin offset ({3}, {4})", prototype.Name, mine.Count,
                    mine.Sum(d => d.Matrices.Length), offset.x, offset.y);
            }
            Console.WriteLine("  renderer: {0}", _renderer[Camera.main]?.Diagnostics);
        }

        /// <summary>A detail prefab: a quad mesh with its material and the TerrainDetailSettings that places it.</summary>
        private static GameObject Prefab(string name)
        {
            var prefab = GameObject.CreatePrimitive(PrimitiveType.Quad);
            prefab.name = name;
            prefab.GetComponent<MeshFilter>().sharedMesh.name = name;
            prefab.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Nature Shaders/Grass")) { name = name };
            prefab.AddComponent<TerrainDetailSettings>();
            return prefab;
        }

        /// <summary>The part's scene: the terrain with its detail layers, the NatureRenderer on it, the main camera.</summary>
        public static NatureRenderer CreateScene(out Terrain terrain, out Camera camera)
        {
            var data = new TerrainData { heightmapResolution = 65, size = new Vector3(128, 20, 128) };
            var heights = new float[65, 65];
            for (var y = 0; y < 65; y++)
                for (var x = 0; x < 65; x++)
                    heights[y, x] = 0.25f + 0.25f * Mathf.Sin(x * 0.1f) * Mathf.Cos(y * 0.1f);
            data.SetHeights(0, 0, heights);
            data.SetDetailResolution(DetailResolution, 16);

            data.detailPrototypes = new[]
            {
                new DetailPrototype { prototype = Prefab("Grass Clump"), usePrototypeMesh = true, minWidth = 0.5f, maxWidth = 1f, minHeight = 0.5f, maxHeight = 1f },
                new DetailPrototype { prototypeTexture = new Texture2D(8, 8) { name = "Grass" } }
            };
            var clumps = new int[DetailResolution, DetailResolution];
            var blades = new int[DetailResolution, DetailResolution];
            for (var y = 0; y < DetailResolution; y++)
            {
                for (var x = 0; x < DetailResolution; x++)
                {
                    clumps[y, x] = (x / 16 + y / 16) % 2 == 0 ? 1 : 0;
                    blades[y, x] = (x - 64) * (x - 64) + (y - 64) * (y - 64) < 40 * 40 ? 2 : 0;
                }
            }
            data.SetDetailLayer(0, 0, 0, clumps);
            data.SetDetailLayer(0, 0, 1, blades);

            var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            camera = cameraObject.AddComponent<Camera>();
            cameraObject.transform.position = new Vector3(64, 120, 64);
            cameraObject.transform.rotation = Quaternion.Euler(90, 0, 0);

            var terrainObject = new GameObject("Terrain");
            terrain = terrainObject.AddComponent<Terrain>();
            terrain.terrainData = data;
            terrain.detailObjectDistance = 150;
            return terrainObject.AddComponent<NatureRenderer>();
        }
    }
}
