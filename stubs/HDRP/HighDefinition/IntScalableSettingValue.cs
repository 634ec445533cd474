// Stand-in for HDRP's IntScalableSettingValue: a quality level (or an override value).
namespace UnityEngine.Rendering.HighDefinition
{
    public class IntScalableSettingValue
    {
        public int level;
        public int @override;
        public bool useOverride;
    }
}
