// Stand-in for UnityEngine.Time: game time advances once a frame by the real time elapsed
// (or by 1/captureFramerate when that is set, as in the engine).
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static double s_LastFrameRealtime;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeSinceLevelLoad => time;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => time;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static int captureFramerate { get; set; }
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
        public static float smoothDeltaTime => deltaTime;

        internal static void AdvanceFrame()
        {
            var now = s_Clock.Elapsed.TotalSeconds;
            var elapsed = captureFramerate > 0 ? 1.0 / captureFramerate : now - s_LastFrameRealtime;
            if (elapsed > 1.0 / 3) elapsed = 1.0 / 3;
            s_LastFrameRealtime = now;
            frameCount++;
            unscaledDeltaTime = (float)elapsed;
            unscaledTime += unscaledDeltaTime;
            deltaTime = unscaledDeltaTime * timeScale;
            time += deltaTime;
        }
    }
}
