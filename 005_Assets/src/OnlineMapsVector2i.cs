/*
 * A serializable, mutable integer 2D point with coordinate-based equality, addition and
 * subtraction operators, and implicit conversions to and from Unity's Vector2.
 */
using UnityEngine;

/// <summary>
/// Point (Legacy .NET) replacement
/// </summary>
[System.Serializable]
public partial class OnlineMapsVector2i
{
    public int x;

    public int y;

    /// <summary>
    /// Gets Hash Code
    /// </summary>
    /// <returns>Hash code value</returns>
    public override int GetHashCode()
    {
        // XOR of the coordinates gives equal points equal hashes, but swapped coordinates collide:
        // (1, 2) and (2, 1) both hash to 3.
        return x ^ y;
    }

    /// <summary>
    /// Get string in X,Y format.
    /// </summary>
    /// <returns>String</returns>
    public override string ToString()
    {
        return string.Format("X: {0}, Y: {1}", x, y);
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="x">X</param>
    /// <param name="y">Y</param>
    public OnlineMapsVector2i(int x = 0, int y = 0)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// Returns a ((0, 0) vector
    /// </summary>
    public static OnlineMapsVector2i zero
    {
        // Each access builds a new instance, so changing the returned point does not affect later
        // reads.
        get { return new OnlineMapsVector2i(0, 0); }
    }

    public override bool Equals(object obj)
    {
        OnlineMapsVector2i p = obj as OnlineMapsVector2i;
        if (ReferenceEquals(p, null)) return false;
        // Objects that are not this type fail the cast and return false; otherwise the == operator
        // compares coordinates.
        return this == p;
    }

    #region operators

    public static OnlineMapsVector2i operator +(OnlineMapsVector2i a, OnlineMapsVector2i b)
    {
        return new OnlineMapsVector2i(a.x + b.x, a.y + b.y);
    }

    public static OnlineMapsVector2i operator -(OnlineMapsVector2i a, OnlineMapsVector2i b)
    {
        return new OnlineMapsVector2i(a.x - b.x, a.y - b.y);
    }

    /// <summary>
    /// The result stays a float Vector2, so the fractional part of a is kept.
    /// </summary>
    public static Vector2 operator -(Vector2 a, OnlineMapsVector2i b)
    {
        return new Vector2(a.x - b.x, a.y - b.y);
    }

    public static bool operator ==(OnlineMapsVector2i a, OnlineMapsVector2i b)
    {
        if (ReferenceEquals(a, b)) return true;
        // Two nulls were already matched by the reference check, so only a single null reaches
        // here.
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(OnlineMapsVector2i a, OnlineMapsVector2i b)
    {
        return !(a == b);
    }

    public static implicit operator Vector2(OnlineMapsVector2i p)
    {
        return new Vector2(p.x, p.y);
    }

    public static implicit operator OnlineMapsVector2i(Vector2 v)
    {
        // The int cast truncates toward zero: (1.7, -1.7) becomes (1, -1).
        return new OnlineMapsVector2i((int)v.x, (int)v.y);
    }

    #endregion
}
