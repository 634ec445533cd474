// Stand-in for UnityEngine.TextMesh: 3D text's string and colour (no glyphs are drawn).
namespace UnityEngine
{
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public float characterSize { get; set; } = 1f;
        public int fontSize { get; set; }
    }
}
