// Stand-in for SRP core's VolumeParameter<T>: a value of a volume component with its override state.
namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public VolumeParameter() { }
        public VolumeParameter(T value, bool overrideState = false) { this.value = value; this.overrideState = overrideState; }

        public T value;
        public bool overrideState;

        public void Override(T x) { overrideState = true; value = x; }
    }
}
