// Stand-in for UnityEngine.ReflectionProbe: its settings; RenderProbe counts the renders asked for (no cubemap is
// rendered).
namespace UnityEngine
{
    public class ReflectionProbe : Behaviour
    {
        public Vector3 size { get; set; } = new Vector3(10, 10, 10);
        public Vector3 center { get; set; }
        public float intensity { get; set; } = 1f;
        public int resolution { get; set; } = 128;
        public bool boxProjection { get; set; }
        public int renderCount { get; private set; }

        public int RenderProbe() => ++renderCount;
    }
}
