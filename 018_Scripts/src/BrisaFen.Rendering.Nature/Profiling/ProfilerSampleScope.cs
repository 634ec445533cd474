using UnityEngine.Profiling;

namespace BrisaFen.Rendering.Nature.Profiling
{
    /// <summary>
    /// Named samples of the engine's profiler: Begin opens one, End closes the last one opened on the thread.
    /// </summary>
    public static class ProfilerSampleScope
    {
        public static void Begin(string name)
        {
            Profiler.BeginSample(name);
        }

        public static void End()
        {
            Profiler.EndSample();
        }
    }
}
