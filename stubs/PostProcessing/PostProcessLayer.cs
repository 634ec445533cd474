// Stand-in for PostProcessLayer: the camera's post-processing, with the layers whose volumes it reads.
namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessLayer : MonoBehaviour
    {
        public LayerMask volumeLayer;
    }
}
