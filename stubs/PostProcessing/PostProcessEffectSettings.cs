// Stand-in for PostProcessEffectSettings: one effect's settings in a profile.
namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }
}
