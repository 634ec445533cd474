// Stand-in for UnityEngine.HorizontalWrapMode: whether a UI Text wraps or overflows sideways.
namespace UnityEngine
{
    public enum HorizontalWrapMode { Wrap, Overflow }
}
