// The places search under the names its callers use: the nearby search's parameters from a position and a radius,
// the search's completion callback (OnComplete: its ResultCallback) and the result parser.
using System;

public partial class PlacesSearch
{
    public Action<string> OnComplete
    {
        get { return ResultCallback; }
        set { ResultCallback = value; }
    }

    /// <summary>
    /// Forwards to ParsePlacesWithToken, so it returns null on a non-OK status or a parse failure.
    /// </summary>
    private static PlaceResult2[] ParseAtlasResults(string body, out string nextPageToken)
    {
        return ParsePlacesWithToken(body, out nextPageToken);
    }

    public partial class MapQueryOptions
    {
        /// <summary>
        /// The radius is stored in Zoom, which AppendQuery writes as the radius parameter.
        /// </summary>
        public MapQueryOptions(double longitude, double latitude, int radius)
        {
            Longitude = longitude;
            Latitude = latitude;
            Zoom = radius;
        }
    }
}
