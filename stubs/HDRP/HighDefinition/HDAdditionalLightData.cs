// Stand-in for HDRP's HDAdditionalLightData: a light's HDRP settings.
namespace UnityEngine.Rendering.HighDefinition
{
    public class HDAdditionalLightData : MonoBehaviour
    {
        public IntScalableSettingValue shadowResolution = new IntScalableSettingValue();
    }
}
