// Stand-in for ClipperLib.PolyFillType.
namespace ClipperLib
{
    public enum PolyFillType
    {
        pftEvenOdd, pftNonZero, pftPositive, pftNegative
    }
}
