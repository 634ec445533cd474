// The triangulator's steps under the names its fragments call them: ear clipping, node sorting and re-insertion,
// bridging a hole into the outline, and the 3D entry point.
using System.Collections.Generic;
using UnityEngine;

public partial class PolygonTriangulator
{
    /// <summary>
    /// Each member here only forwards its arguments unchanged, so every name in a group behaves
    /// identically.
    /// </summary>
    private static int[] EarClipStripTriangulate(PolygonVertex[] nodes, bool clockwise) { return EarClipTriangles(nodes, clockwise); }
    /// <summary>
    /// All four sort names run SortNodesByKey over the inclusive range left to right.
    /// </summary>
    private static void QuickSortNodesBy5(PolygonVertex[] nodes, int left, int right) { SortNodesByKey(nodes, left, right); }
    private static void QuickSortNodesRecursive(PolygonVertex[] nodes, int left, int right) { SortNodesByKey(nodes, left, right); }
    private static void QuickSortByKey(PolygonVertex[] nodes, int left, int right) { SortNodesByKey(nodes, left, right); }
    private static void QuickSortByArea(PolygonVertex[] nodes, int left, int right) { SortNodesByKey(nodes, left, right); }
    /// <summary>
    /// This name uses ReinsertNodeForward, not the area-recomputing reinsert methods beside the ear
    /// clipper.
    /// </summary>
    private static int ReinsertNodeByKey(PolygonVertex[] nodes, PolygonVertex node, int start, int end) { return ReinsertNodeForward(nodes, node, start, end); }
    /// <summary>
    /// All six bridge names run BridgeHoleMinFour, so whichever is called, a hole is joined the
    /// same way.
    /// </summary>
    private static void BridgeHole(List<Vector3> outline, List<Vector3> hole) { BridgeHoleMinFour(outline, hole); }
    private static void BridgeHoleSecond(List<Vector3> outline, List<Vector3> hole) { BridgeHoleMinFour(outline, hole); }
    private static void BridgeHoleFromSecondVertex(List<Vector3> outline, List<Vector3> hole) { BridgeHoleMinFour(outline, hole); }
    private static void BridgeHoleIntoOutlineAlt(List<Vector3> outline, List<Vector3> hole) { BridgeHoleMinFour(outline, hole); }
    private static void BridgeHoleWithSeed(List<Vector3> outline, List<Vector3> hole) { BridgeHoleMinFour(outline, hole); }
    private static void BridgeHoleNearestPoint(List<Vector3> outline, List<Vector3> hole) { BridgeHoleMinFour(outline, hole); }
    /// <summary>
    /// All four entry names run TriangulatePolygon3D2; the public TriangulatePolygon reaches it
    /// through TriangulatePolygon3D3.
    /// </summary>
    private static int[] TriangulateOutlineAndHoles(List<Vector3> outline, List<List<Vector3>> holes, bool clockwise) { return TriangulatePolygon3D2(outline, holes, clockwise); }
    private static int[] TriangulateSeeded(List<Vector3> outline, List<List<Vector3>> holes, bool clockwise) { return TriangulatePolygon3D2(outline, holes, clockwise); }
    private static int[] TriangulatePolygon3D3(List<Vector3> outline, List<List<Vector3>> holes, bool clockwise) { return TriangulatePolygon3D2(outline, holes, clockwise); }
    private static int[] TriangulateRing(List<Vector3> outline, List<List<Vector3>> holes, bool clockwise) { return TriangulatePolygon3D2(outline, holes, clockwise); }
}
