// Stand-in for Curvy's CurvyInterpolation.
namespace FluffyUnderware.Curvy
{
    public enum CurvyInterpolation
    {
        Linear,
        CatmullRom,
        Bezier,
        TCB,
    }
}
