// Stand-in for UnityEngine.GUIStyleState: the look of an IMGUI element in one state.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }
}
