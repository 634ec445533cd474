// Stand-in for UnityEngine.GUILayout (IMGUI): as GUI, with automatic layout (none is computed).
namespace UnityEngine
{
    public static class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.TakePress(text);
        public static void Label(string text, params GUILayoutOption[] options) => GUI.labels.Add(text);
        public static string TextField(string text, params GUILayoutOption[] options) => text;
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
    }
}
