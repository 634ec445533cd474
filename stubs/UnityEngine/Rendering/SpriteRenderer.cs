// Stand-in for UnityEngine.SpriteRenderer: draws a sprite (nothing is drawn here).
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
