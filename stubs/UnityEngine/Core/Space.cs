// Stand-in for UnityEngine.Space.
namespace UnityEngine
{
    public enum Space
    {
        World,
        Self
    }
}
