// Stand-in for HDRP's HDAdditionalCameraData: the camera's antialiasing and frame settings.
namespace UnityEngine.Rendering.HighDefinition
{
    public class HDAdditionalCameraData : MonoBehaviour
    {
        public enum AntialiasingMode
        {
            None,
            FastApproximateAntialiasing,
            TemporalAntialiasing,
            SubpixelMorphologicalAntiAliasing,
        }

        public AntialiasingMode antialiasing;
        public bool allowDeepLearningSuperSampling;
        public FrameSettings renderingPathCustomFrameSettings = new FrameSettings();
    }
}
