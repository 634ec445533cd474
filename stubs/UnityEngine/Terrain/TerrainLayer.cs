// Stand-in for UnityEngine.TerrainLayer: a terrain texture layer.
namespace UnityEngine
{
    public class TerrainLayer : Object
    {
        public Texture2D diffuseTexture { get; set; }
        public Vector2 tileSize { get; set; } = new Vector2(15, 15);
    }
}
