/*
 * Kind of geometry a shape holds: triangle mesh, lines, points or none.
 */
namespace WelmeTor.Common.IMF
{
    public enum GeometryKind
    {
        Mesh = 0,
        Lines = 1,
        Points = 2,
        Empty = 3
    }
}
