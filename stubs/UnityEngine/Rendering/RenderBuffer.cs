// Stand-in for UnityEngine.RenderBuffer: a render texture's colour or depth buffer.
namespace UnityEngine
{
    public struct RenderBuffer
    {
        internal RenderTexture m_Texture;
    }
}
