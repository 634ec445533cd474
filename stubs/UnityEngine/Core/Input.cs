// Stand-in for UnityEngine.Input: the player here has no keyboard, mouse buttons, touch screen, gyroscope or location
// device, so no key or button is ever pressed, there are no touches and the location service never runs; the pointer
// position is the one that the player sets, and so are its clicks and keys (PressMouseButton, HoldKey).
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        public static bool touchSupported => false;
        public static LocationService location { get; } = new LocationService();
        public static Gyroscope gyro { get; } = new Gyroscope();

        public static bool GetKeyDown(KeyCode key) => s_Held.TryGetValue(key, out var frames) && frames.from == Time.frameCount;
        public static bool GetKey(KeyCode key) => s_Held.TryGetValue(key, out var frames) && frames.from <= Time.frameCount && Time.frameCount < frames.to;
        public static bool GetKeyUp(KeyCode key) => s_Held.TryGetValue(key, out var frames) && frames.to == Time.frameCount;
        public static bool GetMouseButton(int button) => s_Pressed.TryGetValue(button, out var frames) && frames.from <= Time.frameCount && Time.frameCount < frames.to;
        public static bool GetMouseButtonDown(int button) => s_Pressed.TryGetValue(button, out var frames) && frames.from == Time.frameCount;
        public static bool GetMouseButtonUp(int button) => s_Pressed.TryGetValue(button, out var frames) && frames.to == Time.frameCount;
        public static float GetAxis(string axisName) => 0;

        // The player's clicks: a mouse button that the player presses is down (and held) in the next frame and up in
        // the one after; one that the player holds (a drag) is down from the next frame for that many frames, then up.
        private static readonly System.Collections.Generic.Dictionary<int, (int from, int to)> s_Pressed = new System.Collections.Generic.Dictionary<int, (int from, int to)>();
        public static void PressMouseButton(int button) => HoldMouseButton(button, 1);
        public static void HoldMouseButton(int button, int frames) => s_Pressed[button] = (Time.frameCount + 1, Time.frameCount + 1 + frames);

        // The player's keys: a key that the player holds is down from the next frame for that many frames, then up.
        private static readonly System.Collections.Generic.Dictionary<KeyCode, (int from, int to)> s_Held = new System.Collections.Generic.Dictionary<KeyCode, (int from, int to)>();
        public static void HoldKey(KeyCode key, int frames) => s_Held[key] = (Time.frameCount + 1, Time.frameCount + 1 + frames);
    }
}
