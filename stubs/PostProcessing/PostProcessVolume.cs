// Stand-in for PostProcessVolume: a volume that applies a profile (everywhere when global).
namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile;
        public bool isGlobal;
        public float weight = 1f;
    }
}
