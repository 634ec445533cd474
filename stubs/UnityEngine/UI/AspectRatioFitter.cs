// Stand-in for UnityEngine.UI.AspectRatioFitter: keeps a rect at an aspect ratio.
namespace UnityEngine.UI
{
    public class AspectRatioFitter : UnityEngine.EventSystems.UIBehaviour
    {
        public float aspectRatio { get; set; } = 1f;
    }
}
