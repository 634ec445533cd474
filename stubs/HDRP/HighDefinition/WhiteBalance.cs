// Stand-in for HDRP's WhiteBalance volume component.
namespace UnityEngine.Rendering.HighDefinition
{
    public class WhiteBalance : VolumeComponent
    {
        public FloatParameter temperature = new FloatParameter(0f, -100f, 100f);
    }
}
