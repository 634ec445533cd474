// Stand-in for HDRP's LitShaderMode.
namespace UnityEngine.Rendering.HighDefinition
{
    public enum LitShaderMode
    {
        Forward,
        Deferred,
    }
}
