// Stand-in for UnityEngine.GUIContent: the text of an IMGUI element.
namespace UnityEngine
{
    public class GUIContent
    {
        public string text { get; set; }

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
    }
}
