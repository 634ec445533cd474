// Stand-in for HDRP's VisualEnvironment volume component (which sky is drawn).
namespace UnityEngine.Rendering.HighDefinition
{
    public class VisualEnvironment : VolumeComponent
    {
        public VolumeParameter<int> skyType = new VolumeParameter<int>(0);
    }
}
