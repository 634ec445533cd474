// Stand-in for UnityEngine.GUISkin: the styles of the IMGUI elements.
namespace UnityEngine
{
    public sealed class GUISkin
    {
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle box { get; set; } = new GUIStyle();
    }
}
