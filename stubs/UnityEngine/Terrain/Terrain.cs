// Stand-in for UnityEngine.Terrain: the component that places a TerrainData in the scene (the stand-in draws nothing).
namespace UnityEngine
{
    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public float detailObjectDistance { get; set; } = 80f;
        public float detailObjectDensity { get; set; } = 1f;

        public Vector3 GetPosition() => transform.position;

        /// <summary>The terrain's height (world units above its position) under a world point.</summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            Vector3 local = worldPosition - GetPosition();
            Vector3 size = terrainData.size;
            float u = Mathf.Clamp01(size.x > 0 ? local.x / size.x : 0f), v = Mathf.Clamp01(size.z > 0 ? local.z / size.z : 0f);
            int r = terrainData.heightmapResolution - 1;
            return terrainData.GetHeights(Mathf.RoundToInt(u * r), Mathf.RoundToInt(v * r), 1, 1)[0, 0] * size.y;
        }
    }
}
