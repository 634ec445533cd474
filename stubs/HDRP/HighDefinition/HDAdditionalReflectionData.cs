// Stand-in for HDRP's HDAdditionalReflectionData: a reflection probe's HDRP settings.
namespace UnityEngine.Rendering.HighDefinition
{
    public class HDAdditionalReflectionData : MonoBehaviour
    {
        public int RenderRequests { get; private set; }

        /// <summary>
        /// This only counts requests, where HDRP renders the probe on its next update.
        /// </summary>
        public void RequestRenderNextUpdate() { RenderRequests++; }
    }
}
