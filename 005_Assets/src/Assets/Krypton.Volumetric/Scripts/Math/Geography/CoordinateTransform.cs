public abstract partial class CoordinateTransform
{
    /// <summary>
    /// Equals pi/180, so multiplying 180 degrees by this gives pi radians, about 3.1416.
    /// </summary>
    public const double DegreesToRadians = 0.017453292519943295;

    public const double RadiansToDegrees = 57.29577951308232;

    public const double TwoPi = 6.283185307179586;

    public const double FourPi = 12.566370614359172;

    public abstract void ToGridCoordinates(double latitude, double longitude, int zone, out double x, out double y);

    /// <summary>
    /// Takes grid x, y and a zone, the reverse direction of ToGridCoordinates, and writes out
    /// latitude and longitude.
    /// </summary>
    public abstract void FromGridCoordinates(double x, double y, int zone, out double latitude, out double longitude);
}
