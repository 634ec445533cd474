// Stand-in for Real World Terrain's kind of result (absent from the repository): Unity terrains or meshes. The
// container's file names the terrain result "collider" (it ray-casts the terrain's collider): the same value.
namespace SylaRa.RealWorldTerrain
{
    public enum TerrainResultType
    {
        Terrain,
        mesh,
        collider = Terrain
    }
}
