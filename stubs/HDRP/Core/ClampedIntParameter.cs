// Stand-in for SRP core's ClampedIntParameter: an int volume parameter held within [min, max].
namespace UnityEngine.Rendering
{
    public class ClampedIntParameter : VolumeParameter<int>
    {
        public ClampedIntParameter(int value, int min, int max, bool overrideState = false) : base(Mathf.Clamp(value, min, max), overrideState) { this.min = min; this.max = max; }

        public int min;
        public int max;
    }
}
