// Stand-in for UnityEngine.GUI (IMGUI): nothing is drawn. Labels are recorded (GUI.labels); a button reports a press
// once when the player has asked for it by its text (GUI.Press), as a user's click would.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        private static readonly List<string> s_Pressed = new List<string>();

        /// <summary>The texts of the labels drawn in the last OnGUI calls.</summary>
        public static readonly List<string> labels = new List<string>();

        public static GUISkin skin { get; set; } = new GUISkin();

        /// <summary>Asks for the button with this text to be pressed in the next OnGUI call that draws it.</summary>
        public static void Press(string text) => s_Pressed.Add(text);

        internal static bool TakePress(string text) => s_Pressed.Remove(text);

        public static bool Button(Rect position, string text) => TakePress(text);
        public static bool Button(Rect position, string text, GUIStyle style) => TakePress(text);
        public static bool RepeatButton(Rect position, string text) => TakePress(text);
        public static bool RepeatButton(Rect position, string text, GUIStyle style) => TakePress(text);
        public static void Label(Rect position, string text) => labels.Add(text);
        public static void Label(Rect position, string text, GUIStyle style) => labels.Add(text);
    }
}
