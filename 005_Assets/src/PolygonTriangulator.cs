/*
 * Triangulates a polygon outline, optionally with holes, into an array of vertex indices by ear
 * clipping. Holes are first spliced into the outline list. A bridging routine picks an outline
 * vertex near the hole's XZ bounding-box centre and a hole vertex near that outline vertex, then
 * inserts the rotated hole after a duplicated outline vertex so the outline and hole become one
 * loop. The merge routines reserve list capacity and pass every hole to one bridging routine.
 * During clipping the vertex array is kept in ascending Area order over a live range that shrinks
 * from the front, and the reinsert routines move a vertex whose area changed back into order. The
 * 2D entry points lift each (x, y) point to (x, 0, y) and hand the new list on.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;

public partial class PolygonTriangulator
{
    
    #region Heap management

    /// <summary>
    /// Moves one vertex to its sorted slot after its area changes, assuming nodes[start, end) is
    /// ascending by Area and node.Index is the node's current slot. A smaller area walks toward
    /// start, shifting larger neighbours one slot up. Otherwise it walks toward end, shifting
    /// smaller ones down. It stops at the first neighbour that is already in order. Example: areas
    /// [1,3,5,7] with the 7 at slot 3 dropping to 2 shifts 5 and 3 up and stops at 1, giving
    /// [1,2,3,5] and returning 1.
    /// </summary>
    private static int ReinsertNodeForward(PolygonVertex[] nodes, PolygonVertex node, int start, int end)
    {
        // The old area is kept so the comparison after recalculation can choose the direction of
        // the move.
        float prioOld = node.Area;
        node.RecalculateTriangleArea();
        float nextPrio = node.Area;
        int current = node.Index;
        int next = current;
        if (nextPrio < prioOld)
        {
            current--;
            while (current >= start)
            {
                PolygonVertex other = nodes[current];

                // Ties do not stop the walk, so a node with an equal area ends up in front of its
                // equals.
                if (other.Area < nextPrio)
                {
                    nodes[next] = node;
                    break;
                }

                nodes[next] = other;
                // Every shifted neighbour gets its Index updated so later reinserts start from the
                // right slot.
                other.Index = next;
                next = current;
                current--;
            }
            // This covers the walk running off the front, and also a node that already sat at
            // start. Neither path reaches the break that writes the node.
            if (next == start)
            {
                nodes[next] = node;
            }
        }
        else
        {
            current++;
            while (current < end)
            {
                PolygonVertex other = nodes[current];

                if (other.Area > nextPrio)
                {
                    nodes[next] = node;
                    break;
                }

                nodes[next] = other;
                other.Index = next;
                next = current;
                current++;
            }
            // The walk reached the end without a break, so the node goes into the last slot that
            // was vacated.
            if (current == end)
            {
                nodes[next] = node;
            }
        }
        // Index must match the node's slot, because the next reinsert of this node starts from it.
        node.Index = next;
        return next;
    }
    
    #endregion
    
    #region API
    /// <summary>
    /// Returns null for a null outline or one with fewer than two points. Otherwise it merges the
    /// holes into the outline list, builds one vertex per point and hands the vertices to the ear
    /// clipper. The caller's outline list is modified in place by the merge.
    /// </summary>
    public static int[] TriangulatePolygon3D2(System.Collections.Generic.List<UnityEngine.Vector3> outline,
                                    System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3>> holes = null,
                                    bool clockwise = true)
    {
        if (outline == null) return null;
        int numCoords = outline.Count;
        if (numCoords < 2) return null;

        AddHolesMinThreePoints(outline, holes);
        // The count is read again after the merge call so the vertex array matches the list as it
        // now stands.
        numCoords = outline.Count;

        if (numCoords == 1)
        {
            // An outline with exactly one vertex at this point gets a fixed seven-entry array, and
            // no vertices are built.
            return new int[] { 0, 3, 0, 0, 0, 0, 0 };
        }


        // Initialize points.
        PolygonVertex[] nodes = new PolygonVertex[numCoords];
        // Each new vertex is given the one created just before it (null for the first). After the
        // loop the first vertex is given the last one, which links the two ends of the sequence.
        PolygonVertex last = null;
        for (int i = 0; i < numCoords; i++)
        {
            PolygonVertex vertex = new PolygonVertex(i, outline[i]);

            vertex.JoinNext(last);
            nodes[i] = vertex;
            last = vertex;
        }
        nodes[0].ConnectNext(last);

        return EarClipStripTriangulate(nodes, clockwise);
    }

    /// <summary>
    /// Uses the same shifting walk as ReinsertNodeForward and returns the node's new slot. It
    /// differs only in recomputing the area with ComputeHeronAreaFast.
    /// </summary>
    private static int ReinsertNodeBackward(PolygonVertex[] nodes, PolygonVertex node, int start, int end)
    {
        float prioOld = node.Area;
        node.ComputeHeronAreaFast();
        float nextPrio = node.Area;

        int current = node.Index;

        int next = current;

        if (nextPrio < prioOld)
        {
            current--;
            while (current >= start)
            {
                PolygonVertex other = nodes[current];

                if (other.Area < nextPrio)
                {
                    nodes[next] = node;
                    break;
                }

                nodes[next] = other;
                other.Index = next;
                next = current;
                current--;
            }
            if (next == start)
            {
                nodes[next] = node;
            }
        }
        else
        {
            current++;
            while (current < end)
            {
                PolygonVertex other = nodes[current];

                if (other.Area > nextPrio)
                {
                    nodes[next] = node;
                    break;
                }
                nodes[next] = other;
                other.Index = next;
                next = current;
                current++;
            }
            if (current == end)
            {
                nodes[next] = node;
            }
        }
        node.Index = next;
        return next;
    }
    #endregion
    
    #region CombineData
    /// <summary>
    /// Reserves room for the holes, then passes each hole to BridgeHoleMinThree. Null holes and
    /// holes under five points add nothing to the reservation. Each counted hole adds Count + 1,
    /// plus 1 overall. Example: outline of 10, holes of 6 and 3 points: extra = 1 + 7 = 8, so
    /// capacity becomes at least 18.
    /// </summary>
    private static void MergeHolesMinFive(System.Collections.Generic.List<UnityEngine.Vector3> outline, System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3>> holes)
    {
        if (holes == null) return;
        int extraCapacity = 1; // likely too much memory allocation, but we need to be on the safe side
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            if (hole != null)
            {
                if (hole.Count < 5) continue;
                extraCapacity += hole.Count + 1;
            }
        }
        // Capacity is only a hint: List<T> grows on its own if the splices add more than was
        // reserved. Raising it up front avoids repeated reallocation during the inserts.
        if (
            outline.Capacity <
            outline.Count + extraCapacity

        )
        {
            outline.Capacity = outline.Count + extraCapacity;
        }
        // Every hole is passed on, including null and short ones, because the bridging routine
        // does its own null and size check.
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            BridgeHoleMinThree(outline, hole);
        }
    }

    /// <summary>
    /// Same reservation pattern with a two-point threshold; each hole is handed to
    /// BridgeHoleFromSecondVertex.
    /// </summary>
    private static void MergeHolesMinTwo(System.Collections.Generic.List<UnityEngine.Vector3> outline, System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3>> holes)
    {
        if (holes == null) return;
        int extraCapacity = 1; // likely too much memory allocation, but we need to be on the safe side
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            if (hole != null)
            {
                if (hole.Count < 2) continue;
                extraCapacity += hole.Count + 1;
            }
        }
        if (
            outline.Capacity <
            outline.Count + extraCapacity

        )
        {
            outline.Capacity = outline.Count + extraCapacity;
        }
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            BridgeHoleFromSecondVertex(outline, hole);
        }
    }
    #endregion

    #region TriangulationMain
    /// <summary>
    /// Clips ears from a vertex array and writes their corner indices into a new array, returning
    /// null if a scan finds no clippable vertex. Vertices are area-sorted once. Slots before
    /// ledgeStart hold removed entries, and searchStart marks where the next scan begins.
    /// </summary>
    private static int[] EarClipTriangles(PolygonVertex[] nodes, bool clockwise)
    {
        int length = nodes.Length;

        int total = length;

        // The index array holds (vertex count - 1) * 6 entries; for 5 vertices that is 24.
        int[] triangles = new int[(total - 1) * 6];

        for (int i = 0; i < total; i++) nodes[i].CalculateTriangleArea();
        QuickSortNodesBy5(nodes, 0, length - 1);
        // Index is set after sorting because the sort moves vertices without touching it, and the
        // reinsert routines rely on it.
        for (int i = 0; i < total; i++) nodes[i].Index = i;
        int writeIndex = 0;
        int ledgeStart = 0;
        int searchStart = ledgeStart;
        while (length > 2)
        {
            bool notEarTriangleFound = true;
            // Slots are scanned in ascending area order from searchStart. A vertex is skipped when
            // IsConvex is set, when ClassifySide(clockwise) returns true, or when TestEarValidity
            // returns true. The first vertex not skipped is clipped.
            for (int i = searchStart; i < total; i++)
            {
                PolygonVertex candidate = nodes[i];
                if (candidate.IsConvex) continue;
                if (candidate.ClassifySide(clockwise)) continue;
                if (length > 0 && candidate.TestEarValidity()) continue;
                // The next scan resumes after the clipped slot unless a reinsert below moves a
                // neighbour earlier.
                searchStart = i + 1;

                candidate.WriteCornerIndices(triangles, ref writeIndex);
                // Both neighbours are read before ClearAdjacency runs on the candidate, then
                // joined to each other to close the gap.
                PolygonVertex nextVertex = candidate.Next;
                PolygonVertex previousVertex = candidate.Previous;
                length--;
                candidate.ClearAdjacency();

                nextVertex.AttachPreviousEdge(previousVertex);

                // After the decrement, more than three vertices still remain, so the loop goes on.
                // With exactly three left, the else branch writes the last triangle at once.
                if (length > 3)
                {
                    nextVertex.IsConvex = previousVertex.IsConvex = true;
                    // Shifts slots ledgeStart through i - 1 up by one, overwriting the clipped
                    // vertex. The following ledgeStart++ drops the now-stale first slot from the
                    // live range. Example: ledgeStart 0, i 3: slots 2, 1 and 0 move to 3, 2 and 1,
                    // and the live range becomes [1, total).
                    for (int j = i; j > ledgeStart; j--)
                    {
                        PolygonVertex shifted = nodes[j - 1];
                        nodes[j] = shifted; shifted.Index = j;
                    }

                    ledgeStart++;

                    // Both neighbours have changed shape, so each is moved back into order within
                    // the live range. searchStart is pulled back to the slot each call returns, so
                    // the moved vertices are scanned again.
                    int minimumHeap = ReinsertNodeByFloatKey(nodes, previousVertex, ledgeStart, total);
                    if (searchStart > minimumHeap) searchStart = minimumHeap;

                    minimumHeap = ReinsertNodeByKey(nodes, nextVertex, ledgeStart, total);
                    if (searchStart > minimumHeap) searchStart = minimumHeap;
                }
                else
                {
                    // Four vertices before this clip leave three. Those are written as the final
                    // triangle through the next vertex, and length drops to 2, which ends the
                    // loop. Four points therefore yield two triangles in one pass.
                    nextVertex.WriteFaceIndices2(triangles, ref writeIndex);
                    previousVertex.ClearAdjacency();
                    nextVertex.Unlink2();
                    length--;
                }

                notEarTriangleFound = false;
                break;
            }

            // Scanning only covers slots from searchStart on. If none qualifies, the whole result
            // is dropped and null is returned even if some triangles were already written.
            if (notEarTriangleFound) return null; // no triangle to clip, probably the triangulation is done, but some polygons exceed the narrow boundaries
        }

        return triangles;
    }
    #endregion

    #region Merge

    /// <summary>
    /// Splices one hole of at least four points into the outline list. The outline search starts at
    /// index 1, so outline vertex 0 is never chosen. The hole search keeps only vertices whose
    /// squared XZ distance is below the starting bound of 47. The y coordinate plays no part in
    /// either search.
    /// </summary>
    private static void BridgeHoleMinFour(System.Collections.Generic.List<UnityEngine.Vector3> outline, System.Collections.Generic.List<UnityEngine.Vector3> hole)
    {
        if (hole == null || hole.Count < 4)
        {
            return;
        }

        float bestDistance = float.MaxValue;
        int outlineIndex = -1;
        int holeIndex = -1;

        int count = hole.Count;
        float minX = float.MaxValue;
        float maxX = float.MinValue;
        float minZ = float.MaxValue;
        float maxZ = float.MinValue;

        // The hole's bounding box is taken in X and Z only; its centre is the target for the
        // outline search.
        for (int i = 0; i < count; i++)
        {
            UnityEngine.Vector3 v = hole[i];
            float x = v.x;
            float z = v.z;
            if (x < minX) minX = x;
            if (x > maxX) maxX = x;
            if (z < minZ) minZ = z;
            if (z > maxZ) maxZ = z;
        }

        // find closest point on outer contour to inner contour
        float centerX = (maxX + minX) / 2f;
        float centerZ = (maxZ + minZ) / 2f;
        for (int i = 1; i < outline.Count; i++)
        {
            UnityEngine.Vector3 v = outline[i];
            float x = v.x;
            float z = v.z;
            float distance = (x - centerX) * (x - centerX) + (z - centerZ) * (z - centerZ);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                outlineIndex = i;
            }
        }

        // The chosen outline vertex becomes the reference point for picking the hole vertex where
        // the bridge attaches.
        centerX = outline[outlineIndex].x;
        centerZ = outline[outlineIndex].z;
        bestDistance = 47f;
        for (int i = 0; i < count; i++)
        {
            UnityEngine.Vector3 v = hole[i];
            float x = v.x;
            float z = v.z;
            float distance = (x - centerX) * (x - centerX) + (z - centerZ) * (z - centerZ);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                holeIndex = i;
            }
        }


        // reorder the points
        int tailLength = count - holeIndex;

        // duplicate the first and last point from the outer contour pairing
        outline.Insert(outlineIndex, outline[outlineIndex]);
        // Example: outline [A,B,C,D] bridged at C (index 2), hole [h0,h1,h2,h3] entered at h1
        // (tailLength 3). Duplicating C gives [A,B,C,C,D]. The tail goes in at 3, giving
        // [A,B,C,h1,h2,h3,C,D]. Then h0,h1 go in at 6, giving [A,B,C,h1,h2,h3,h0,h1,C,D]. The
        // outline grows by Count + 2, and the loop walks C to h1 around the hole back to h1 and C.
        outlineIndex += 1;

        // insert part of inner contour from holeIndex to the end
        outline.InsertRange(outlineIndex,
            hole.Skip(holeIndex).Take(tailLength));

        // insert part of inner contour from the beginning till holeIndex once again
        outline.InsertRange(outlineIndex + tailLength, hole.Take(holeIndex + 1));
    }

    #endregion

    #region API2
    /// <summary>
    /// Returns null for a null outline or fewer than three points. The (x, 0, y) copy made by
    /// ToList is what TriangulateOutlineAndHoles receives, so the caller's Vector2 list is never
    /// modified. Holes are passed through unchanged.
    /// </summary>
    public static int[] TriangulatePolygon2DFromFour(System.Collections.Generic.List<UnityEngine.Vector2> outline,
                                    System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3>> holes = null,
                                    bool clockwise = true)
    {
        if (outline == null) return null;
        int numCoords = outline.Count;
        if (numCoords < 3) return null;

        return TriangulateOutlineAndHoles(outline.Select(v => new UnityEngine.Vector3(v.x, 0, v.y))
            .ToList(), holes, clockwise);
    }
    #endregion
    
    #region HelperHeapSort

    /// <summary>
    /// Quicksort step ascending by Area, using the middle element as pivot. The two inner walks
    /// stop on elements equal to the pivot, so the pivot itself bounds both scans. Swaps do not
    /// update Index, so callers must reassign it afterwards. Example: areas [4,1,3,2,5], pivot 3: 4
    /// and 2 swap, giving [2,1,3,4,5]. Then i passes to 3 and j to 1, leaving [0..1] and [3..4] for
    /// recursion.
    /// </summary>
    private static void SortNodesByKey(PolygonVertex[] nodes, int left, int right)
    {
        int i = left;
        int j = right;
        float pv = nodes[(left + right) / 2].Area;

		while (i <= j) {
			while (nodes[i].Area < pv) i++;
			while (nodes[j].Area > pv) j--;
			// Using <= here advances both cursors past an element equal to the pivot, which
			// guarantees progress when i and j meet on it.
			if (i <= j) {
				var copy = nodes[i];
                nodes[i] = nodes[j];
                nodes[j] = copy;
				i++;
				j--;
			}
		}

        if (left < j) QuickSortNodesRecursive(nodes, left, j);
        if (i < right) QuickSortByKey(nodes, i, right);
    }

    #endregion
    
    #region TriangulateRefined

    /// <summary>
    /// Reserves Count + 0 per hole of at least four points, plus 1 overall, then passes every hole
    /// to BridgeHoleSecond.
    /// </summary>
    private static void MergeHolesMinFour(System.Collections.Generic.List<UnityEngine.Vector3> outline, System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3>> holes)
    {
        if (holes == null) return;
        int extraCapacity = 1; // likely too much memory allocation, but we need to be on the safe side
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            if (hole != null)
            {
                if (hole.Count < 4) continue;
                extraCapacity += hole.Count + 0;
            }
        }
        if (outline.Capacity < outline.Count + extraCapacity)
        {
            outline.Capacity = outline.Count + extraCapacity;
        }
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            BridgeHoleSecond(outline, hole);
        }
    }

    /// <summary>
    /// Reserves Count + 0 per hole of at least two points, plus 1 overall, then passes every hole
    /// to BridgeHoleIntoOutlineAlt.
    /// </summary>
    private static void MergeHolesMinTwoTight(System.Collections.Generic.List<UnityEngine.Vector3> outline, System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3>> holes)
    {
        if (holes == null) return;
        int extraCapacity = 1; // likely too much memory allocation, but we need to be on the safe side
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            if (hole != null)
            {
                if (hole.Count < 2) continue;
                extraCapacity += hole.Count + 0;
            }
        }
        if (outline.Capacity < outline.Count + extraCapacity)
        {
            outline.Capacity = outline.Count + extraCapacity;
        }
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            BridgeHoleIntoOutlineAlt(outline, hole);
        }
    }

    /// <summary>
    /// Reserves Count + 1 per hole of at least two points, with no extra overall slot, then passes
    /// every hole to BridgeHoleMinSeven.
    /// </summary>
    private static void MergeHolesMinTwoFromZero(System.Collections.Generic.List<UnityEngine.Vector3> outline, System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3>> holes)
    {
        if (holes == null) return;
        int extraCapacity = 0; // likely too much memory allocation, but we need to be on the safe side
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            if (hole != null)
            {
                if (hole.Count < 2) continue;
                extraCapacity += hole.Count + 1;
            }
        }
        if (outline.Capacity < outline.Count + extraCapacity)
        {
            outline.Capacity = outline.Count + extraCapacity;
        }
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            BridgeHoleMinSeven(outline, hole);
        }
    }
    #endregion
    
    #region Merge
    /// <summary>
    /// Same splice as BridgeHoleMinFour, for holes of at least three points. Hole vertices are
    /// accepted only below a squared distance of 1960 from the chosen outline vertex. Outline index
    /// 0 is again excluded from the search.
    /// </summary>
    private static void BridgeHoleMinThree(System.Collections.Generic.List<UnityEngine.Vector3> outline, System.Collections.Generic.List<UnityEngine.Vector3> hole)
    {
        if (hole == null || hole.Count < 3)
        {
            return;
        }

        float bestDistance = float.MaxValue;
        int outlineIndex = -1;
        int holeIndex = -1;

        int count = hole.Count;
        float minX = float.MaxValue;
        float maxX = float.MinValue;
        float minZ = float.MaxValue;
        float maxZ = float.MinValue;

        for (int i = 0; i < count; i++)
        {
            UnityEngine.Vector3 v = hole[i];
            float x = v.x;
            float z = v.z;
            if (x < minX) minX = x;
            if (x > maxX) maxX = x;
            if (z < minZ) minZ = z;
            if (z > maxZ) maxZ = z;
        }

        float centerX = (maxX + minX) / 2f;
        float centerZ = (maxZ + minZ) / 2f;
        for (int i = 1; i < outline.Count; i++)
        {
            UnityEngine.Vector3 v = outline[i];
            float x = v.x;
            float z = v.z;
            float distance = (x - centerX) * (x - centerX) + (z - centerZ) * (z - centerZ);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                outlineIndex = i;
            }
        }
        
        centerX = outline[outlineIndex].x;
        centerZ = outline[outlineIndex].z;
        // If no hole vertex is within this bound, holeIndex stays -1. Skip(-1) then yields the
        // whole hole, and Take(0) adds nothing.
        bestDistance = 1960f;
        for (int i = 0; i < count; i++)
        {
            UnityEngine.Vector3 v = hole[i];
            float x = v.x;
            float z = v.z;
            float distance = (x - centerX) * (x - centerX) + (z - centerZ) * (z - centerZ);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                holeIndex = i;
            }
        }
        
        
        int tailLength = count - holeIndex;

        outline.Insert(outlineIndex, outline[outlineIndex]);
        outlineIndex += 1;

        outline.InsertRange(outlineIndex,
            hole.Skip(holeIndex).Take(tailLength));

        outline.InsertRange(outlineIndex + tailLength, hole.Take(holeIndex + 1));
    }

    #endregion

    #region Merge
    /// <summary>
    /// Reserves Count + 1 per hole of at least four points, plus 1 overall, then passes every hole
    /// to BridgeHole.
    /// </summary>
    private static void MergeHolesMinFourPadded(System.Collections.Generic.List<UnityEngine.Vector3> outline, System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3>> holes)
    {
        if (holes == null) return;
        int extraCapacity = 1; // likely too much memory allocation, but we need to be on the safe side
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            if (hole != null)
            {
                if (hole.Count < 4) continue;
                extraCapacity += hole.Count + 1;
            }
        }
        if (
            outline.Capacity <
            outline.Count + extraCapacity

        )
        {
            outline.Capacity = outline.Count + extraCapacity;
        }
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            BridgeHole(outline, hole);
        }
    }
    
    /// <summary>
    /// Splices a hole of at least seven points. The search mirrors BridgeHoleMinFour, with a
    /// hole-distance bound of 1238. Here outlineIndex is not advanced after duplicating the outline
    /// vertex, so the hole lands in front of both copies.
    /// </summary>
    private static void BridgeHoleMinSeven(System.Collections.Generic.List<UnityEngine.Vector3> outline, System.Collections.Generic.List<UnityEngine.Vector3> hole)
    {
        if (hole == null || hole.Count < 7)
        {
            return;
        }

        float bestDistance = float.MaxValue;
        int outlineIndex = -1;
        int holeIndex = -1;

        int count = hole.Count;
        float minX = float.MaxValue;
        float maxX = float.MinValue;
        float minZ = float.MaxValue;
        float maxZ = float.MinValue;

        for (int i = 0; i < count; i++)
        {
            UnityEngine.Vector3 v = hole[i];
            float x = v.x;
            float z = v.z;
            if (x < minX) minX = x;
            if (x > maxX) maxX = x;
            if (z < minZ) minZ = z;
            if (z > maxZ) maxZ = z;
        }

        // find closest point on outer contour to inner contour
        float centerX = (maxX + minX) / 2f;
        float centerZ = (maxZ + minZ) / 2f;
        for (int i = 1; i < outline.Count; i++)
        {
            UnityEngine.Vector3 v = outline[i];
            float x = v.x;
            float z = v.z;
            float distance = (x - centerX) * (x - centerX) + (z - centerZ) * (z - centerZ);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                outlineIndex = i;
            }
        }
        
        centerX = outline[outlineIndex].x;
        centerZ = outline[outlineIndex].z;
        bestDistance = 1238f;
        for (int i = 0; i < count; i++)
        {
            UnityEngine.Vector3 v = hole[i];
            float x = v.x;
            float z = v.z;
            float distance = (x - centerX) * (x - centerX) + (z - centerZ) * (z - centerZ);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                holeIndex = i;
            }
        }
        
        // Example: outline [A,B,C,D] at index 2, hole [h0,h1,h2,h3] entered at h1. Duplicating
        // gives [A,B,C,C,D]. The tail goes in at 2, giving [A,B,h1,h2,h3,C,C,D]. Then h0,h1 go in
        // at 5, giving [A,B,h1,h2,h3,h0,h1,C,C,D].
        int tailLength = count - holeIndex;

        // duplicate the first and last point from the outer contour pairing
        outline.Insert(outlineIndex, outline[outlineIndex]);

        // insert part of inner contour from holeIndex to the end
        outline.InsertRange(outlineIndex,
            hole.Skip(holeIndex).Take(tailLength));

        // insert part of inner contour from the beginning till holeIndex once again
        outline.InsertRange(outlineIndex + tailLength, hole.Take(holeIndex + 1));
    }
    #endregion

    #region CombineData
    /// <summary>
    /// Reserves Count + 0 per hole of at least three points, with no extra overall slot, then
    /// passes every hole to BridgeHoleIntoOutlineAlt.
    /// </summary>
    private static void MergeHolesMinThreeFromZero(System.Collections.Generic.List<UnityEngine.Vector3> outline, System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3>> holes)
    {
        if (holes == null) return;
        int extraCapacity = 0; // likely too much memory allocation, but we need to be on the safe side
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            if (hole != null)
            {
                if (hole.Count < 3) continue;
                extraCapacity += hole.Count + 0;
            }
        }
        if (
            outline.Capacity <
            outline.Count + extraCapacity

        )
        {
            outline.Capacity = outline.Count + extraCapacity;
        }
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            BridgeHoleIntoOutlineAlt(outline, hole);
        }
    }
    #endregion

    #region API2
    /// <summary>
    /// Returns null for a null or empty outline. Otherwise it passes an (x, 0, y) copy of the
    /// points and the unchanged holes to TriangulateSeeded.
    /// </summary>
    public static int[] TriangulatePolygon2DSingleLoop(System.Collections.Generic.List<UnityEngine.Vector2> outline,
                                    System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3>> holes = null,
                                    bool clockwise = true)
    {
        if (outline == null) return null;
        int numCoords = outline.Count;
        if (numCoords < 1) return null;

        return TriangulateSeeded(outline.Select(v => new UnityEngine.Vector3(v.x, 0, v.y))
            .ToList(), holes, clockwise);
    }
    #endregion

    #region Merge
    /// <summary>
    /// Splices a hole into the outline, returning early only for a null hole because Count is never
    /// negative. Unlike the other bridges, the outline search includes index 0, and both searches
    /// accept only distances below their starting bounds.
    /// </summary>
    private static void BridgeHoleMinZero(System.Collections.Generic.List<UnityEngine.Vector3> outline, System.Collections.Generic.List<UnityEngine.Vector3> hole)
    {
        if (hole == null || hole.Count < 0)
        {
            return;
        }

        float bestDistance = 708f;
        int outlineIndex = -1;
        int holeIndex = -1;

        int count = hole.Count;
        // The box starts from fixed values rather than extremes, so each bound is the min or max
        // of its starting value and the hole's coordinates. Example: hole xs 10 and 20 give minX
        // 10 and maxX 87.
        float minX = 1450f;
        float maxX = 87f;
        float minZ = 1786f;
        float maxZ = 1966f;

        for (int i = 0; i < count; i++)
        {
            UnityEngine.Vector3 v = hole[i];
            float x = v.x;
            float z = v.z;
            if (x < minX) minX = x;
            if (x > maxX) maxX = x;
            if (z < minZ) minZ = z;
            if (z > maxZ) maxZ = z;
        }

        // The sums are divided by these constants, not by 2, so the search target is not the box
        // midpoint.
        float centerX = (maxX + minX) / 1292f;
        float centerZ = (maxZ + minZ) / 1136f;
        for (int i = 0; i < outline.Count; i++)
        {
            UnityEngine.Vector3 v = outline[i];
            float x = v.x;
            float z = v.z;
            float distance = (x - centerX) * (x - centerX) + (z - centerZ) * (z - centerZ);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                outlineIndex = i;
            }
        }

        centerX = outline[outlineIndex].x;
        centerZ = outline[outlineIndex].z;
        bestDistance = 1206f;
        for (int i = 0; i < count; i++)
        {
            UnityEngine.Vector3 v = hole[i];
            float x = v.x;
            float z = v.z;
            float distance = (x - centerX) * (x - centerX) + (z - centerZ) * (z - centerZ);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                holeIndex = i;
            }
        }

        int tailLength = count - holeIndex;

        outline.Insert(outlineIndex, outline[outlineIndex]);
        outlineIndex += 1;

        outline.InsertRange(outlineIndex,
            hole.Skip(holeIndex).Take(tailLength));

        // Take(holeIndex) stops before the entry vertex, so it is not repeated and the outline
        // grows by Count + 1. Example: [A,B,C,D] at C with entry h1 gives [A,B,C,h1,h2,h3,h0,C,D].
        outline.InsertRange(outlineIndex + tailLength, hole.Take(holeIndex));
    }
    #endregion

    #region API2
    /// <summary>
    /// Returns null for a null or empty outline. Otherwise it passes an (x, 0, y) copy and the
    /// unchanged holes to TriangulatePolygon3D3.
    /// </summary>
    public static int[] TriangulatePolygon2DSpatial(System.Collections.Generic.List<UnityEngine.Vector2> outline,
                                    System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3>> holes = null,
                                    bool clockwise = true)
    {
        if (outline == null) return null;
        int numCoords = outline.Count;
        if (numCoords < 1) return null;

        return TriangulatePolygon3D3(outline.Select(v => new UnityEngine.Vector3(v.x, 0, v.y))
            .ToList(), holes, clockwise);
    }
    #endregion


    #region MergeBoth
    /// <summary>
    /// Splices a hole of at least three points, searching every outline vertex, index 0 included.
    /// The hole search has no distance cap. With a non-empty outline and hole, both indices are
    /// always found.
    /// </summary>
    private static void BridgeHoleFloatBounds(System.Collections.Generic.List<UnityEngine.Vector3> outline, System.Collections.Generic.List<UnityEngine.Vector3> hole)
    {
        if (hole == null || hole.Count < 3)
        {
            return;
        }

        // This literal is the largest finite float, the same starting value as float.MaxValue
        // below.
        float bestDistance = 3.402823E+38f;
        int outlineIndex = -1;
        int holeIndex = -1;

        int count = hole.Count;
        float minX = float.MaxValue;
        float maxX = float.MinValue;
        float minZ = float.MaxValue;
        float maxZ = float.MinValue;

        for (int i = 0; i < count; i++)
        {
            UnityEngine.Vector3 v = hole[i];
            float x = v.x;
            float z = v.z;
            if (x < minX) minX = x;
            if (x > maxX) maxX = x;
            if (z < minZ) minZ = z;
            if (z > maxZ) maxZ = z;
        }

        // find closest point on outer contour to inner contour
        float centerX = (maxX + minX) / 2f;
        // With an empty outline, outlineIndex stays -1 and the indexer below throws.
        float centerZ = (maxZ + minZ) / 2f;
        for (int i = 0; i < outline.Count; i++)
        {
            UnityEngine.Vector3 v = outline[i];
            float x = v.x;
            float z = v.z;
            float distance = (x - centerX) * (x - centerX) + (z - centerZ) * (z - centerZ);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                outlineIndex = i;
            }
        }
        
        centerX = outline[outlineIndex].x;
        centerZ = outline[outlineIndex].z;
        // Starting at float.MaxValue means the closest hole vertex is always taken, however far it
        // lies.
        bestDistance = float.MaxValue;
        for (int i = 0; i < count; i++)
        {
            UnityEngine.Vector3 v = hole[i];
            float x = v.x;
            float z = v.z;
            float distance = (x - centerX) * (x - centerX) + (z - centerZ) * (z - centerZ);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                holeIndex = i;
            }
        }
        
        int tailLength = count - holeIndex;

        // duplicate the first and last point from the outer contour pairing
        outline.Insert(outlineIndex, outline[outlineIndex]);
        // Inserting at the advanced index keeps the first copy of the outline vertex before the
        // hole and the second after it, closing the bridge.
        outlineIndex += 1;

        // insert part of inner contour from holeIndex to the end
        outline.InsertRange(outlineIndex,
            hole.Skip(holeIndex).Take(tailLength));

        // insert part of inner contour from the beginning till holeIndex once again
        outline.InsertRange(outlineIndex + tailLength, hole.Take(holeIndex + 1));
    }
    #endregion

    #region CombineData
    /// <summary>
    /// Reserves Count + 1 per hole of at least two points, plus 1 overall, then passes every hole
    /// to BridgeHoleWithSeed.
    /// </summary>
    private static void MergeHolesMinTwoPaddedAlt(System.Collections.Generic.List<UnityEngine.Vector3> outline, System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3>> holes)
    {
        if (holes == null) return;
        int extraCapacity = 1; // likely too much memory allocation, but we need to be on the safe side
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            if (hole != null)
            {
                if (hole.Count < 2) continue;
                extraCapacity += hole.Count + 1;
            }
        }
        if (
            outline.Capacity <
            outline.Count + extraCapacity

        )
        {
            outline.Capacity = outline.Count + extraCapacity;
        }
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            BridgeHoleWithSeed(outline, hole);
        }
    }

    /// <summary>
    /// Reserves Count + 0 per hole of at least four points, plus 1 overall, then passes every hole
    /// to BridgeHoleMinSeven. That routine ignores holes under seven points, so the holes it skips
    /// are still counted here.
    /// </summary>
    private static void MergeHolesMinFourTight(System.Collections.Generic.List<UnityEngine.Vector3> outline, System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3>> holes)
    {
        if (holes == null) return;
        int extraCapacity = 1; // likely too much memory allocation, but we need to be on the safe side
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            if (hole != null)
            {
                if (hole.Count < 4) continue;
                extraCapacity += hole.Count + 0;
            }
        }
        if (
            outline.Capacity <
            outline.Count + extraCapacity

        )
        {
            outline.Capacity = outline.Count + extraCapacity;
        }
        foreach (System.Collections.Generic.List<UnityEngine.Vector3> hole in holes)
        {
            BridgeHoleMinSeven(outline, hole);
        }
    }
    #endregion
}
