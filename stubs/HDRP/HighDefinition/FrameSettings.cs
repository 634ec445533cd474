// Stand-in for HDRP's FrameSettings.
namespace UnityEngine.Rendering.HighDefinition
{
    public class FrameSettings
    {
        public LitShaderMode litShaderMode;
    }
}
