// Stand-in for SRP core's Volume: a component that holds a volume profile.
namespace UnityEngine.Rendering
{
    public partial class Volume : MonoBehaviour
    {
        /// <summary>
        /// Unlike SRP core, reading profile gives the shared asset itself, not a per-volume copy.
        /// </summary>
        public VolumeProfile profile;
        public float weight = 1f;
    }
}

namespace UnityEngine.Rendering
{
    // For 005's Beautify settings: the profile asset the volume shares (the stand-in has one profile per volume).
    public partial class Volume
    {
        public VolumeProfile sharedProfile { get => profile; set => profile = value; }
    }
}
