// OnlineMapsVector2d's conversions and sums under the names its callers use.
using UnityEngine;

public partial struct OnlineMapsVector2d
{
    /// <summary>
    /// All eight names convert through FromVectorFull, so they give the same result whatever the
    /// name says.
    /// </summary>
    public static OnlineMapsVector2d FromVector2(Vector2 v) { return FromVectorFull(v); }
    public static OnlineMapsVector2d FromVectorCast(Vector2 v) { return FromVectorFull(v); }
    public static OnlineMapsVector2d FromVectorConvert(Vector2 v) { return FromVectorFull(v); }
    public static OnlineMapsVector2d FromVectorCopy(Vector2 v) { return FromVectorFull(v); }
    public static OnlineMapsVector2d FromVectorImport(Vector2 v) { return FromVectorFull(v); }
    public static OnlineMapsVector2d FromVectorPlain(Vector2 v) { return FromVectorFull(v); }
    public static OnlineMapsVector2d FromVectorRound(Vector2 v) { return FromVectorFull(v); }
    public static OnlineMapsVector2d FromVectorSingle(Vector2 v) { return FromVectorFull(v); }
    /// <summary>
    /// Include adds a point to a running sum. Reduce divides the sum by count, as for an average of
    /// the included points.
    /// </summary>
    public static OnlineMapsVector2d Include(OnlineMapsVector2d sum, OnlineMapsVector2d point) { return Add(sum, point); }
    public static OnlineMapsVector2d Reduce(OnlineMapsVector2d sum, double count) { return Divide(sum, count); }
}
