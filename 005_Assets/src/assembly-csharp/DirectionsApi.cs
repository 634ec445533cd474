/*
 * Builds a route query from an API key and coordinates, rejecting fewer than two points before
 * storing them.
 */
using System;
public partial class DirectionsApi : LoadOperation
{
    public partial class LegacyRouteQuery : DirectionsApi.ApiKeyQueryBase
    {
        public LegacyRouteQuery(string apiKey, OnlineMapsVector2d[] points)
        {
            this.ApiKey = apiKey;
            // The key is already set when this check throws; a null array fails here instead.
            if (points.Length < 2)
            {
                throw new Exception("You must specify at least two coordinates.");
            }
            this.Points = points;
        }
    }
}
