// Stand-in for the Bloom effect's settings.
namespace UnityEngine.Rendering.PostProcessing
{
    public class Bloom : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter();
    }
}
