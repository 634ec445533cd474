// Stand-in for UnityEngine.Profiling.Profiler: samples are counted per thread (the stand-in has no profiler window).
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        [System.ThreadStatic] private static int s_Depth;

        public static bool enabled { get; set; }

        public static void BeginSample(string name) => s_Depth++;

        public static void EndSample() => s_Depth--;
    }
}
