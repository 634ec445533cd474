// The map utilities under the names that the Online Maps scripts call them (MapGeometry and OnlineMapsUtils, joined
// to GeoUtils).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static partial class GeoUtils
{
    public static readonly NumberFormatInfo InvariantNumberFormat = NumberFormatInfo.InvariantInfo;

    /// <summary>Half the world's width in degrees of longitude.</summary>
    public const int halfWorldWidth = 180;
    public const int tileSize = TileSize;
    public const int maxVerticesInMesh = 65000;
    public const int maxVerticesPerTile = 65000;
    /// <summary>The world's width in degrees of longitude (a view that crosses the antimeridian adds it).</summary>
    public const int tileCount = 360;
    public static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;

    public static string PersistentPath { get { return Application.persistentDataPath; } }

    public static void SafeDestroy(UnityEngine.Object obj)
    {
        if (obj != null) UnityEngine.Object.Destroy(obj);
    }

    public static void SleepThread(int millisecondsTimeout)
    {
        System.Threading.Thread.Sleep(millisecondsTimeout);
    }

    public static UnityEngine.Object NullObject(int instanceID)
    {
        return null;
    }

    public static double ClampDouble(double value, double min, double max)
    {
        // A NaN value fails both comparisons and comes back as NaN.
        return value < min ? min : value > max ? max : value;
    }

    public static double Bearing(double x1, double y1, double x2, double y2)
    {
        // Degrees counterclockwise from +x, in -180..180; e.g. from (0,0) to (0,1) gives 90.
        return Math.Atan2(y2 - y1, x2 - x1) * Mathf.Rad2Deg;
    }

    /// <summary>The direction from one point to another in radians, plus an offset in degrees.</summary>
    public static float HeadingRadians(Vector2 from, Vector2 to, float offsetDegrees)
    {
        // The sum is not wrapped, so it can fall outside -pi..pi.
        return Mathf.Atan2(to.y - from.y, to.x - from.x) + offsetDegrees * Mathf.Deg2Rad;
    }

    /// <summary>The direction in the scene's ground plane (x, z) in radians, plus an offset in degrees.</summary>
    public static float HeadingRadians(Vector3 from, Vector3 to, float offsetDegrees)
    {
        // z plays the role of y, so angles lie in the x-z ground plane.
        return Mathf.Atan2(to.z - from.z, to.x - from.x) + offsetDegrees * Mathf.Deg2Rad;
    }

    public static Vector2 GeoDistanceVector(Vector2 from, Vector2 to)
    {
        return ComputeHaversineMetrics(from, to);
    }

    public static void GeoDistanceParts(double lng1, double lat1, double lng2, double lat2, out double dx, out double dy)
    {
        ComputeHaversineMetrics(lng1, lat1, lng2, lat2, out dx, out dy);
    }

    public static double EuclideanDistance(double x1, double y1, double x2, double y2)
    {
        double dx = x2 - x1, dy = y2 - y1;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    public static void DestinationPoint(double lng, double lat, double distanceKm, double bearing, out double destLng, out double destLat)
    {
        // r is the angular distance in radians; a distance of 0 returns the start point.
        double r = distanceKm / EarthRadiusKm, b = bearing * Math.PI / 180, la = lat * Math.PI / 180, lo = lng * Math.PI / 180;
        double la2 = Math.Asin(Math.Sin(la) * Math.Cos(r) + Math.Cos(la) * Math.Sin(r) * Math.Cos(b));
        double lo2 = lo + Math.Atan2(Math.Sin(b) * Math.Sin(r) * Math.Cos(la), Math.Cos(r) - Math.Sin(la) * Math.Sin(la2));
        destLat = la2 * 180 / Math.PI;
        // The longitude is not wrapped into -180..180.
        destLng = lo2 * 180 / Math.PI;
    }

    public static bool IsPointInPolygonFlat(Vector3[] polygon, float x, float z)
    {
        return IsPointInPolygon(polygon, x, z);
    }

    public static bool IsPointInPolygonFlat(List<Vector3> polygon, float x, float z)
    {
        return IsPointInPolygon(polygon, x, z);
    }

    /// <summary>Whether (x, y) lies in the polygon given as pairs of numbers.</summary>
    public static bool IsPointInPolygonFlat(double[] polygon, double x, double y)
    {
        bool inside = false;
        // An odd trailing number is ignored.
        int n = polygon.Length / 2;
        for (int i = 0, j = n - 1; i < n; j = i++)
        {
            double xi = polygon[i * 2], yi = polygon[i * 2 + 1], xj = polygon[j * 2], yj = polygon[j * 2 + 1];
            // Even-odd ray casting. The crossing test ensures yi != yj, so the division never
            // divides by zero.
            if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi) inside = !inside;
        }
        return inside;
    }

    public static bool IsPointInPolygonEnumerable(IEnumerable points, double x, double y)
    {
        List<Vector2> p = new List<Vector2>();
        foreach (object o in points)
        {
            // Items of any other type are skipped without error.
            if (o is Vector2) p.Add((Vector2)o);
            else if (o is OnlineMapsVector2d) p.Add(OnlineMapsVector2d.ToVector2((OnlineMapsVector2d)o));
        }
        bool inside = false;
        for (int i = 0, j = p.Count - 1; i < p.Count; j = i++)
        {
            if ((p[i].y > y) != (p[j].y > y) && x < (p[j].x - p[i].x) * (y - p[i].y) / (p[j].y - p[i].y) + p[i].x) inside = !inside;
        }
        return inside;
    }

    public static IEnumerable<int> Triangulate(List<Vector2> points)
    {
        return EarClipTriangulate(points);
    }

    public static List<int> TriangulateFlat(float[] points, int count, List<int> result)
    {
        List<Vector2> p = new List<Vector2>(count);
        // points must hold at least 2 * count numbers.
        for (int i = 0; i < count; i++) p.Add(new Vector2(points[i * 2], points[i * 2 + 1]));
        // The list passed in is cleared and refilled, and the same list is returned.
        result.Clear();
        result.AddRange(EarClipTriangulate(p));
        return result;
    }

    public static int LineIntersectRaw(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, out float x, out float y)
    {
        float d = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);
        x = y = 0;
        // Parallel lines return 0 and (0, 0). ua is not checked against 0..1, so the point lies on
        // the infinite lines and may be off both segments.
        if (Math.Abs(d) < float.Epsilon) return 0;
        float ua = ((x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3)) / d;
        x = x1 + ua * (x2 - x1);
        y = y1 + ua * (y2 - y1);
        return 1;
    }

    public static void ClosestPointOnSegmentParts(double px, double py, double x1, double y1, double x2, double y2, out double x, out double y)
    {
        double dx = x2 - x1, dy = y2 - y1, l = dx * dx + dy * dy;
        // A zero-length segment gives t = 0, so the result is its first point.
        double t = l > 0 ? ((px - x1) * dx + (py - y1) * dy) / l : 0;
        // Clamping keeps the result on the segment, not on the infinite line.
        t = t < 0 ? 0 : t > 1 ? 1 : t;
        x = x1 + t * dx;
        y = y1 + t * dy;
    }

    public static void FitZoomToPoints(Vector2[] points, out Vector2 center, out int zoom, Vector2 inset = default(Vector2))
    {
        FitZoomLevel(points, out center, out zoom);
    }

    public static void FitZoomToMarkers(IEnumerable<OnlineMapsMarkerBase> markers, out Vector2 center, out int zoom, Vector2 inset = default(Vector2))
    {
        List<Vector2> points = new List<Vector2>();
        foreach (OnlineMapsMarkerBase m in markers) points.Add(m.position);
        FitZoomLevel(points.ToArray(), out center, out zoom);
    }

    public static string TileQuadKey(int x, int y, int zoom)
    {
        return ToQuadKey(x, y, zoom);
    }

    public static void AppendQuadKey(int x, int y, int zoom, StringBuilder builder)
    {
        builder.Append(ToQuadKey(x, y, zoom));
    }

    public static void AppendEnumFlags(StringBuilder builder, string key, Type enumType, int value)
    {
        List<string> names = new List<string>();
        foreach (object v in Enum.GetValues(enumType))
        {
            // The cast unboxes the value, which succeeds only for enums with an int underlying
            // type.
            int f = (int)v;
            // Zero flags are skipped, and a multi-bit flag counts only when all its bits are set;
            // e.g. 5 with A=1, B=4 appends "&key=A,B".
            if (f != 0 && (value & f) == f) names.Add(Enum.GetName(enumType, v));
        }
        if (names.Count > 0) builder.Append("&").Append(key).Append("=").Append(string.Join(",", names.ToArray()));
    }

    public static List<OnlineMapsVector2d> DecodePolylineVector2d(string encoded)
    {
        List<OnlineMapsVector2d> points = new List<OnlineMapsVector2d>();
        int index = 0, lat = 0, lng = 0;
        while (index < encoded.Length)
        {
            for (int k = 0; k < 2; k++)
            {
                int shift = 0, result = 0, b;
                do
                {
                    // Each character minus 63 carries 5 bits of the value; 0x20 marks that more
                    // characters follow.
                    b = encoded[index++] - 63;
                    result |= (b & 0x1f) << shift;
                    shift += 5;
                } while (b >= 0x20 && index < encoded.Length);
                // The low bit holds the sign: result 4 gives 2, and result 3 gives -2.
                int d = (result & 1) != 0 ? ~(result >> 1) : result >> 1;
                // Values are deltas from the previous point, latitude first.
                if (k == 0) lat += d; else lng += d;
            }
            // Coordinates are stored with five decimals; e.g. 3850000 gives 38.5.
            points.Add(new OnlineMapsVector2d(lng / 1e5, lat / 1e5));
        }
        return points;
    }
}
