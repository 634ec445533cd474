using UnityEngine;
using UnityEngine.Rendering;

// Sets a Standard-shader material's blend mode as the Standard shader's inspector does: its keywords, blend factors,
// depth writing and render queue.
public static class SetStandardBlendingMode
{
    // In the order of the material data's BlendModePortable.
    public enum BlendMode
    {
        Opaque = 0,
        Cutout = 1,
        Fade = 2,
        FadeOpaque = 5
    }

    // The same blend mode on the Tweaker shader, which also reads it as a float.
    public static void SetupTweakerMaterialWithBlendMode(Material material, BlendMode blendMode)
    {
        SetupMaterialWithBlendMode(material, blendMode);
        material.SetFloat("_Mode", (float)blendMode);
    }

    public static void SetupMaterialWithBlendMode(Material material, BlendMode blendMode)
    {
        var transparent = blendMode == BlendMode.Fade || blendMode == BlendMode.FadeOpaque;
        material.SetInt("_SrcBlend", transparent ? (int)UnityEngine.Rendering.BlendMode.SrcAlpha : (int)UnityEngine.Rendering.BlendMode.One);
        material.SetInt("_DstBlend", transparent ? (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha : (int)UnityEngine.Rendering.BlendMode.Zero);
        material.SetInt("_ZWrite", blendMode == BlendMode.Fade ? 0 : 1);
        if (blendMode == BlendMode.Cutout) material.EnableKeyword("_ALPHATEST_ON"); else material.DisableKeyword("_ALPHATEST_ON");
        if (transparent) material.EnableKeyword("_ALPHABLEND_ON"); else material.DisableKeyword("_ALPHABLEND_ON");
        material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        material.renderQueue = blendMode == BlendMode.Opaque ? -1 : blendMode == BlendMode.Cutout ? (int)RenderQueue.AlphaTest : (int)RenderQueue.Transparent;
    }
}
