// The invariant number format that the OSM and geocoding scripts parse and write numbers with: declared nowhere in 005.
using System.Globalization;

public static class CultureSettings
{
    /// <summary>
    /// Invariant format keeps '.' as the decimal separator whatever the device culture.
    /// </summary>
    public static readonly NumberFormatInfo FormatProvider = NumberFormatInfo.InvariantInfo;
}
