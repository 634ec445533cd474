// Stand-in for HDRP's CustomPostProcessInjectionPoint: where in the frame a custom post-process runs.
namespace UnityEngine.Rendering.HighDefinition
{
    public enum CustomPostProcessInjectionPoint { AfterOpaqueAndSky = 0, BeforeTAA = 3, BeforePostProcess = 1, AfterPostProcess = 2 }
}
