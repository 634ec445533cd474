/*
 * Triangulates a polygon, optionally with holes, by ear clipping over vertices held in an array
 * sorted by ascending area. TriangulatePolygon lifts 2D input to 3D and passes it on. The
 * hole-bridging helpers reserve outline capacity first and then splice each hole into the outline.
 * EarClipTriangulateFast keeps the array's live part, from sortedStart to the end, sorted by Area.
 * Each vertex's Index must equal its slot, and the Reinsert helpers keep that true after
 * neighbouring areas change.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class PolygonTriangulator
{
    /// <summary>
    /// Recomputes the node's area with ScoreTriangleArea and slides it toward the lower or upper
    /// end of [start, end) to keep Area ascending, moving each passed node one slot and fixing its
    /// Index. Equal areas are passed over. For example, with areas [1,3,5,7], if the 7 at slot 3
    /// drops to 2, then 5 and 3 move up one slot and the node lands at slot 1, giving [1,2,3,5].
    /// </summary>
    static int ReinsertNodeByFloatKey(PolygonVertex[] nodes, PolygonVertex node, int start, int end)
    {
        float oldArea = node.Area;
        node.ScoreTriangleArea();
        float newArea = node.Area;
        int probe = node.Index, slot = probe;
        if (newArea < oldArea)
        {
            probe--;
            for (; probe >= start; probe--)
            {
                PolygonVertex other = nodes[probe];
                if (other.Area < newArea)
                {
                    nodes[slot] = node;
                    break;
                }
                nodes[slot] = other;
                other.Index = slot;
                slot = probe;
            }
            // Reached only when the walk ran down to start without meeting a smaller area, so the
            // node takes the lowest slot.
            if (slot == start) nodes[slot] = node;
        }
        else
        {
            probe++;
            for (; probe < end; probe++)
            {
                PolygonVertex other = nodes[probe];
                if (other.Area > newArea)
                {
                    nodes[slot] = node;
                    break;
                }
                nodes[slot] = other;
                other.Index = slot;
                slot = probe;
            }
            // The walk ran off the end without meeting a larger area, so the node takes the last
            // slot it freed.
            if (probe == end) nodes[slot] = node;
        }
        node.Index = slot;
        return slot;
    }

    static void BridgeHoleListMinFive(List<Vector3> outline, List<List<Vector3>> holes)
    {
        if (holes == null) return;
        int extra = 0;
        // Room is reserved only for holes of five or more points, each counted as its point count
        // plus one.
        foreach (var hole in holes) if (hole != null && hole.Count >= 5) extra += hole.Count + 1;
        // Growing capacity once avoids repeated reallocation while the holes are spliced in one by
        // one.
        if (outline.Capacity < outline.Count + extra) outline.Capacity = outline.Count + extra;
        foreach (var hole in holes) BridgeHoleIntoOutlineAlt(outline, hole);
    }

    public static int[] TriangulatePolygon(List<Vector2> outline, List<List<Vector3>> holes = null, bool clockwise = true)
    {
        // A null outline or one with fewer than three points yields null rather than an index
        // array.
        if (outline == null) return null;
        if (outline.Count < 3) return null;
        // Each point keeps its x and y and gets z = 0 before the 3D path does the work.
        return TriangulatePolygon3D3(outline.Select(x => (Vector3)x).ToList(), holes, clockwise);
    }

    static void BridgeHoleListAnySize(List<Vector3> outline, List<List<Vector3>> holes)
    {
        if (holes == null) return;
        int extra = 0;
        // Unlike the five-point variant, any hole with at least one point gets room reserved.
        foreach (var hole in holes) if (hole != null && hole.Count >= 1) extra += hole.Count + 1;
        if (outline.Capacity < outline.Count + extra) outline.Capacity = outline.Count + extra;
        foreach (var hole in holes) BridgeHoleNearestPoint(outline, hole);
    }

    /// <summary>
    /// Same reordering walk as ReinsertNodeByFloatKey, but the new area comes from
    /// ComputeHeronAreaBasic.
    /// </summary>
    static int ReinsertNodeAfterRecalc(PolygonVertex[] nodes, PolygonVertex node, int start, int end)
    {
        float oldArea = node.Area;
        node.ComputeHeronAreaBasic();
        float newArea = node.Area;
        int probe = node.Index, slot = probe;
        if (newArea < oldArea)
        {
            probe--;
            for (; probe >= start; probe--)
            {
                PolygonVertex other = nodes[probe];
                if (other.Area < newArea)
                {
                    nodes[slot] = node;
                    break;
                }
                nodes[slot] = other;
                other.Index = slot;
                slot = probe;
            }
            if (slot == start) nodes[slot] = node;
        }
        else
        {
            probe++;
            for (; probe < end; probe++)
            {
                PolygonVertex other = nodes[probe];
                if (other.Area > newArea)
                {
                    nodes[slot] = node;
                    break;
                }
                nodes[slot] = other;
                other.Index = slot;
                slot = probe;
            }
            if (probe == end) nodes[slot] = node;
        }
        node.Index = slot;
        return slot;
    }

    /// <summary>
    /// Same walk again with ComputeHeronAreaBasic; the ear-clipping loop calls this one for the
    /// neighbours of each removed ear.
    /// </summary>
    static int ReinsertNodeAfterReset(PolygonVertex[] nodes, PolygonVertex node, int start, int end)
    {
        float oldArea = node.Area;
        node.ComputeHeronAreaBasic();
        float newArea = node.Area;
        int probe = node.Index, slot = probe;
        if (newArea < oldArea)
        {
            probe--;
            for (; probe >= start; probe--)
            {
                PolygonVertex other = nodes[probe];
                if (other.Area < newArea)
                {
                    nodes[slot] = node;
                    break;
                }
                nodes[slot] = other;
                other.Index = slot;
                slot = probe;
            }
            if (slot == start) nodes[slot] = node;
        }
        else
        {
            probe++;
            for (; probe < end; probe++)
            {
                PolygonVertex other = nodes[probe];
                if (other.Area > newArea)
                {
                    nodes[slot] = node;
                    break;
                }
                nodes[slot] = other;
                other.Index = slot;
                slot = probe;
            }
            if (probe == end) nodes[slot] = node;
        }
        node.Index = slot;
        return slot;
    }

    static int[] EarClipTriangulateFast(PolygonVertex[] nodes, bool clockwise)
    {
        int remaining = nodes.Length;
        // An n-vertex ring gives n - 2 triangles; for example, 5 vertices give 3 triangles and 9
        // indices.
        int total = remaining, indexCount = (total - 2) * 3;
        int[] indices = new int[indexCount];
        int written, sortedStart, searchStart;
        for (int i = 0; i < total; ++i) nodes[i].ComputeHeronAreaBasic();
        QuickSortByArea(nodes, 0, remaining - 1);
        // Index must match the slot after sorting, because the Reinsert helpers start their walk
        // from it.
        for (int i = 0; i < total; ++i) nodes[i].Index = i;
        written = 0;
        sortedStart = 0;
        searchStart = sortedStart;
        while (remaining > 2)
        {
            bool noEarFound = true;
            for (int i = searchStart; i < total; i++)
            {
                PolygonVertex ear = nodes[i];
                // While more than four vertices remain, a candidate is also rejected if
                // IsDiagonalBlocked reports true.
                if (!ear.IsConvex && !ear.EvaluateEdgeSideMid(clockwise))
                    if (remaining <= 4 || !ear.IsDiagonalBlocked())
                    {
                        // The scan resumes after this slot unless a repositioned neighbour lands
                        // earlier, as handled below.
                        searchStart = i + 1;
                        ear.WriteRingIndices(indices, ref written);
                        PolygonVertex next = ear.Next, previous = ear.Previous;
                        --remaining;
                        ear.SeverLinks();
                        next.ConnectNext(previous);
                        if (remaining > 3)
                        {
                            // Both neighbours have their IsConvex flag cleared, so they can be
                            // tested again as candidates.
                            next.IsConvex = previous.IsConvex = false;
                            int position;
                            // Shifts slots sortedStart to i - 1 up by one, overwriting the removed
                            // ear. After sortedStart is incremented, the lowest slot is never read
                            // again.
                            for (int j = i; j > sortedStart; j--)
                            {
                                PolygonVertex shifted = nodes[j - 1];
                                nodes[j] = shifted;
                                shifted.Index = j;
                            }
                            ++sortedStart;
                            position = ReinsertNodeAfterReset(nodes, previous, sortedStart, total);
                            // The scan is pulled back to the lowest slot a neighbour moved to, so
                            // it gets tested again with its new area.
                            if (searchStart > position) searchStart = position;
                            position = ReinsertNodeAfterReset(nodes, next, sortedStart, total);
                            if (searchStart > position) searchStart = position;
                        }
                        else
                        {
                            // With three vertices left, the final triangle is written from next,
                            // and remaining drops to 2, which ends the loop.
                            next.WriteRingIndices(indices, ref written);
                            previous.SeverLinks();
                            next.SeverLinks();
                            --remaining;
                        }
                        noEarFound = false;
                        break;
                    }
            }
            // A full scan with no usable ear makes the whole call return null.
            if (noEarFound) return null;
        }
        return indices;
    }
}
