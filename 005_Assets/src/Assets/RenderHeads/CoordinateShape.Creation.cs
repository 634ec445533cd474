using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

public partial class CoordinateShape : LoadOperation {

    /// <summary>
    /// The routing profile name is appended directly after this base, so the URL ends with the
    /// profile segment.
    /// </summary>
    private const string BaseUrl = "https://api.openrouteservice.org/v2/directions/";

    /// <summary>
    /// Turns the response text into a GeoDataset through JsonReader.
    /// </summary>
    public static GeoDataset ParseRouteResponse1(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    private CoordinateShape(double[] coordinates, CoordinateShape.CreationOptions options) {
        StringBuilder a = new StringBuilder(BaseUrl);
        // With no options the profile defaults to driving-car.
        a.Append(options != null
            ? EnumHelper.EnumToName(options.Kind)
            : "driving-car");
        
        // The key from OnlineMapsKeyManager is used unless options supply a non-empty Title, which
        // replaces it in the Authorization header.
        string b = OnlineMapsKeyManager.OpenRouteService();
        if (options != null && !string.IsNullOrEmpty(options.Title)) {
            b = options.Title;
        }
        
        Dictionary<string, string> c = new Dictionary<string, string>
                                       {
                                           { "Authorization", b },
                                           { "Content-Type", "application/json" }
                                       };
        StringBuilder e = new StringBuilder("{\"coordinates\":[");
        // Coordinates are read as flat pairs, so {1,2,3,4} becomes [[1,2],[3,4]]; an odd length
        // would index past the end at g + 1.
        for (int g = 0; g < coordinates.Length; g += 2) {
            if (g > 0) {
                e.Append(",");
            }
            // Invariant formatting keeps a dot as the decimal separator whatever the locale.
            e.Append("[").Append(coordinates[g]
                .ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(coordinates[g + 1]
                .ToString(MapGeometry.InvariantNumberFormat)).Append("]");
        }
        e.Append("]");
        if (options != null) {
            // Option fields are appended after the coordinates array and before the closing brace.
            options.AppendJsonBody(e);
        }

        e.Append("}");
        Response = new DownloadRequest(a.ToString(), e.ToString(), c);
        Response.OnCompleted += Complete;
    }

    public static CoordinateShape CreateFromPointArray(OnlineMapsVector2d origin, OnlineMapsVector2d destination, CoordinateShape.CreationOptions options = null) {
        // Each point contributes x then y, matching the pair order the constructor expects.
        double[] a = new[] { origin.x, origin.y, destination.x, destination.y};
        return FromPairs(a, options);
    }
}
