// Stand-in for the Online Maps core's zoom anchor (absent from the repository): zoom keeps the centre or the point.
public enum ZoomAnchor
{
    center,
    target
}
