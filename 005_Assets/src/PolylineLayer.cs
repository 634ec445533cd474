/*
 * Draws a polyline on the map, either into a pixel buffer or as a mesh on a tile-set control, and
 * tests whether a screen position falls on it. Points is an untyped IEnumerable. It holds Vector2
 * or OnlineMapsVector2d values, or a flat sequence of float or double x,y pairs, and HitTest works
 * out which from the elements. OnTileSetChanged rebuilds the mesh into static lists and copies
 * them into ElementMesh. The setters for points, texture, color and width redraw the owning map
 * when one is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class PolylineLayer : DrawingElement
{
    /// <summary>
    /// Scratch buffers shared by every instance. GenerateMeshData fills them and ToArray copies
    /// them out right after, so no instance keeps a reference to them.
    /// </summary>
    private static List<Vector3> _vertices;
    private static List<Vector3> _normals;
    private static List<int> _indices;
    private static List<Vector2> _uv;
    private Texture2D _texture;
    private IEnumerable _points;
    /// <summary>
    /// The width of the line.
    /// If this parameter is null, Width is used.
    /// </summary>
    public float? WidthOverride;
    public bool IsClosed;
    /// <summary>
    /// Starts with an empty Vector2 list. The other constructors chain down to this one and then
    /// replace it.
    /// </summary>
    public PolylineLayer()
    {
        _points = new List<Vector2>();
    }
    public PolylineLayer(IEnumerable points, Color color, float width) : this(points, color)
    {
        this._width = width;
    }
    /// <summary>
    /// Drops the points and texture. Afterwards IsInteractive returns false, and OnTileSetChanged
    /// and HitTest return early.
    /// </summary>
    protected override void OnRelease()
    {
        base.OnRelease();
        _points = null;
        Texture = null;
    }
    public PolylineLayer(IEnumerable points, Color color) : this(points)
    {
        _color = color;
    }
    /// <summary>
    /// Rasterises with Width; WidthOverride is not read here. It draws nothing when the element is
    /// disabled or the map's current zoom is outside VisibleRange.
    /// </summary>
    public override void DrawPixels(Color32[] buffer, Vector2 bboxCoords, int bufferWidth, int bufferHeight, float tileWidth, bool hires = false)
    {
        if (!Enabled) return;
        if (VisibleRange != null && !VisibleRange.InRange(Map.MapInstance.floatZoom))
            return;
        DrawPolylinePixels(buffer, bboxCoords, bufferWidth, bufferHeight, tileWidth, Points, LineColor, Width, false, hires);
    }
    public override void OnTileSetChanged(OnlineMapsTileSetControl tsc, int zoom)
    {
        // Returns before the base call when there are no points.
        if (Points == null) return;
        base.OnTileSetChanged(tsc, zoom);
        if (!Enabled)
        {
            IsVisible = false;
            return;
        }
        if (VisibleRange != null && !VisibleRange.InRange(tsc.map.floatZoom))
        {
            IsVisible = false;
            return;
        }
        IsVisible = true;
        // The renderer is set up first, then the mesh data is generated into the shared buffers.
        CreateRenderer(tsc, LineColor, default(Color), Texture, null);
        GenerateMeshData(Points, tsc, ref _vertices, ref _normals, ref _indices, ref _uv, Width, false, true);
        // Clearing first and assigning triangles last matters because Unity checks triangle
        // indices against the current vertex count.
        ElementMesh.Clear();
        ElementMesh.vertices = _vertices.ToArray();
        ElementMesh.normals = _normals.ToArray();
        ElementMesh.uv = _uv.ToArray();
        ElementMesh.triangles = _indices.ToArray();
        ApplyRenderQueue(tsc, zoom);
    }
    protected override bool HasSecondMaterial
    {
        get { return false; }
    }
    protected override string DefaultName
    {
        get { return "Line"; }
    }
    private Color _color = Color.black;
    /// <summary>
    /// Points of polyline
    /// </summary>
    public IEnumerable Points
    {
        get { return _points; }
        set
        {
            // Null is rejected, so a line with no points must use an empty collection.
            if (value == null) throw new Exception("Points can not be null.");
            _points = value;
            if (Map != null) Map.MapInstance.Redraw();
        }
    }
    private float _width = 1f;
    protected override bool SimplifiesPath
    {
        // True only for a closed line with elevation active.
        get { return IsClosed && IsElevationActive; }
    }
    /// <summary>
    /// Texture of line
    /// </summary>
    public Texture2D Texture
    {
        get { return _texture; }
        set
        {
            _texture = value;
            if (Map != null) Map.MapInstance.Redraw();
        }
    }
    /// <summary>
    /// Color of line
    /// </summary>
    public Color LineColor
    {
        get { return _color; }
        set
        {
            _color = value;
            if (Map != null) Map.MapInstance.Redraw();
        }
    }
    /// <summary>
    /// The width of the line.
    /// </summary>
    public float Width
    {
        get { return _width; }
        set
        {
            _width = value;
            if (Map != null) Map.MapInstance.Redraw();
        }
    }
    public PolylineLayer(IEnumerable points) : this()
    {
        if (_points == null) throw new Exception("Points can not be null.");
        _points = points;
    }
    public override bool IsInteractive()
    {
        return _points != null;
    }
    public override bool HitTest(Vector2 position, int zoom)
    {
        if (Points == null) return false;
        double px, py;
        CoordinateTransform projection = Map.MapInstance.projection;
        projection.ToGridCoordinates(position.x, position.y, zoom, out px, out py);
        // -1 means the type is not known yet. 0 is Vector2, 1 is float, 2 is double and 3 is
        // OnlineMapsVector2d. It is set from the first element whose type matches.
        int cachedType = -1;
        object point = null;
        object prevPoint = null;
        object prevPoint2 = null;
        int currentPoint = 0;
        float w = WidthOverride.HasValue ? WidthOverride.Value : Width;
        // The squared threshold is compared with the squared distance, so no square root is
        // needed. The radius is the full width, not half of it.
        float d = w * w;
        foreach (object p in Points)
        {
            // Detects what type of point is in the container.
            if (cachedType == -1)
            {
                if (p is Vector2) cachedType = 0;
                else if (p is float) cachedType = 1;
                else if (p is double) cachedType = 2;
                else if (p is OnlineMapsVector2d) cachedType = 3;
            }
            // A four-element sliding window lets flat float or double sequences read two x,y pairs
            // at once.
            object prevPoint3 = prevPoint2;
            prevPoint2 = prevPoint;
            prevPoint = point;
            point = p;
            double cx1 = 0, cy1 = 0, cx2 = 0, cy2 = 0;
            bool canCheck = false;
            // Determine the coordinates of the next and previous segments.
            if (cachedType == 0)
            {
                // Each consecutive pair forms a segment, so checking starts at the second point.
                if (currentPoint > 0)
                {
                    Vector2 p1 = (Vector2)prevPoint;
                    Vector2 p2 = (Vector2)point;
                    projection.ToGridCoordinates(p1.x, p1.y, zoom, out cx1, out cy1);
                    projection.ToGridCoordinates(p2.x, p2.y, zoom, out cx2, out cy2);
                    canCheck = true;
                }
            }
            else if (cachedType == 3)
            {
                if (currentPoint > 0)
                {
                    OnlineMapsVector2d p1 = (OnlineMapsVector2d)prevPoint;
                    OnlineMapsVector2d p2 = (OnlineMapsVector2d)point;
                    projection.ToGridCoordinates(p1.x, p1.y, zoom, out cx1, out cy1);
                    projection.ToGridCoordinates(p2.x, p2.y, zoom, out cx2, out cy2);
                    canCheck = true;
                }
            }
            else if (currentPoint > 2 && currentPoint % 2 == 1)
            {
                // For compressed containers.
                if (cachedType == 1)
                {
                    // For a flat sequence at index 3, the window holds x0,y0,x1,y1, which gives
                    // the segment (x0,y0)-(x1,y1). At index 5 the segment is (x1,y1)-(x2,y2). Even
                    // indices are skipped because they start a pair.
                    projection.ToGridCoordinates((float)prevPoint3, (float)prevPoint2, zoom, out cx1, out cy1);
                    projection.ToGridCoordinates((float)prevPoint, (float)point, zoom, out cx2, out cy2);
                }
                else if (cachedType == 2)
                {
                    projection.ToGridCoordinates((double)prevPoint3, (double)prevPoint2, zoom, out cx1, out cy1);
                    projection.ToGridCoordinates((double)prevPoint, (double)point, zoom, out cx2, out cy2);
                }
                canCheck = true;
            }
            if (canCheck)
            {
                // Calculate the point closest to the segment.
                double ax, ay;
                MapGeometry.ClosestPointOnSegmentParts(
                    px, py,
                    cx1, cy1, cx2, cy2,
                    out ax, out ay
                );
                // Calculate the distance to the nearest point.
                double dx = (px - ax) * 256;
                double dy = (py - ay) * 256;
                // If the distance is less than the radius, return true
                if (dx * dx + dy * dy < d) return true;
            }
            currentPoint++;
        }
        // Reached when no segment came within range, including when there are too few points to
        // form one.
        return false;
    }
}
