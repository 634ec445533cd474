// Stand-in for UnityEngine.ImageEffectOpaque: an image effect that runs before transparent objects are drawn.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public sealed class ImageEffectOpaque : System.Attribute { }
}
