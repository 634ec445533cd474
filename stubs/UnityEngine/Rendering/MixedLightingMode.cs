// Stand-in for UnityEngine.MixedLightingMode.
namespace UnityEngine
{
    public enum MixedLightingMode
    {
        IndirectOnly = 0,
        Subtractive = 1,
        Shadowmask = 2
    }
}
