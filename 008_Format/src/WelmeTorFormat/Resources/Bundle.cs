// ReSharper disable InconsistentNaming
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace WelmeTor.Format.Resources
{
    /// <summary>
    /// Members have implicit values from zero, in declaration order.
    /// </summary>
    public enum BlendModePortable
    {
        Opaque,
        Cutout,
        Fade,
        Transparent,
        CutoutWithAlpha,
        FadeOpaque
    }

    public enum CullMode
    {
        Off,
        Front,
        Back
    }
}
