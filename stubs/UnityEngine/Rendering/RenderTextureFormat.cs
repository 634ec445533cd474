// Stand-in for UnityEngine.RenderTextureFormat (the formats the project names).
namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, Default = 7, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12 }
}
