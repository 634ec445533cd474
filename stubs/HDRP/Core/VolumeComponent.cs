// Stand-in for SRP core's VolumeComponent: a set of parameters that a volume profile holds.
namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }
}
