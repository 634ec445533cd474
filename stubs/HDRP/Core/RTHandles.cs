// Stand-in for SRP core's RTHandles: allocates render targets scaled from the reference size (the screen's).
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Rendering
{
    public static class RTHandles
    {
        public static RTHandle Alloc(Vector2 scaleFactor, int slices = 1, DepthBits depthBufferBits = DepthBits.None, GraphicsFormat colorFormat = GraphicsFormat.R8G8B8A8_SRGB,
            FilterMode filterMode = FilterMode.Point, TextureWrapMode wrapMode = TextureWrapMode.Repeat, TextureDimension dimension = TextureDimension.Tex2D,
            bool enableRandomWrite = false, bool useMipMap = false, bool autoGenerateMips = true, bool isShadowMap = false, int anisoLevel = 1, float mipMapBias = 0f,
            MSAASamples msaaSamples = MSAASamples.None, bool bindTextureMS = false, bool useDynamicScale = false, RenderTextureMemoryless memoryless = RenderTextureMemoryless.None,
            string name = "")
        {
            RenderTexture rt = new RenderTexture(Mathf.Max(1, (int)(Screen.width * scaleFactor.x)), Mathf.Max(1, (int)(Screen.height * scaleFactor.y)), (int)depthBufferBits)
            {
                name = name, filterMode = filterMode, wrapMode = wrapMode
            };
            rt.Create();
            return new RTHandle(rt, name);
        }

        public static void Release(RTHandle handle) => handle?.rt.Release();
    }
}
