// Stand-in for UnityEngine.TerrainData: the heightmap (heights 0..1 of size.y), the detail layers (an instance count per
// texel, one layer per detail prototype) and the alphamaps (a weight per texel, one layer per terrain layer; a new map
// gives the first layer full weight), read and written as the engine does: arrays are [y, x] (row = z).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class TerrainData : Object
    {
        private float[,] m_Heights = new float[33, 33];
        private int[][,] m_DetailLayers = new int[0][,];
        private DetailPrototype[] m_DetailPrototypes = new DetailPrototype[0];
        private int m_DetailResolution = 1024;

        public Vector3 size { get; set; } = new Vector3(1000, 600, 1000);
        public int heightmapResolution
        {
            get => m_Heights.GetLength(0);
            // Unity rounds the resolution to a power of two plus one and clamps it to 33..4097;
            // this stub takes the value as given.
            set => m_Heights = new float[value, value];
        }
        public Vector3 heightmapScale => new Vector3(size.x / (heightmapResolution - 1), size.y, size.z / (heightmapResolution - 1));
        public Bounds bounds => new Bounds(size * 0.5f, size);
        public int detailResolution => m_DetailResolution;
        public int detailResolutionPerPatch { get; private set; } = 32;
        public int detailWidth => m_DetailResolution;
        public int detailHeight => m_DetailResolution;
        private float[,,] m_Alphamaps = Alphamaps(16, 0, null);
        public int alphamapResolution
        {
            get => m_Alphamaps.GetLength(0);
            set => m_Alphamaps = Alphamaps(value, alphamapLayers, null);
        }
        public int alphamapLayers => m_Alphamaps.GetLength(2);

        public DetailPrototype[] detailPrototypes
        {
            get => (DetailPrototype[])m_DetailPrototypes.Clone();
            set
            {
                m_DetailPrototypes = (DetailPrototype[])(value ?? new DetailPrototype[0]).Clone();
                var layers = new int[m_DetailPrototypes.Length][,];
                for (var i = 0; i < layers.Length; i++)
                    layers[i] = i < m_DetailLayers.Length ? m_DetailLayers[i] : new int[m_DetailResolution, m_DetailResolution];
                m_DetailLayers = layers;
            }
        }

        public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
        {
            m_DetailResolution = detailResolution;
            detailResolutionPerPatch = resolutionPerPatch;
            for (var i = 0; i < m_DetailLayers.Length; i++) m_DetailLayers[i] = new int[detailResolution, detailResolution];
        }

        public float[,] GetHeights(int xBase, int yBase, int width, int height) => Copy(m_Heights, xBase, yBase, width, height);

        public void SetHeights(int xBase, int yBase, float[,] heights) => Paste(m_Heights, xBase, yBase, heights);

        public float GetHeight(int x, int y) => m_Heights[y, x] * size.y;
        private TerrainLayer[] m_TerrainLayers = new TerrainLayer[0];
        /// <summary>The layers; setting them gives the alphamaps one layer each, keeping the weights of those there.</summary>
        public TerrainLayer[] terrainLayers
        {
            get => m_TerrainLayers;
            set
            {
                m_TerrainLayers = value ?? new TerrainLayer[0];
                m_Alphamaps = Alphamaps(alphamapResolution, m_TerrainLayers.Length, m_Alphamaps);
            }
        }
        public TreePrototype[] treePrototypes { get; set; } = new TreePrototype[0];
        /// <summary>The trees: positions normalized to the terrain (0..1 on each axis).</summary>
        public TreeInstance[] treeInstances { get; set; } = new TreeInstance[0];

        private bool[,] m_Holes;
        public int holesResolution => heightmapResolution - 1;
        /// <summary>Which heightmap cells are surface (true) or hole (false); [y, x], one less than the heightmap each way.</summary>
        public void SetHoles(int xBase, int yBase, bool[,] holes)
        {
            if (m_Holes == null || m_Holes.GetLength(0) != heightmapResolution - 1)
            {
                m_Holes = new bool[heightmapResolution - 1, heightmapResolution - 1];
                for (var y = 0; y < m_Holes.GetLength(0); y++)
                    for (var x = 0; x < m_Holes.GetLength(1); x++) m_Holes[y, x] = true;
            }
            Paste(m_Holes, xBase, yBase, holes);
        }

        /// <summary>The height at normalized coordinates (0..1), bilinear between the heightmap's samples.</summary>
        public float GetInterpolatedHeight(float x, float y)
        {
            float fx = Mathf.Clamp01(x) * (heightmapResolution - 1), fy = Mathf.Clamp01(y) * (heightmapResolution - 1);
            int x0 = (int)fx, y0 = (int)fy, x1 = Mathf.Min(x0 + 1, heightmapResolution - 1), y1 = Mathf.Min(y0 + 1, heightmapResolution - 1);
            float tx = fx - x0, ty = fy - y0;
            float a = Mathf.Lerp(GetHeight(x0, y0), GetHeight(x1, y0), tx), b = Mathf.Lerp(GetHeight(x0, y1), GetHeight(x1, y1), tx);
            return Mathf.Lerp(a, b, ty);
        }

        public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer) => Copy(m_DetailLayers[layer], xBase, yBase, width, height);

        public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details) => Paste(m_DetailLayers[layer], xBase, yBase, details);

        /// <summary>The layers that have at least one instance in the area.</summary>
        public int[] GetSupportedLayers(int xBase, int yBase, int totalWidth, int totalHeight)
        {
            var result = new List<int>();
            for (var layer = 0; layer < m_DetailLayers.Length; layer++)
            {
                var map = m_DetailLayers[layer];
                var found = false;
                for (var y = Math.Max(0, yBase); y < Math.Min(yBase + totalHeight, m_DetailResolution) && !found; y++)
                    for (var x = Math.Max(0, xBase); x < Math.Min(xBase + totalWidth, m_DetailResolution) && !found; x++)
                        found = map[y, x] > 0;
                if (found) result.Add(layer);
            }
            return result.ToArray();
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            if (x < 0 || y < 0 || x + width > alphamapResolution || y + height > alphamapResolution)
                throw new ArgumentException("Trying to access out-of-bounds terrain data.");
            var maps = new float[height, width, alphamapLayers];
            for (var j = 0; j < height; j++)
                for (var i = 0; i < width; i++)
                    for (var l = 0; l < alphamapLayers; l++)
                        maps[j, i, l] = m_Alphamaps[y + j, x + i, l];
            return maps;
        }

        /// <summary>The control texture of layers 4 * index to 4 * index + 3: their weights in red, green, blue and alpha.</summary>
        public Texture2D GetAlphamapTexture(int index)
        {
            // Unity returns the terrain's own control texture; this stub builds a new texture on
            // each call, so edits to it never reach the alphamaps.
            var resolution = alphamapResolution;
            var pixels = new Color[resolution * resolution];
            for (var y = 0; y < resolution; y++)
                for (var x = 0; x < resolution; x++)
                {
                    float W(int l) => l < alphamapLayers ? m_Alphamaps[y, x, l] : 0f;
                    pixels[y * resolution + x] = new Color(W(4 * index), W(4 * index + 1), W(4 * index + 2), W(4 * index + 3));
                }
            var texture = new Texture2D(resolution, resolution) { name = "SplatAlpha " + index };
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }

        // Alphamaps of the resolution and layer count, holding the old maps' weights (same resolution); a new map gives
        // the first layer full weight.
        private static float[,,] Alphamaps(int resolution, int layers, float[,,] old)
        {
            var maps = new float[resolution, resolution, layers];
            for (var y = 0; y < resolution; y++)
                for (var x = 0; x < resolution; x++)
                    for (var l = 0; l < layers; l++)
                        maps[y, x, l] = old != null && old.GetLength(2) > 0 ? (l < old.GetLength(2) ? old[y, x, l] : 0f) : (l == 0 ? 1f : 0f);
            return maps;
        }

        private static T[,] Copy<T>(T[,] source, int xBase, int yBase, int width, int height)
        {
            if (xBase < 0 || yBase < 0 || xBase + width > source.GetLength(1) || yBase + height > source.GetLength(0))
                throw new ArgumentException("Trying to access out-of-bounds terrain data.");
            var result = new T[height, width];
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                    result[y, x] = source[yBase + y, xBase + x];
            return result;
        }

        /// <summary>
        /// When the block runs off the map, Unity throws ArgumentException before writing anything.
        /// This stub writes cells until the first one out of range throws IndexOutOfRangeException.
        /// </summary>
        private static void Paste<T>(T[,] target, int xBase, int yBase, T[,] values)
        {
            for (var y = 0; y < values.GetLength(0); y++)
                for (var x = 0; x < values.GetLength(1); x++)
                    target[yBase + y, xBase + x] = values[y, x];
        }
    }
}
