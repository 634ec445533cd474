// Stand-in for Kino's Sharpen effect settings.
using UnityEngine.Rendering.PostProcessing;

namespace Kino.PostProcessing
{
    public sealed class Sharpen : PostProcessEffectSettings
    {
        public FloatParameter strength = new FloatParameter();
    }
}
