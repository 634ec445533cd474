// Stand-in for SRP core's ClampedFloatParameter: a float volume parameter held within [min, max].
namespace UnityEngine.Rendering
{
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(Mathf.Clamp(value, min, max), overrideState) { this.min = min; this.max = max; }

        public float min;
        public float max;
    }
}
