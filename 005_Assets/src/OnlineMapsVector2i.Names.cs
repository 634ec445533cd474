// OnlineMapsVector2i's conversions under the names its callers use: to Vector2, and an alignment's pivot (0..1 of the
// width from the left, of the height from the top).
using UnityEngine;

public partial class OnlineMapsVector2i
{
    public static Vector2 ToVector2(OnlineMapsVector2i v) { return new Vector2(v.x, v.y); }

    /// <summary>
    /// Pivot y runs from 0 at the top to 1 at the bottom, the reverse of Unity's bottom-up
    /// RectTransform pivot.
    /// </summary>
    public static Vector2 GetAlignVector(AnchorPosition align)
    {
        switch (align)
        {
            case AnchorPosition.TopLeft: return new Vector2(0, 0);
            case AnchorPosition.Top: return new Vector2(0.5f, 0);
            case AnchorPosition.TopRight: return new Vector2(1, 0);
            case AnchorPosition.Left: return new Vector2(0, 0.5f);
            case AnchorPosition.Center: return new Vector2(0.5f, 0.5f);
            case AnchorPosition.Right: return new Vector2(1, 0.5f);
            case AnchorPosition.BottomLeft: return new Vector2(0, 1);
            case AnchorPosition.Bottom: return new Vector2(0.5f, 1);
            // BottomRight, and any value not listed, gives (1,1).
            default: return new Vector2(1, 1);
        }
    }

    /// <summary>
    /// Both names return the same pivot as GetAlignVector.
    /// </summary>
    public static Vector2 AlignToVector(AnchorPosition align) { return GetAlignVector(align); }
    public static Vector2 AlignToOffset(AnchorPosition align) { return GetAlignVector(align); }
}
