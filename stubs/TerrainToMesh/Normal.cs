// Stand-in for Terrain To Mesh's normal modes: how an exported mesh's normals are made.
namespace AmazingAssets.TerrainToMesh
{
    public enum Normal
    {
        /// <summary>From the differences of the neighbouring heights of the exported grid.</summary>
        CalculateFromHeights,
        /// <summary>From the terrain's heightmap at each vertex (its neighbouring samples).</summary>
        SampledFromHeightmap,
        /// <summary>From the terrain's interpolated heights around each vertex.</summary>
        CalculateFromTerrain,
        /// <summary>From a Sobel filter over the exported grid's heights.</summary>
        RecalculateNormalsSobel,
        /// <summary>All up.</summary>
        Top,
    }
}
