// The Mercator helpers that Real World Terrain's container calls on the projection (they stand in GeoUtils).
public partial class MercatorProjection
{
    /// <summary>
    /// Static forwarders; results come straight from GeoUtils, so behaviour matches it exactly.
    /// </summary>
    public static void ToMercatorUnit(double longitude, double latitude, out double mx, out double my)
    {
        GeoUtils.ToMercatorUnit(longitude, latitude, out mx, out my);
    }

    public static double ClampToRange(double value, double min, double max)
    {
        return GeoUtils.ClampToRange(value, min, max);
    }
}
