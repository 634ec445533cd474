// Stand-in for HDRP's ColorAdjustments volume component.
namespace UnityEngine.Rendering.HighDefinition
{
    public class ColorAdjustments : VolumeComponent
    {
        public VolumeParameter<float> postExposure = new VolumeParameter<float>(0f);
        public FloatParameter contrast = new FloatParameter(0f, -100f, 100f);
        public FloatParameter saturation = new FloatParameter(0f, -100f, 100f);
    }
}
