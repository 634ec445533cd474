// Stand-in for HDRP's HDUtils: full-screen draws and blits. No image is drawn; the draws are recorded on the
// destination's RenderTexture so that a caller sees which material and source filled it.
namespace UnityEngine.Rendering.HighDefinition
{
    public static class HDUtils
    {
        public static void DrawFullScreen(CommandBuffer commandBuffer, Material material, RTHandle colorBuffer, MaterialPropertyBlock properties = null, int shaderPassId = 0)
        {
            // properties and shaderPassId are ignored here, where HDRP draws with them.
            if (colorBuffer != null) colorBuffer.rt.name = (colorBuffer.name ?? "") + " <- " + (material != null ? material.shader?.name : "null");
        }

        public static void BlitCameraTexture(CommandBuffer cmd, RTHandle source, RTHandle destination)
        {
            if (destination != null) destination.rt.name = destination.name + " <- " + source?.name;
        }
    }
}
