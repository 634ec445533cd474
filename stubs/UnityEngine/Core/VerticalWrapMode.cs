// Stand-in for UnityEngine.VerticalWrapMode: whether a UI Text is cut or overflows downwards.
namespace UnityEngine
{
    public enum VerticalWrapMode { Truncate, Overflow }
}
