// Stand-in for UnityEngine.LightBakingOutput: how a light was baked (not baked in the stand-in).
namespace UnityEngine
{
    public struct LightBakingOutput
    {
        public bool isBaked;
        public LightmapBakeType lightmapBakeType;
        public MixedLightingMode mixedLightingMode;
    }
}
