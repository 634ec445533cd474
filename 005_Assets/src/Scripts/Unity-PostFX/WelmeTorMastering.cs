using UnityEngine.Rendering.PostProcessing;

// The WelmeTor mastering effect of the post-processing profile: its exposure compensation (PostFXGlue sets it from
// the bloom amount).
public sealed class WelmeTorMastering : PostProcessEffectSettings
{
    public FloatParameter exposureCompensate = new FloatParameter { value = 1f };
}
