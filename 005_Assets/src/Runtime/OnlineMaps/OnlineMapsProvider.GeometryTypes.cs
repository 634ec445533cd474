/*
 * Validates flat longitude/latitude arrays and wraps them in CoordinateShape instances, and turns
 * JSON response text into GeoDataset objects. FromQuadCoordinates packs two points into an array
 * and passes it to FromPairs, which checks the array before calling the constructor. The Parse
 * methods share one identical body. CreationOptions carries optional settings that are handed to
 * the constructor unchanged.
 */
using System;

public partial class CoordinateShape : LoadOperation
{
    /// <summary>
    /// Passes the whole response string to JsonReader.Deserialize&lt;GeoDataset&gt;. Each Parse
    /// method in this class has this same body, so any of them gives the same result for the same
    /// input.
    /// </summary>
    public static GeoDataset ParseDocument(string response)
    {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseResponse(string response)
    {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseRecord(string response)
    {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParsePayload(string response)
    {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    /// <summary>
    /// Creates a shape from two points.
    /// </summary>
    /// <param name="lon0">The coordinates of the first point.</param>
    /// <param name="lat0">The coordinates of the first point.</param>
    /// <param name="lon1">The coordinates of the second point.</param>
    /// <param name="lat1">The coordinates of the second point.</param>
    /// <param name="options">Creation options</param>
    public static CoordinateShape FromQuadCoordinates(double lon0, double lat0, double lon1, double lat1, CreationOptions options = null)
    {
        // Builds the array in lon0, lat0, lon1, lat1 order. Its length of 4 always passes the
        // checks in FromPairs. A null options is passed through as is.
        return FromPairs(new[] { lon0, lat0, lon1, lat1 }, options);
    }

    public static GeoDataset ParseEnvelope(string response)
    {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    /// <summary>
    /// Creates a shape from a coordinate array.
    /// </summary>
    /// <param name="coordinates">Coordinate array (even length).</param>
    /// <param name="options">Creation options</param>
    public static CoordinateShape FromPairs(double[] coordinates, CreationOptions options = null)
    {
        // The null check runs first so that Length is never read on a null array.
        if (coordinates == null)
        {
            throw new Exception("Coordinates cannot be null.");
        }
        if (coordinates.Length == 0)
        {
            throw new Exception("Coordinates cannot be empty.");
        }
        // A coordinate array must hold whole lon/lat pairs. For example, length 4 passes, while
        // length 3 fails here and length 0 fails the check above.
        if (coordinates.Length % 2 != 0)
        {
            throw new Exception("The length of the coordinate array must be even.");
        }

        // Only arrays that are non-null, non-empty and of even length get here.
        return new CoordinateShape(coordinates, options);
    }

    public static GeoDataset ParseBody(string response)
    {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseReply(string response)
    {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseEntity(string response)
    {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public partial class CreationOptions
    {
        public LineStyle Kind;

        public string Title;

        public FormatOptions Prefix;

        public string[] Attributes;

        public bool Elevation;

        public string[] ExtraInfo;

        public bool IsActive;

        public string Alias;

        public string Code;

        public string Code2;

        public bool AddColumns;

        public ExtraParams Extension;

        public string Format;

        public int[] Ids;

        public bool Closed;

        public int[] Levels;

        public bool Counted;

        public string Language;

        /// <summary>
        /// Nullable, so an unset index is distinct from 0.
        /// </summary>
        public System.Nullable<int> Index;
    }
}
