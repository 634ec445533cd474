// Stand-in for SRP core's Volume: a component that holds a volume profile.
namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
        public float weight = 1f;
    }
}
