// Stand-in for HDRP's GlobalIllumination (screen space) volume component.
namespace UnityEngine.Rendering.HighDefinition
{
    public class GlobalIllumination : VolumeComponent
    {
        public VolumeParameter<bool> enable = new VolumeParameter<bool>(false);
        public VolumeParameter<int> quality = new VolumeParameter<int>(1);
        public VolumeParameter<RayCastingMode> tracing = new VolumeParameter<RayCastingMode>(RayCastingMode.RayMarching);
    }
}
