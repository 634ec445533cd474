/// <summary>
/// Nine anchors in row-major 3×3 order, so value/3 gives row and value%3 column, e.g. Right=5 → row
/// 1, column 2.
/// </summary>
public enum AnchorPosition { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
