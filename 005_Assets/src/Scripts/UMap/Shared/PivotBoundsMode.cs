/// <summary>
/// tilesetBoundary has the same value as bounds, so the two compare equal.
/// </summary>
public enum PivotBoundsMode { pivot, bounds, notChecking, tilesetBoundary = bounds }
