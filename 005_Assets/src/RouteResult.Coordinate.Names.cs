// The route coordinate under the short names the search example reads.
public partial class RouteResult
{
    public partial class Coordinate
    {
        /// <summary>
        /// These are read-only aliases, so they always return the current Latitude and Longitude.
        /// </summary>
        public double lat { get { return Latitude; } }
        public double lng { get { return Longitude; } }
    }
}
