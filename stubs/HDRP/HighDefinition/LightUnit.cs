// Stand-in for HDRP's LightUnit: the unit a light's intensity is given in.
namespace UnityEngine.Rendering.HighDefinition
{
    public enum LightUnit { Lumen, Candela, Lux, Nits, Ev100 }
}
