// Stand-in for SRP core's LensFlareComponentSRP: the sun's lens flare.
namespace UnityEngine.Rendering
{
    public class LensFlareComponentSRP : MonoBehaviour
    {
    }
}
