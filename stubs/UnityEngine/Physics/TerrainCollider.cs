// Stand-in for UnityEngine.TerrainCollider: the collider of a terrain.
namespace UnityEngine
{
    public class TerrainCollider : Collider
    {
        public TerrainData terrainData { get; set; }
    }
}
