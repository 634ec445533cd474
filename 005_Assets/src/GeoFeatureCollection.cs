/// <summary>
/// Holds a feature collection as plain public fields: a Type string, a BoundingBox array and
/// Features, each pairing a Geometry2 (ShapeType plus a flat double coordinate array) with
/// address-style properties and a Relevance score; no code here fills or checks any of it.
/// </summary>
public class GeoFeatureCollection
{
    public string Type;
    public GeoFeature[] Features;
    public double[] BoundingBox;

    public class GeoFeature
    {
        public string FeatureType;
        public Geometry2 Geometry;
        public FeatureProperties Properties;
    }
    public class Geometry2
    {
        public string ShapeType;
        public double[] Coordinates;
    }
    public class FeatureProperties
    {
        public string Road;
        public string City;
        public string State;
        public string Country;
        public string CountryCode;
        public string Postcode;
        public string Suburb;
        public string Town;
        public string Village;
        public double Relevance;
    }
}
