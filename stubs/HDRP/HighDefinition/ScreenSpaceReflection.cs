// Stand-in for HDRP's ScreenSpaceReflection volume component.
namespace UnityEngine.Rendering.HighDefinition
{
    public class ScreenSpaceReflection : VolumeComponent
    {
        public VolumeParameter<bool> enabled = new VolumeParameter<bool>(false);
        public VolumeParameter<RayCastingMode> tracing = new VolumeParameter<RayCastingMode>(RayCastingMode.RayMarching);
    }
}
