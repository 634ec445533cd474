// Stand-in for HDRP's HDShadowSettings volume component.
namespace UnityEngine.Rendering.HighDefinition
{
    public class HDShadowSettings : VolumeComponent
    {
        public VolumeParameter<float> maxShadowDistance = new VolumeParameter<float>(500f);
    }
}
