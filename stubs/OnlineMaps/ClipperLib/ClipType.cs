// Stand-in for ClipperLib.ClipType.
namespace ClipperLib
{
    public enum ClipType
    {
        ctIntersection, ctUnion, ctDifference, ctXor
    }
}
