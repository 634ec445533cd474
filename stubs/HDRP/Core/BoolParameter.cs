// Stand-in for SRP core's BoolParameter: a bool volume parameter.
namespace UnityEngine.Rendering
{
    public class BoolParameter : VolumeParameter<bool>
    {
        public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { }
    }
}
