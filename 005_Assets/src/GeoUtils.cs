/*
 * Static helpers for Unity map and geometry code. Longitude/latitude pairs go through
 * ToMercatorUnit into LatLonToTileXY, which FitZoomLevel uses to pick a zoom for a shape;
 * TileXYToLatLon and UnitMercatorToLatLon map tile or unit coordinates back to degrees. Planar
 * routines work on the x/z plane of Vector3 (bearings, segment intersection, winding, ray-cast hit
 * tests). EarClipTriangulate runs Area, Snip and InsideTriangle over one index buffer. The rest
 * covers scene objects, OBJ export, colours, files and strings. No mutable state is shared: every
 * member is static and the only fields are constants.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

// ReSharper disable InconsistentNaming
public static partial class GeoUtils
{
    /// <summary>
    /// Mean Earth radius in kilometres; the distance formulas multiply an angle in radians by it.
    /// </summary>
    public const float EarthRadiusKm = 6371;
    /// <summary>
    /// Equatorial circumference of the Earth in kilometres.
    /// </summary>
    public const int EarthCircumferenceKm = 40075;
    /// <summary>
    /// Half of 40000, which is 20000.
    /// </summary>
    public const int MaxPathLength = 40000 / 2;
    /// <summary>
    /// Equals π/180 in double precision; ToMercatorUnit uses it to turn latitude degrees into
    /// radians.
    /// </summary>
    public const double DegToRadFactor = 0.017453292519943295;
    /// <summary>
    /// Ninety degrees written in millionths of a degree.
    /// </summary>
    public const int MaxLatitudeE6 = 90000000;
    public const int FallbackLimit = 15000;
    /// <summary>
    /// Edge length of one map tile in pixels; TileXYToLatLon shifts it left by the zoom to get the
    /// map size.
    /// </summary>
    public const short TileSize = 256;
    public const int BytesPerMegabyte = 1024 * 1024;
    /// <summary>
    /// The same 4π divisor that ToMercatorUnit writes out inline.
    /// </summary>
    public const float MercatorScale = (float)(4 * Math.PI);

    #region Math

    /// <summary>
    /// Angle in degrees from `from` to `to`, measured counter-clockwise from +x, in the range -180
    /// to 180; (0,0) to (0,1) gives 90.
    /// </summary>
    public static float Bearing(Vector2 from, Vector2 to)
    {
        return Mathf.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Same as the Vector2 overload but on the x/z plane, so y is ignored.
    /// </summary>
    public static float Bearing(Vector3 from, Vector3 to)
    {
        return Mathf.Atan2(to.z - from.z, to.x - from.x) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Change of heading at `second` when walking first → second → third on the x/z plane.
    /// </summary>
    public static float TurnAngle(Vector3 first, Vector3 second, Vector3 third, bool absolute = true)
    {
        float firstBearing = Bearing(first, second);
        float secondBearing = Bearing(second, third);

        // The raw difference can reach ±360, so the two checks below fold it into -180..180.
        // Example: bearings 170 and -170 give 340, which becomes -20, and 20 when absolute.
        float angle = firstBearing - secondBearing;
        if (angle > 180)
        {
            angle -= 360;
        }

        if (angle < -180)
        {
            angle += 360;
        }

        if (absolute)
        {
            angle = Mathf.Abs(angle);
        }

        return angle;
    }

    /// <summary>
    /// Returns radians, not degrees: the x/z bearing plus an offset that is given in degrees.
    /// </summary>
    public static float RotateAngleRad(Vector3 from, Vector3 to, float offsetDegrees)
    {
        float angle = Mathf.Atan2(to.z - from.z, to.x - from.x);
        return angle + offsetDegrees * Mathf.Deg2Rad;
    }

    /// <summary>
    /// A NaN value fails both comparisons and comes back unchanged.
    /// </summary>
    public static double ClampToRange(double value, double min, double max)
    {
        if (value < min)
            return min;
        if (value > max)
            return max;
        return value;
    }

    public static double ClampToBounds(double value, double min, double max)
    {
        if (value < min)
            return min;
        if (value > max)
            return max;
        return value;
    }

    #endregion

    #region Utility

    /// <summary>
    ///     Converts the provided colour into the hex format, not including the leading `#`.
    /// </summary>
    /// <param name="colour">Colour instance.</param>
    /// <returns>Colour represented as a valid hex code.</returns>
    public static string ColorToHex(Color32 colour)
    {
        // Alpha is dropped and the digits are uppercase; (255,128,0) gives "FF8000". HexToColor
        // reads this format back.
        return colour.r.ToString("X2") + colour.g.ToString("X2") + colour.b.ToString("X2");
    }

    /// <summary>
    ///     Create a new game object, as a child of the provided parent.
    /// </summary>
    /// <param name="parent">Parent monobehaviour, that provides the parent game object.</param>
    /// <param name="name">Name of the new game object.</param>
    /// <returns>Reference to the created game object instance.</returns>
    public static GameObject CreateChildObject(MonoBehaviour parent, string name) =>
        CreateChildObject(parent.gameObject, name, Vector3.zero);

    /// <summary>
    ///     Create a new game object, as a child of the provided parent.
    /// </summary>
    /// <param name="parent">Parent game object.</param>
    /// <param name="name">Name of the new game object.</param>
    /// <returns>Reference to the created game object instance.</returns>
    public static GameObject CreateChildObject(GameObject parent, string name)
    {
        return CreateChildObject(parent, name, Vector3.zero);
    }

    public static GameObject CreateChildObject(GameObject parent, string name, Vector3 localPosition)
    {
        // The initializer sets parent before localPosition, so the position ends up relative to
        // the new parent.
        return new GameObject(name) { transform = { parent = parent.transform, localPosition = localPosition } };
    }

    /// <summary>
    /// Walks the hierarchy below `parent` depth first and destroys every descendant with the given
    /// name.
    /// </summary>
    public static void DestroyChildrenNamed(Transform parent, string name)
    {
        // Counts down because DestroyImmediate removes the child at once, which would shift later
        // indices in a forward loop.
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            Transform child = parent.GetChild(i);
            if (child.name == name)
            {
                // A match is destroyed with its whole subtree, so nothing under it is searched.
                UnityEngine.Object.DestroyImmediate(child.gameObject);
            }
            else
            {
                DestroyChildrenNamed(child, name);
            }
        }
    }

    #endregion

    #region Nat Extensions

    /// <summary>
    /// Inputs are x = longitude and y = latitude in degrees; the result is in kilometres.
    /// </summary>
    public static Vector2 ComputeHaversineMetrics(Vector2 from, Vector2 to)
    {
        Vector2 delta = from - to;
        double sinFrom = Math.Sin(from.y * Mathf.Deg2Rad);
        double sinTo = Math.Sin(to.y * Mathf.Deg2Rad);
        double cosFrom = Math.Cos(from.y * Mathf.Deg2Rad);
        double cosTo = Math.Cos(to.y * Mathf.Deg2Rad);
        double cosDeltaLon = Math.Cos(delta.x * Mathf.Deg2Rad);

        // Width is the spherical law-of-cosines distance between the two longitudes, taken along
        // each point's own latitude; the two results are averaged. At the equator one degree of
        // longitude gives about 111.2 km.
        double widthFrom = Math.Abs(EarthRadiusKm *
                                    Math.Acos(sinFrom * sinFrom +
                                              cosFrom * cosFrom * cosDeltaLon));
        double widthTo = Math.Abs(EarthRadiusKm *
                                  Math.Acos(sinTo * sinTo +
                                            cosTo * cosTo * cosDeltaLon));
        float width = (float)((widthFrom + widthTo) / 2d);

        // sinA·sinB + cosA·cosB is cos(latA − latB), so height is the radius times the latitude
        // difference in radians: 0° to 1° gives about 111.2 km.
        float height =
            (float)(EarthRadiusKm * Math.Acos(sinFrom * sinTo + cosFrom * cosTo));

        return new Vector2(width, height);
    }

    /// <summary>
    /// Double-precision version of the Vector2 overload with the same width and height formulas,
    /// returned through out parameters.
    /// </summary>
    public static void ComputeHaversineMetrics(double lon1, double lat1, double lon2, double lat2, out double width, out double height)
    {
        double deltaLon = lon1 - lon2;
        double sinFrom = Math.Sin(lat1 * Mathf.Deg2Rad);
        double sinTo = Math.Sin(lat2 * Mathf.Deg2Rad);
        double cosFrom = Math.Cos(lat1 * Mathf.Deg2Rad);
        double cosTo = Math.Cos(lat2 * Mathf.Deg2Rad);
        double cosDeltaLon = Math.Cos(deltaLon * Mathf.Deg2Rad);
        double widthFrom = Math.Abs(EarthRadiusKm *
                                    Math.Acos(sinFrom * sinFrom +
                                              cosFrom * cosFrom *
                                              cosDeltaLon));
        double widthTo = Math.Abs(EarthRadiusKm *
                                  Math.Acos(sinTo * sinTo +
                                            cosTo * cosTo *
                                            cosDeltaLon));
        width = (widthFrom + widthTo) / 2d;
        height = EarthRadiusKm *
                 Math.Acos(sinFrom * sinTo + cosFrom * cosTo);
    }

    /// <summary>
    /// Writes the meshes as one Wavefront OBJ text file, overwriting `path`.
    /// </summary>
    public static void ExportMeshToObj(string path, params MeshFilter[] meshFilters)
    {
        StringBuilder sb = new StringBuilder();

        int vertexOffset = 0;
        foreach (MeshFilter meshFilter in meshFilters)
        {
            // Each filter's Renderer must have at least one shared material per sub-mesh, because
            // materials are indexed by sub-mesh number below.
            Mesh mesh = meshFilter.sharedMesh;
            Material[] materials = meshFilter.GetComponent<Renderer>().sharedMaterials;

            sb.Append("g ").Append(meshFilter.name).Append("\n");
            foreach (Vector3 vertex in mesh.vertices)
            {
                // Invariant culture keeps '.' as the decimal separator whatever the system locale
                // is.
                sb.Append("v ").Append(vertex.x.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(" ")
                    .Append(vertex.y.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(" ")
                    .Append(vertex.z.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append("\n");
            }

            sb.Append("\n");

            foreach (Vector3 normal in mesh.normals)
            {
                sb.Append("vn ").Append(normal.x.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(" ")
                    .Append(normal.y.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(" ")
                    .Append(normal.z.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append("\n");
            }

            sb.Append("\n");

            foreach (Vector2 uv in mesh.uv)
            {
                sb.Append("vt ").Append(uv.x.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(" ")
                    .Append(uv.y.ToString(System.Globalization.CultureInfo.InvariantCulture))
                    .Append("\n");
            }

            for (int subMesh = 0; subMesh < mesh.subMeshCount; subMesh++)
            {
                sb.Append("\nusemtl ").Append(materials[subMesh].name).Append("\n");
                sb.Append("usemap ").Append(materials[subMesh].name).Append("\n");

                int[] triangles = mesh.GetTriangles(subMesh);

                for (int t = 0; t < triangles.Length; t += 3)
                {
                    // OBJ indices are 1-based and global across the file, so each index gets +1
                    // plus the count of vertices written for earlier meshes. The same number is
                    // used for position, UV and normal.
                    int first = triangles[t] + 1 + vertexOffset;
                    int second = triangles[t + 1] + 1 + vertexOffset;
                    int third = triangles[t + 2] + 1 + vertexOffset;
                    sb.Append("f ").Append(first)
                        .Append("/")
                        .Append(first)
                        .Append("/")
                        .Append(first);
                    sb.Append(" ").Append(second)
                        .Append("/")
                        .Append(second)
                        .Append("/")
                        .Append(second);
                    sb.Append(" ").Append(third)
                        .Append("/")
                        .Append(third)
                        .Append("/")
                        .Append(third)
                        .Append("\n");
                }
            }

            sb.Append("\n");

            // The offset grows by the normal count, which matches the vertex count written above
            // only when the mesh has one normal per vertex.
            vertexOffset += mesh.normals.Length;
        }

        StreamWriter writer = new StreamWriter(path);
        writer.Write(sb.ToString());
        writer.Close();
    }

    /// <summary>
    ///     Calculate the centre of a series of longitude/latitude pairs, and the highest zoom level
    ///     at which all of them fit into the capture area.
    /// </summary>
    /// <param name="coordinates">Flat array of longitude/latitude pairs.</param>
    /// <param name="centre">Centre of the input shape.</param>
    /// <param name="zoom">Default zoom level to use when capturing the shape.</param>
    public static void FitZoomLevel(double[] coordinates, out Vector2 centre, out int zoom)
    {
        // Sentinels start the bounding box. An empty array keeps them, which gives centre (0,0)
        // and zoom 20 because no point can fail the test.
        double minX = float.MaxValue;
        double minY = float.MaxValue;
        double maxX = float.MinValue;
        double maxY = float.MinValue;
        // Expects an even-length array of longitude, latitude pairs; an odd length reads past the
        // end.
        for (int i = 0; i < coordinates.Length; i += 2)
        {
            double x = coordinates[i];
            double y = coordinates[i + 1];

            if (x < minX)
            {
                minX = x;
            }

            if (y < minY)
            {
                minY = y;
            }

            if (x > maxX)
            {
                maxX = x;
            }

            if (y > maxY)
            {
                maxY = y;
            }
        }

        double width = maxX - minX;
        double height = maxY - minY;
        // The centre is the middle of the bounding box, not the mean of the points: longitudes
        // 10..20 give 15.
        double centreX = width / 2 + minX;
        double centreY = height / 2 + minY;

        centre = new Vector2((float)centreX, (float)centreY);

        // The window is 1024 in each axis; dividing by 256 and halving gives 2.
        const int areaWidth = 32 * 32; //1024
        const int areaHeight = 32 * 32; //1024
        float halfAreaTilesX = areaWidth / 256f / 2;
        float halfAreaTilesY = areaHeight / 256f / 2;

        // Tries zooms from 20 down to 5 and keeps the first at which every point fits, so the most
        // zoomed-in fit wins.
        for (int i = QUAD_TREE_MAX_LEVEL; i > 4; i--)
        {
            bool fits = true;
            double centreTileX, centreTileY;
            LatLonToTileXY(centreX, centreY, i, out centreTileX, out centreTileY);
            for (int n = 0; n < coordinates.Length; n += 2)
            {
                double pointX = coordinates[n];
                double pointY = coordinates[n + 1];
                double tileX, tileY;
                LatLonToTileXY(pointX, pointY, i, out tileX, out tileY);
                // Shifts each tile coordinate so the centre lands at 2. A point fits when the
                // shifted value lies between 0 and 1024 on both axes.
                tileX -= centreTileX - halfAreaTilesX;
                tileY -= centreTileY - halfAreaTilesY;
                if (tileX < 0 || tileY < 0 || tileX > areaWidth || tileY > areaHeight)
                {
                    fits = false;
                    break;
                }
            }

            if (fits)
            {
                zoom = i;
                return;
            }
        }

        // Used when no zoom from 20 to 5 fits.
        zoom = 3;
    }

    /// <summary>
    ///     Calculate the centre of a series of longitude/latitude points, and the highest zoom level
    ///     at which all of them fit into the capture area.
    /// </summary>
    /// <param name="points">Array of shape coordinates.</param>
    /// <param name="centre">Centre of the input shape.</param>
    /// <param name="zoom">Default zoom level to use when capturing the shape.</param>
    public static void FitZoomLevel(Vector2[] points, out Vector2 centre, out int zoom)
    {
        float minX = float.MaxValue;
        float minY = float.MaxValue;
        float maxX = float.MinValue;
        float maxY = float.MinValue;
        foreach (Vector2 point in points)
        {
            if (point.x < minX)
            {
                minX = point.x;
            }

            if (point.y < minY)
            {
                minY = point.y;
            }

            if (point.x > maxX)
            {
                maxX = point.x;
            }

            if (point.y > maxY)
            {
                maxY = point.y;
            }
        }

        // Same bounding-box and zoom search as the double[] overload, with x as longitude and y as
        // latitude.
        float width = maxX - minX;
        float height = maxY - minY;
        double centreX = width / 2 + minX;
        double centreY = height / 2 + minY;

        centre = new Vector2((float)centreX, (float)centreY);

        const int areaWidth = 32 * 32; //1024
        const int areaHeight = 32 * 32; //1024
        float halfAreaTilesX = areaWidth / 256f / 2;
        float halfAreaTilesY = areaHeight / 256f / 2;

        for (int i = QUAD_TREE_MAX_LEVEL; i > 4; i--)
        {
            bool fits = true;
            double centreTileX, centreTileY;
            LatLonToTileXY(centreX, centreY, i, out centreTileX, out centreTileY);
            foreach (Vector2 point in points)
            {
                double tileX, tileY;
                LatLonToTileXY(point.x, point.y, i, out tileX, out tileY);
                tileX -= centreTileX - halfAreaTilesX;
                tileY -= centreTileY - halfAreaTilesY;
                if (tileX < 0 || tileY < 0 || tileX > areaWidth || tileY > areaHeight)
                {
                    fits = false;
                    break;
                }
            }

            if (fits)
            {
                zoom = i;
                return;
            }
        }

        zoom = 3;
    }


    /// <summary>
    /// Total size in bytes of every file below the directory, found by recursing into each
    /// subdirectory.
    /// </summary>
    public static long DirectorySize(DirectoryInfo directory)
    {
        return directory.GetFiles().Sum(fi => fi.Length) +
               directory.GetDirectories().Sum(dir => DirectorySize(dir));
    }

    public static long DirectorySize(string path)
    {
        return DirectorySize(new DirectoryInfo(path));
    }

    public static long DirectorySizeMegabytes(string path)
    {
        // Integer division truncates, so 1.5 MB reports as 1.
        return DirectorySize(path) / 1024 / 1024;
    }

    #endregion

    #region Vector Maths

    /// <summary>
    /// Intersects segment a1–a2 with segment b1–b2. Result codes: -2 lines cross outside a segment,
    /// -1 parallel, 0 collinear, 1 segments intersect.
    /// </summary>
    public static Vector2 SegmentIntersection(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out int result)
    {
        const int NoIntersection = -2;
        const int Parallel = -1;
        const int Collinear = 0;
        const int Intersecting = 1;
        result = NoIntersection;
        Vector2 point = default(Vector2);

        float numerator = (b2.x - b1.x) * (a1.y - b1.y) -
                          (b2.y - b1.y) * (a1.x - b1.x);

        float denominator =
            (b2.y - b1.y) * (a2.x - a1.x) -
            (b2.x - b1.x) * (a2.y - a1.y);

        // `ratio` is the position along a where the lines meet (0 at a1, 1 at a2). When the
        // denominator is zero it is infinite or NaN, but only the two branches that ignore it use
        // that case.
        float ratio = numerator / denominator;

        if (denominator == 0 && numerator != 0)
        {
            result = Parallel;
        }
        else if (numerator == 0 && denominator == 0)
        {
            result = Collinear;
        }
        else
        {
            // The point is the crossing of the infinite lines and is also returned when the result
            // stays -2; parallel and collinear cases return (0,0). Example: a (0,0)-(2,0) and b
            // (1,-1)-(1,1) give numerator 2 and denominator 4, so both ratios are 0.5, the point
            // is (1,0) and the result is 1.
            point.x = a1.x + ratio * (a2.x - a1.x);
            point.y = a1.y + ratio * (a2.y - a1.y);
            float ratioB = ((a2.x - a1.x) * (a1.y - b1.y) -
                            (a2.y - a1.y) * (a1.x - b1.x)) / denominator;
            if (ratio >= 0 && ratio <= 1 &&
                ratioB >= 0 && ratioB <= 1)
            {
                result = Intersecting;
            }
        }

        return point;
    }

    public static Vector2 SegmentIntersection
        (Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2, out int result)
    {
        // Drops y, so the returned Vector2 holds (x, z).
        return SegmentIntersection(new Vector2(a1.x, a1.z), new Vector2(a2.x, a2.z),
            new Vector2(b1.x, b1.z), new Vector2(b2.x, b2.z), out result);
    }

    public static Rect BoundsOfPoints(List<Vector3> points)
    {
        // x and y are set before xMax and yMax because the max setters resize relative to the
        // current origin. An empty list makes Min throw.
        return new Rect
        {
            x = points.Min(p => p.x),
            y = points.Min(p => p.z),
            xMax = points.Max(p => p.x),
            yMax = points.Max(p => p.z)
        };
    }

    public static Color HexToColor(string hex)
    {
        // Expects at least six hex digits with no leading '#'; alpha is always opaque.
        var r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        var g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        var b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        return new Color32(r, g, b, 0xFF);
    }

    /// <summary>
    /// Sign of the x/z cross product of (b − a) and (c − a); collinear points return false.
    /// </summary>
    public static bool IsCounterClockwise(Vector3 a, Vector3 b, Vector3 c) =>
        ((b.x - a.x) * (c.z - a.z) -
         (c.x - a.x) * (b.z - a.z)) > 0;


    /// <summary>
    /// Shoelace-style sum over the first `count` points, wrapping the last back to the first.
    /// Positive means clockwise with z drawn upward: (0,0),(0,1),(1,1),(1,0) in x,z sums to 2. A
    /// count of zero returns false.
    /// </summary>
    public static bool IsClockwise(Vector3[] points, int count)
    {
        double sum = 0;
        for (int i = 0; i < count; i++)
        {
            Vector3 current = points[i];
            Vector3 next = points[(i + 1) % count];
            sum += (next.x - current.x) * (next.z + current.z);
        }

        return sum > 0;
    }

    #endregion

    #region Pointer Hit Test

    /// <summary>
    ///     Check if a vector location is contained within the polygon.
    /// </summary>
    /// <param name="polygon">Polygon collection.</param>
    /// <param name="x">Vector x position.</param>
    /// <param name="z">Vector z position.</param>
    /// <returns>True if in shape, false otherwise.</returns>
    public static bool IsPointInPolygon(Vector3[] polygon, float x, float z)
    {
        int i, j;
        bool inside = false;
        // Even-odd ray cast toward +x on the x/z plane; j trails i and starts at the last vertex,
        // so the closing edge is included.
        for (i = 0, j = polygon.Length - 1;
             i < polygon.Length;
             j = i++)
        {
            // The half-open test (lower ≤ z < upper) counts a vertex shared by two edges once. It
            // also skips horizontal edges, so the division below never divides by zero.
            if (((polygon[i].z <= z) && (z < polygon[j].z)) ||
                ((polygon[j].z <= z) && (z < polygon[i].z)))
            {
                // Toggles when the edge's crossing with the line through z lies to the right of x.
                if (x < (polygon[j].x - polygon[i].x) *
                    (z - polygon[i].z) / (polygon[j].z - polygon[i].z) +
                    polygon[i].x)
                {
                    inside = !inside;
                }
            }
        }

        return inside;
    }

    /// <summary>
    /// Same test as above, but only over the first `count` vertices.
    /// </summary>
    public static bool IsPointInPolygon(Vector3[] polygon, int count, float x, float z)
    {
        int i, j;
        bool inside = false;
        for (i = 0, j = count - 1;
             i < count;
             j = i++)
        {
            if (((polygon[i].z <= z) && (z < polygon[j].z)) ||
                ((polygon[j].z <= z) && (z < polygon[i].z)))
            {
                if (x < (polygon[j].x - polygon[i].x) *
                    (z - polygon[i].z) / (polygon[j].z - polygon[i].z) +
                    polygon[i].x)
                {
                    inside = !inside;
                }
            }
        }

        return inside;
    }

    /// <summary>
    ///     Check if a vector location is contained within the polygon.
    /// </summary>
    /// <param name="polygon">Polygon collection.</param>
    /// <param name="x">Vector x position.</param>
    /// <param name="z">Vector z position.</param>
    /// <returns>True if in shape, false otherwise.</returns>
    public static bool IsPointInPolygon(List<Vector3> polygon, float x, float z)
    {
        int i, j;
        bool inside = false;
        for (i = 0, j = polygon.Count - 1;
             i < polygon.Count;
             j = i++)
        {
            if (((polygon[i].z <= z) && (z < polygon[j].z)) ||
                ((polygon[j].z <= z) && (z < polygon[i].z)))
            {
                if (x < (polygon[j].x - polygon[i].x) *
                    (z - polygon[i].z) / (polygon[j].z - polygon[i].z) +
                    polygon[i].x)
                {
                    inside = !inside;
                }
            }
        }

        return inside;
    }

    /// <summary>
    ///     Check if a vector location is contained within the polygon.
    /// </summary>
    /// <param name="polygon">Polygon collection.</param>
    /// <param name="point">Vector3 position.</param>
    /// <returns>True if in shape, false otherwise.</returns>
    public static bool IsPointInPolygon(List<Vector3> polygon, Vector3 point) =>
        IsPointInPolygon(polygon, point.x, point.z);

    #endregion

    #region Map Helpers

    /// <summary>
    /// Floors each axis to a 5-unit cell, then shifts x by 180 and flips y from 90. Example: (12.3,
    /// 47.8) gives (190, 45) and x = -0.1 gives 175.
    /// </summary>
    public static Vector2 SnapToFiveDegreeCell(Vector2 position)
        => new Vector2(Mathf.FloorToInt(position.x / GRID_PART_SIZE) * GRID_PART_SIZE + 180,
            90 - Mathf.FloorToInt(position.y / GRID_PART_SIZE) * GRID_PART_SIZE);

    #endregion

    #region WMTS

    /// <summary>
    /// Web Mercator in the 0..1 range: x 0 at -180° and 1 at 180°, y 0.5 at the equator, growing
    /// southward. Both inputs are overwritten.
    /// </summary>
    public static void ToMercatorUnit(ref double x, ref double y)
    {
        double sinLat = Math.Sin(y * DegToRadFactor);
        x = (x + 180) / 360;
        // At ±90° latitude the log term is infinite; LatLonToTileXY clamps the result.
        y = 0.5 - Math.Log((1 + sinLat) / (1 - sinLat)) / (4 * Math.PI);
    }

    public static void ToMercatorUnit(double x, double y, out double unitX, out double unitY)
    {
        double sinLat = Math.Sin(y * DegToRadFactor);
        unitX = (x + 180) / 360;
        unitY = 0.5 - Math.Log((1 + sinLat) / (1 - sinLat)) / (4 * Math.PI);
    }

    /// <summary>
    /// Converts a longitude/latitude pair into tile coordinates at the given zoom level.
    /// </summary>
    public static void LatLonToTileXY(double lon, double lat, int zoom, out double tileX, out double tileY)
    {
        ToMercatorUnit(ref lon, ref lat);

        // Map size in pixels at this zoom; the uint shift only fits up to zoom 23.
        uint mapSize = WMTS_IMAGE_SIZE << zoom;
        // Adds half a pixel and clamps to the map, then divides by the tile size. Example: zoom 1,
        // lon 0, lat 0 gives 256.5 / 256 ≈ 1.002 for both axes.
        double pixelX = ClampToRange(lon * mapSize + 0.5, 0, mapSize - 1);
        double pixelY = ClampToRange(lat * mapSize + 0.5, 0, mapSize - 1);
        tileX = (pixelX / WMTS_IMAGE_SIZE);
        tileY = (pixelY / WMTS_IMAGE_SIZE);
    }

    public static int ClampTextureSize(int size, int min = 32, int max = 4096)
    {
        return Mathf.Clamp(size, min, max);
    }

    public static int ClampToPowerOfTwoSize(int size, int min = 32, int max = 4096)
    {
        // Rounds to the nearest power of two before clamping: 300 gives 256 and 400 gives 512.
        return Mathf.Clamp(Mathf.ClosestPowerOfTwo(size), min, max);
    }

    /// <summary>
    /// Convert the provided unit Mercator coordinates to longitude/latitude values.
    /// </summary>
    public static void UnitMercatorToLatLon(double unitX, double unitY, out double x, out double y)
    {
        // Works at zoom 20: the unit values are scaled to pixels with the same half-pixel offset
        // and clamp, turned into tile units, then converted back to degrees.
        uint mapSize = WMTS_IMAGE_SIZE << QUAD_TREE_MAX_LEVEL;
        double pixelX = ClampToRange(unitX * mapSize + 0.5, 0, mapSize - 1);
        double pixelY = ClampToRange(unitY * mapSize + 0.5, 0, mapSize - 1);
        unitX = pixelX / WMTS_IMAGE_SIZE;
        unitY = pixelY / WMTS_IMAGE_SIZE;
        TileXYToLatLon(unitX, unitY, QUAD_TREE_MAX_LEVEL, out x, out y);
    }

    /// <summary>
    /// Projects onto the segment's unit direction, where Dot(direction, direction) is 1, and clamps
    /// the distance to 0..length. Point (1,1) on (0,0)-(2,0) gives (1,0).
    /// </summary>
    public static Vector2 ClosestPointOnSegment(Vector2 point, Vector2 start, Vector2 end)
    {
        Vector2 segment = end - start;
        Vector2 direction = segment.normalized;
        float projection = Vector2.Dot(point - start, direction) / Vector2.Dot(direction, direction);
        return start + (Mathf.Clamp(projection, 0, segment.magnitude) * direction);
    }

    /// <summary>
    /// Moves the value by whole ranges until it lies within [min, max]; 370 in [0, 360] gives 10.
    /// The loop needs max greater than min.
    /// </summary>
    public static double WrapValue(double value, double min, double max)
    {
        // Infinite or NaN inputs are returned unchanged, because they can never be brought into
        // range.
        if (double.IsInfinity(value) ||
            double.IsInfinity(min) ||
            double.IsInfinity(max) ||
            double.IsNaN(value) ||
            double.IsNaN(min) ||
            double.IsNaN(max))
            return value;

        double range = max - min;
        while (value < min || value > max)
        {
            if (value < min)
                value += range;
            else if (value > max)
                value -= range;
        }

        return value;
    }

    #endregion

    #region Misc

    public static string ReplaceAll(string text, string[] oldValues, string newValue)
    {
        // Replacements run in order over the growing result, so "a"→"b" followed by "b"→"c" turns
        // an "a" into "c".
        foreach (string oldValue in oldValues)
        {
            text = text.Replace(oldValue, newValue);
        }

        return text;
    }

    /// <summary>
    /// Pairs old and new values by index; newValues must be at least as long as oldValues.
    /// </summary>
    public static string ReplaceAll(string text, string[] oldValues, string[] newValues)
    {
        for (int i = 0; i < oldValues.Length; i++)
        {
            text = text.Replace(oldValues[i], newValues[i]);
        }

        return text;
    }

    public static void DeleteDirectoryQuietly(string path)
    {
        try
        {
            // Deletes the directory recursively; every exception, including a missing directory,
            // is swallowed.
            Directory.Delete(path, true);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Makes up to `retries` delete attempts, sleeping 10 ms after each failure. Stops at the first
    /// success and gives up silently after the last failure.
    /// </summary>
    public static void DeleteFileWithRetries(string path, int retries = 10)
    {
        while (retries-- > 0)
        {
            try
            {
                File.Delete(path);
                break;
            }
            catch (Exception)
            {
                System.Threading.Thread.Sleep(10);
            }
        }
    }

    public static List<T> TakeAndRemoveRange<T>(List<T> list, int index, int count = 1)
    {
        // Copies the items before removing them; RemoveRange throws if index plus count runs past
        // the end.
        List<T> taken = list.Skip(index).Take(count).ToList();
        list.RemoveRange(index, count);

        return taken;
    }

    public static Color ParseColorName(string text)
    {
        // Null text throws here, outside the try. The comparisons below are case-insensitive
        // because of this line.
        text = text.ToLower();

        if (text == "black") return Color.black;
        if (text == "blue") return Color.blue;
        if (text == "cyan") return Color.cyan;
        if (text == "gray") return Color.gray;
        if (text == "green") return Color.green;
        if (text == "magenta") return Color.magenta;
        if (text == "red") return Color.red;
        if (text == "white") return Color.white;
        if (text == "yellow") return Color.yellow;

        try
        {
            // The first character is skipped whatever it is, and short input is padded with zeros:
            // "#f0" becomes "f00000", which is (240,0,0).
            string hex = (text + "000000").Substring(1, 6);
            byte[] bytes = Enumerable.Range(0, hex.Length)
                .Where(x => (x % 2) == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
            return new Color32(bytes[0], bytes[1], bytes[2], 0xFF);
        }
        catch
        {
            // Invalid hex digits or text shorter than one character land here.
            return Color.white;
        }
    }

    #endregion

    #region MapBoxMaths

    /// <summary>
    /// Highest zoom that FitZoomLevel tries and the fixed zoom used by UnitMercatorToLatLon.
    /// </summary>
    private const int QUAD_TREE_MAX_LEVEL = 20;
    /// <summary>
    /// Cell size used by SnapToFiveDegreeCell.
    /// </summary>
    private const int GRID_PART_SIZE = 5;
    /// <summary>
    /// Tile edge in pixels; as a uint it makes the map-size shifts unsigned.
    /// </summary>
    private const uint WMTS_IMAGE_SIZE = 256; //default

    /// <summary>
    /// Inverse of LatLonToTileXY. The x pixel wraps into the map and the y pixel is clamped. The
    /// int shift here holds up to zoom 22.
    /// </summary>
    public static void TileXYToLatLon(double tileX, double tileY, int zoom, out double lon,
        out double lat)
    {
        double mapSize = TileSize << zoom;
        lon =
            360d * (WrapValue(tileX * WMTS_IMAGE_SIZE, 0, mapSize - 1) / mapSize - 0.5);
        // Inverse Mercator: at the map centre the exponent is 0 and atan(1) = π/4, giving 90 − 90
        // = 0°.
        lat = 90d - 360d * (Math.Atan(Math.Exp(-(0.5 - (ClampToRange(tileY * WMTS_IMAGE_SIZE, 0, mapSize - 1) / mapSize)) * 2 * Math.PI)) / Math.PI);
    }

    /// <summary>
    /// Builds one digit per zoom level, from the most significant bit down, as x bit + 2 × y bit.
    /// Example: x=3, y=5, zoom 3 gives "213". Zoom 0 gives an empty string.
    /// </summary>
    public static string ToQuadKey(int x, int y, int zoom)
    {
        StringBuilder quadKey = new StringBuilder();
        for (int i = zoom; i > 0; i--)
        {
            char digit = '0';
            int mask = 1 << (i - 1);
            if ((x & mask) != 0)
                digit++;

            if ((y & mask) != 0)
            {
                digit++;
                digit++;
            }

            quadKey.Append(digit);
        }

        return quadKey.ToString();
    }

    #endregion

    #region Triangle Triangulation

    /// <summary>
    /// Signed shoelace area; positive means counter-clockwise with y upward.
    /// </summary>
    private static float Area(List<Vector2> points)
    {
        int count = points.Count;
        float sum = 0.0f;
        int previous = count - 1;
        for (int current = 0; current < count; previous = current++)
        {
            Vector2 previousPoint = points[previous];
            Vector2 currentPoint = points[current];
            sum += previousPoint.x * currentPoint.y - currentPoint.x * previousPoint.y;
        }

        return sum * 0.5f;
    }

    /// <summary>
    /// True when p is on the left of, or on, all three edges, which is inside or on the border of a
    /// counter-clockwise triangle.
    /// </summary>
    private static bool InsideTriangle(Vector2 a, Vector2 b, Vector2 c, Vector2 p)
    {
        float crossBC = ((c.x - b.x) * (p.y - b.y)) -
                        ((c.y - b.y) * (p.x - b.x));
        float crossAB = ((b.x - a.x) * (p.y - a.y)) -
                        ((b.y - a.y) * (p.x - a.x));
        float crossCA = ((a.x - c.x) * (p.y - c.y)) -
                        ((a.y - c.y) * (p.x - c.x));

        return crossBC >= 0.0f && crossCA >= 0.0f && crossAB >= 0.0f;
    }

    /// <summary>
    /// u, v and w are positions in `indices`, not point numbers. The ear is rejected if it is
    /// clockwise or degenerate (cross product below Mathf.Epsilon) or if any other remaining vertex
    /// lies in it.
    /// </summary>
    private static bool Snip(List<Vector2> points, int u, int v, int w, int count,
        int[] indices)
    {
        Vector2 a = points[indices[u]];
        Vector2 b = points[indices[v]];
        Vector2 c = points[indices[w]];
        if (Mathf.Epsilon > (b.x - a.x) * (c.y - a.y) -
            (b.y - a.y) * (c.x - a.x))
        {
            return false;
        }

        for (int p = 0; p < count; p++)
        {
            if ((p != u) && (p != v) && (p != w) &&
                InsideTriangle(a, b, c, points[indices[p]]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns indices into `points`, three per triangle; fewer than three points give an empty
    /// result.
    /// </summary>
    public static IEnumerable<int> EarClipTriangulate(List<Vector2> points)
    {
        List<int> result = new List<int>();
        int pointCount = points.Count;
        if (pointCount < 3)
            return result;
        int[] indices = new int[pointCount];
        int target;
        int attempts;
        int i;
        int j;
        // Orders the indices so the polygon is walked counter-clockwise, which Snip relies on.
        if (Area(points) > 0.0)
        {
            for (i = 0; i < pointCount; i++)
                indices[i] = i;
        }
        else
        {
            for (j = 0; j < pointCount; j++)
                indices[j] = pointCount - 1 - j;
        }

        int remaining = pointCount;
        // Each failed candidate uses up one attempt; 2 × remaining failures in a row end the loop
        // and return the triangles found so far, in emitted order.
        attempts = 2 * remaining;
        // v starts at the last vertex, so with four points the first candidate is (3, 0, 1).
        int v = remaining - 1;
        while (remaining > 2)
        {
            if ((attempts--) <= 0)
                return result;
            int u = v;
            if (remaining <= u)
                u = 0;
            v = u + 1;
            if (remaining <= v)
                v = 0;
            int w = v + 1;
            if (remaining <= w)
                w = 0;
            if (Snip(points, u, v, w, remaining, indices))
            {
                result.Add(indices[u]);
                result.Add(indices[v]);
                result.Add(indices[w]);
                // Removes ear tip v by shifting later entries down one place, then resets the
                // attempt budget.
                target = v;
                for (j = v + 1; j < remaining; j++)
                    indices[target++] = indices[j];
                remaining--;
                attempts = 2 * remaining;
            }
        }

        // Reversing the whole list also reverses the vertex order inside each triangle.
        result.Reverse();
        return result;
    }

    #endregion
}
