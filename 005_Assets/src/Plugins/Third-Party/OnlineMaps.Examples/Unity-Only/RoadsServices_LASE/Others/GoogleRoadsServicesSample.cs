using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class GoogleRoadsRequest : LoadOperation
{
    /// <summary>
    /// Returns the speed limit rules Get speed limits for a route.
    /// </summary>
    /// <param name="apiKey">Your API key for accessing the Roads API web service. Learn how to get an API key.</param>
    /// <param name="points">
    /// The path to snap to the road. The path parameter accepts a list of coordinates. There are two ways you can specify a path:
    /// - An encoded polyline string.
    /// - A list of latitude/longitude pairs. Separate each lat/lng by a comma and separate each pair using a pipe (|) character.
    /// </param>
    /// <param name="units">The unit of measure for the display speed limit(s). Units must be one of:
    /// - KMPH specifies the displayed speed limit(s) is returned in kilometers per hour. This is the default.
    /// - MPH specifies that the displayed speed limit(s) is returned in miles per hour.
    /// </param>
    public static GoogleRoadsRequest CreateSpeedLimitsRequest(string apiKey, IEnumerable points, SpeedUnit units = SpeedUnit.Kph)
    {
        return new GoogleRoadsRequest(apiKey, points, units);
    }

    /// <summary>
    /// Take a sequence of latitude/longitude points and snaps them to the most likely roads the points are mapped to.
    /// Optionally, the returned data can be interpolated to return a path that smoothly follows the geometry of the road, even around curves in the road.
    /// </summary>
    /// <param name="apiKey">Your API key for accessing the Roads API web service. Learn how to get an API key.</param>
    /// <param name="points">
    /// The path to snap to the road. The path parameter accepts a list of coordinates. There are two ways you can specify a path:
    /// - An encoded polyline string.
    /// - A list of latitude/longitude pairs. Separate each latitude/longitude pair by a comma and separate latitude/longitude points to each other by using a pipe (|) character.
    /// </param>
    /// <param name="interpolate">
    /// Whether to interpolate a path to include all points forming the full road-geometry.
    /// When true, additional interpolated points will also be returned, resulting in a path that smoothly follows the geometry of the road, even around corners and through tunnels.
    /// Interpolated paths may contain more points than the original path.
    /// </param>
    public static GoogleRoadsRequest CreateSnapToRoadsRequest(string apiKey, IEnumerable points, bool interpolate = false)
    {
        return new GoogleRoadsRequest(apiKey, points, interpolate);
    }

    /// <summary>
    /// Parses a speedLimits response body and converts its "speedLimits" member into SpeedLimit
    /// items.
    /// </summary>
    public static SpeedLimit[] GetSpeedLimits(string response)
    {
        return GetSpeedLimits(JsonObject.Parse(response));
    }

    private static SpeedLimit[] GetSpeedLimits(JsonObject json)
    {
        return json["speedLimits"].ConvertTo<SpeedLimit[]>();
    }

    /// <summary>
    /// Parses a snapToRoads response body and converts its "snappedPoints" member into SnappedPoint
    /// items.
    /// </summary>
    public static SnappedPoint[] GetSnappedPoints(string response)
    {
        return GetSnappedPoints(JsonObject.Parse(response));
    }

    private static SnappedPoint[] GetSnappedPoints(JsonObject json)
    {
        return json["snappedPoints"].ConvertTo<SnappedPoint[]>();
    }

    /// <summary>
    /// Builds a speedLimits query. It is private, so callers go through CreateSpeedLimitsRequest,
    /// which selects this overload by its SpeedUnit argument. The first point fixes the element
    /// type for the whole sequence, so a later point of another type fails its cast.
    /// </summary>
    private GoogleRoadsRequest(string apiKey, IEnumerable points, SpeedUnit units = SpeedUnit.Kph)
    {
        // A null or empty key falls back to the key manager's Google Maps key.
        if (string.IsNullOrEmpty(apiKey)) apiKey = OnlineMapsKeyManager.GoogleMaps();

        StringBuilder url = new StringBuilder("https://roads.googleapis.com/v1/speedLimits?key=").Append(apiKey);
        // Any unit other than Kph sends MPH. Kph adds no parameter and relies on the service
        // default.
        if (units != SpeedUnit.Kph) url.Append("&units=MPH");

        int type = -1; // 0 - double, 1 - float, 2 - Vector2, 3 - string
        int i = -1;
        double lat = 0.0, lng = 0.0;
        bool firstIteration = true;

        foreach (object point in points)
        {
            i++;
            if (type == -1)
            {
                if (point is double) type = 0;
                else if (point is float) type = 1;
                else if (point is Vector2) type = 2;
                else if (point is string) type = 3;
                else throw new Exception("Unknown type of points. Must be IEnumerable<double>, IEnumerable<float>, IEnumerable<Vector2> or IEnumerable<string>.");
            }

            if (type == 0 || type == 1)
            {
                // Numbers are read in pairs, longitude first. i is 0 for the first element, so
                // even indexes store lng and skip output, and odd indexes store lat and emit the
                // pair. For {30.5, 50.4} the path gets "50.4,30.5". A trailing unpaired value is
                // never sent.
                if (i % 2 == 1)
                {
                    // lat
                    if (type == 0) lat = (double)point;
                    else lat = (float)point;
                }
                else
                {
                    // lng
                    if (type == 0) lng = (double)point;
                    else lng = (float)point;
                    continue;
                }
            }
            else if (type == 2)
            {
                Vector2 v = (Vector2)point;
                // Vector2 carries x as longitude and y as latitude, which matches the order of the
                // numeric pairs.
                lng = v.x;
                lat = v.y;
            }

            // Only coordinates build the path. Each string adds its own placeId parameter, so an
            // empty sequence sends neither path nor placeId.
            if (type < 3)
            {
                // The first coordinate opens the path parameter, and later ones are separated by
                // pipes.
                if (firstIteration) url.Append("&path=");
                else url.Append("|");
                firstIteration = false;
                // Invariant formatting keeps "." as the decimal separator, because "," already
                // separates latitude from longitude.
                url.Append(lat.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(lng.ToString(MapGeometry.InvariantNumberFormat));
            }
            else url.Append("&placeId=").Append((string)point);
        }

        Response = new DownloadRequest(url);
        Response.OnCompleted += Complete;
    }

    /// <summary>
    /// Snap-to-roads counterpart, selected by the bool argument. It accepts only numbers or
    /// Vector2, with the same longitude-first pair order and first-element type rule.
    /// </summary>
    private GoogleRoadsRequest(string apiKey, IEnumerable points, bool interpolate)
    {
        if (string.IsNullOrEmpty(apiKey)) apiKey = OnlineMapsKeyManager.GoogleMaps();

        StringBuilder url = new StringBuilder("https://roads.googleapis.com/v1/snapToRoads?key=").Append(apiKey);
        if (interpolate) url.Append("&interpolate=true");

        // The path parameter is always added, so an empty sequence sends it with no value.
        url.Append("&path=");

        int type = -1; // 0 - double, 1 - float, 2 - Vector2
        int i = -1;
        double lat = 0.0, lng = 0.0;
        bool firstIteration = true;

        foreach (object point in points)
        {
            i++;
            if (type == -1)
            {
                if (point is double) type = 0;
                else if (point is float) type = 1;
                else if (point is Vector2) type = 2;
                else throw new Exception("Unknown type of points. Must be IEnumerable<double>, IEnumerable<float> or IEnumerable<Vector2>.");
            }

            if (type == 0 || type == 1)
            {
                if (i % 2 == 1)
                {
                    // lat
                    if (type == 0) lat = (double)point;
                    else lat = (float)point;
                }
                else
                {
                    // lng
                    if (type == 0) lng = (double)point;
                    else lng = (float)point;
                    continue;
                }
            }
            else
            {
                Vector2 v = (Vector2)point;
                lng = v.x;
                lat = v.y;
            }

            if (!firstIteration) url.Append("|");
            firstIteration = false;
            url.Append(lat.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(lng.ToString(MapGeometry.InvariantNumberFormat));
        }

        Response = new DownloadRequest(url);
        Response.OnCompleted += Complete;
    }

    public class SnappedPoint
    {
        public LatLng Location;
        public int OriginalIndex;
        public string PlaceId;
    }

    public class SpeedLimit
    {
        public string PlaceId;
        public int SpeedLimitValue;
        public string Units;
    }

    public class LatLng
    {
        public double Latitude;
        public double Longitude;
    }

    public enum SpeedUnit
    {
        Kph = 0,
        Mph = 1
    }
}
