using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// The terrain that the renderer places details on: its placement, sizes, heights, detail layers and alphamaps.
    /// </summary>
    public interface ITerrainData
    {
        int Layer { get; }
        Vector3 Position { get; }
        float DetailObjectDensity { get; }
        Bounds LocalBounds { get; }
        Vector3 Size { get; }
        Vector3 HeightmapScale { get; }
        int HeightmapResolution { get; }
        int DetailHeight { get; }
        int DetailWidth { get; }
        int DetailResolution { get; }
        int AlphamapResolution { get; }
        int AlphamapCount { get; }
        DetailPrototype[] DetailPrototypes { get; }

        float[,] GetHeights();
        float[,] GetHeights(int x, int y, int width, int height);
        int[,] GetDetailLayer(int layer);
        int[,] GetDetailLayer(int layer, int x, int y, int width, int height);
        int[] GetSupportedLayers(int x, int y, int width, int height);
        float[,,] GetAlphamaps();
        float[,,] GetAlphamaps(int x, int y, int width, int height);
        Texture2D GetAlphamapTexture(int index);
    }
}
