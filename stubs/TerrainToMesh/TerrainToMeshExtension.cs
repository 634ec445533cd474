// Stand-in for Terrain To Mesh's entry point: terrainData.TerrainToMesh() gives the exporter of that terrain.
using UnityEngine;

namespace AmazingAssets.TerrainToMesh
{
    public static class TerrainToMeshExtension
    {
        public static TerrainToMeshExporter TerrainToMesh(this TerrainData terrainData) => new TerrainToMeshExporter(terrainData);
    }
}
