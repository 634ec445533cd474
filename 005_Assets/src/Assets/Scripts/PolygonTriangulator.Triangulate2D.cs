/*
 * Lifts a 2D outline to z = 0 and passes it, with optional holes, to the ring triangulator; a
 * helper reserves list room, then bridges each hole into the outline.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class PolygonTriangulator
{
    public static int[] TriangulatePolygon2D(List<Vector2> points, List<List<Vector3>> holes = null, bool clockwise = true)
    {
        if (points == null) {
            return null;
        }
        if (points.Count < 3)
        {
            return null;
        }
        return TriangulateRing(points.Select(point => new Vector3(point.x, point.y, 0)).ToList(), holes, clockwise);
    }

    private static void AddHolesMinThreePoints(List<Vector3> points, List<List<Vector3>> holes)
    {
        if (holes == null) {
            return;
        }
        int extraCapacity = 0;
        foreach (List<Vector3> hole in holes)
        {
            if (hole != null && hole.Count >= 3) {
                // A four-point hole reserves five slots; null or shorter holes reserve none.
                extraCapacity += hole.Count + 1;
            }
        }
        // Capacity only grows, so a larger existing buffer is kept.
        if (points.Capacity < points.Count + extraCapacity) {
            points.Capacity = points.Count + extraCapacity;
        }
        foreach (List<Vector3> hole in holes)
        {
            BridgeHoleFloatBounds(points, hole);
        }
    }
}
