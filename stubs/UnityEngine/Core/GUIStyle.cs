// Stand-in for UnityEngine.GUIStyle: the look of an IMGUI element. CalcSize measures a text in a fixed-width font
// (fontSize / 2 per character, one line per line break), plus the padding.
namespace UnityEngine
{
    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset border { get; set; } = new RectOffset();
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public bool stretchWidth { get; set; }
        public int fontSize { get; set; } = 12;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = other.normal;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            fontSize = other.fontSize;
        }

        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content.text ?? "").Split('\n');
            int longest = 0;
            foreach (string line in lines) if (line.Length > longest) longest = line.Length;
            return new Vector2(longest * fontSize / 2f + padding.left + padding.right, lines.Length * (fontSize + 2) + padding.top + padding.bottom);
        }
    }
}
