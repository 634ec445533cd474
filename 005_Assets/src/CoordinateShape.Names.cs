// The OpenRouteService request under the names its callers use: its completion callback, its round trip options'
// JSON block (declared in none of its fragments) and the route response's parser.
using System;
using System.Text;

public partial class CoordinateShape
{
    /// <summary>
    /// Same delegate as ResultCallback: setting either replaces the other.
    /// </summary>
    public Action<string> OnComplete
    {
        get { return ResultCallback; }
        set { ResultCallback = value; }
    }

    public static GeoDataset ParseRouteResponse11(string response)
    {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public partial class LocationOptions
    {
        /// <summary>The round trip's JSON block: its length (m), number of points and seed.</summary>
        public void AppendRoundTripBlock(StringBuilder builder)
        {
            // The length is written with the invariant format, so defaults give
            // "round_trip":{"length":10000,"points":5,"seed":1}.
            builder.Append("\"round_trip\":{\"length\":").Append(Limit2.ToString(GeoUtils.InvariantNumberFormat))
                .Append(",\"points\":").Append(Level).Append(",\"seed\":").Append(Limit).Append("}");
        }
    }
}
