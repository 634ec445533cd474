// Stand-in for UnityEngine.SpriteRenderer: draws a sprite.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
    }
}
