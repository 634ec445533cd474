// Stand-in for ClipperLib.PolyType.
namespace ClipperLib
{
    public enum PolyType
    {
        ptSubject, ptClip
    }
}
