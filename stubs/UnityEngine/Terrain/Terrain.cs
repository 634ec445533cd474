// Stand-in for UnityEngine.Terrain: the component that places a TerrainData in the scene (the stand-in draws nothing).
namespace UnityEngine
{
    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public float detailObjectDistance { get; set; } = 80f;
        public float detailObjectDensity { get; set; } = 1f;

        public Vector3 GetPosition() => transform.position;
    }
}
