/*
 * A serializable double-precision 2D point whose x and y can also be read from JSON under the
 * aliases "lng" and "lat". Static helpers do clamped interpolation, component-wise add, subtract
 * and divide, squared length, near-equality tests and conversion to and from Unity's float
 * Vector2.
 */
using System;
using UnityEngine;

/// <summary>
/// 2D vector with double precision
/// </summary>
[Serializable]
public partial struct OnlineMapsVector2d
{
    /// <summary>
    /// X or Longitude
    /// </summary>
    [JsonReader.JsonAlias(new[] { "lng" })]
    public double x;

    /// <summary>
    /// Y or Latitude
    /// </summary>
    [JsonReader.JsonAlias(new[] { "lat" })]
    public double y;

    public OnlineMapsVector2d(double xy, double yy)
    {
        x = xy;
        y = yy;
    }

    public static OnlineMapsVector2d zero => new OnlineMapsVector2d(0, 0);

    public static OnlineMapsVector2d LerpClamped01(OnlineMapsVector2d from, OnlineMapsVector2d to, double t)
    {
        // Clamping makes t behave as 0 or 1 outside that range; e.g. from (0,0) to (10,4) at t =
        // 0.25 gives (2.5,1).
        if (t < 0.0) t = 0.0;
        else if (t > 1.0) t = 1.0;
        return new OnlineMapsVector2d(
            from.x + (to.x - from.x) * t,
            from.y + (to.y - from.y) * t);
    }

    public static double SquaredWeight(OnlineMapsVector2d v) { return v.x * v.x + v.y * v.y; }
    public double SquaredSelfSpan() { return x * x + y * y; }

    public static OnlineMapsVector2d Add(OnlineMapsVector2d a, OnlineMapsVector2d b)
    {
        return new OnlineMapsVector2d(a.x + b.x, a.y + b.y);
    }

    public static OnlineMapsVector2d Delta(OnlineMapsVector2d a, OnlineMapsVector2d b)
    {
        return new OnlineMapsVector2d(a.x - b.x, a.y - b.y);
    }

    public static OnlineMapsVector2d Divide(OnlineMapsVector2d v, double d)
    {
        // A zero divisor yields infinities or NaN under IEEE rules rather than an exception.
        return new OnlineMapsVector2d(v.x / d, v.y / d);
    }

    public static bool IsBelowEpsilon(OnlineMapsVector2d a, OnlineMapsVector2d b)
    {
        // double.Epsilon is the smallest positive double, so in practice this holds only when the
        // squared distance is zero, including differences so tiny their squares underflow.
        return SquaredWeight(Delta(a, b)) < double.Epsilon;
    }

    public static bool IsNonZeroLength(OnlineMapsVector2d a, OnlineMapsVector2d b)
    {
        return SquaredWeight(Delta(a, b)) >= double.Epsilon;
    }

    public static Vector2 ToVector2(OnlineMapsVector2d v)
    {
        // Casting to float keeps only about seven significant digits.
        return new Vector2((float)v.x, (float)v.y);
    }

    public static OnlineMapsVector2d FromVectorFull(Vector2 v)
    {
        return new OnlineMapsVector2d(v.x, v.y);
    }

    public override bool Equals(object obj)
    {
        if (!(obj is OnlineMapsVector2d)) return false;
        OnlineMapsVector2d other = (OnlineMapsVector2d)obj;
        // double.Equals treats NaN as equal to NaN, unlike ==.
        return x.Equals(other.x) && y.Equals(other.y);
    }

    public override int GetHashCode()
    {
        // The shift binds before XOR, so y's hash moves two bits and swapped coordinates usually
        // hash differently.
        return x.GetHashCode() ^ y.GetHashCode() << 2;
    }
}
