// Stand-in for HDRP's HDRISky volume component.
namespace UnityEngine.Rendering.HighDefinition
{
    public class HDRISky : VolumeComponent
    {
        public VolumeParameter<Texture> hdriSky = new VolumeParameter<Texture>();
    }
}
