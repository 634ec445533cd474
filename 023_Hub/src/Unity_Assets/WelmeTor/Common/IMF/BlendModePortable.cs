/*
 * Portable material blend modes, covering opaque, cutout, fade and transparent combinations.
 */
namespace WelmeTor.Common.IMF
{
    public enum BlendModePortable
    {
        Opaque = 0,
        Cutout = 1,
        Fade = 2,
        Transparent = 3,
        CutoutWithAlpha = 4,
        FadeOpaque = 5,
        TransparentCutout = 6
    }
}
