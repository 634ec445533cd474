// Stand-in for UnityEngine.RenderTextureMemoryless.
namespace UnityEngine
{
    public enum RenderTextureMemoryless { None = 0, Color = 1, Depth = 2, MSAA = 4 }
}
