// Stand-in for SRP core's FloatParameter: a float with the range an editor may offer (min, max).
namespace UnityEngine.Rendering
{
    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, float min = float.MinValue, float max = float.MaxValue) : base(value) { this.min = min; this.max = max; }

        public float min;
        public float max;

        public new void Override(float x) => base.Override(Mathf.Clamp(x, min, max));
    }
}
