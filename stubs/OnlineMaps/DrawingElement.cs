// Stand-in for the Online Maps core's drawing element base (absent from the repository): a shape drawn on the map,
// into the map's pixel buffer (DrawPixels: polygons filled, polylines stroked, in tile coordinates) or as a mesh over
// the tileset (OnTileSetChanged: a strip of quads along the points, in scene units).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract partial class DrawingElement
{
    public OnlineMapsDrawingElementManager manager;
    public string name;
    public bool Enabled = true;
    public bool IsVisible = true;
    public bool ClipToBounds;
    public OnlineMapsRange VisibleRange;
    public float ElevationScale = 1;
    public Mesh ElementMesh;
    public Material[] Materials = new Material[0];
    public GameObject gameObject;

    public Action<DrawingElement> OnClick;
    public Action<DrawingElement> OnDestroyed;
    public Action<DrawingElement> OnInitialized;
    public Action<DrawingElement> OnHidden;
    public Action<DrawingElement> OnClicked;
    public Action<DrawingElement> OnUpdated;
    /// <summary>Draws the element's tooltip in place of the tooltip layer.</summary>
    public Action<DrawingElement> OnDrawTooltip;
    /// <summary>The text of the element's tooltip.</summary>
    public string Description;
    /// <summary>Draws the tooltip of a hovered element that has no OnDrawTooltip of its own.</summary>
    public static Action<DrawingElement> AnyElementAction;

    /// <summary>The view's corners (longitude and latitude) when the mesh was last made.</summary>
    protected double ViewLeft, ViewTop, ViewRight, ViewBottom;

    public OnlineMapsDrawingElementManager Map
    {
        get { return manager != null ? manager : OnlineMapsDrawingElementManager.instance; }
    }

    protected OnlineMapsElevationManagerBase ElevationManager
    {
        get { OnlineMaps map = Map != null ? Map.MapInstance : OnlineMaps.instance; OnlineMapsControlBase3D c = map != null ? map.control as OnlineMapsControlBase3D : null; return c != null ? c.elevationManager : null; }
    }

    protected bool IsElevationActive { get { return ElevationManager != null && ElevationManager.enabled; } }

    protected virtual bool HasSecondMaterial { get { return false; } }
    protected virtual bool SimplifiesPath { get { return false; } }
    protected virtual string DefaultName { get { return "Drawing Element"; } }
    public virtual OnlineMapsVector2d DefaultPosition { get { return new OnlineMapsVector2d(); } }

    protected virtual void OnRelease() { }
    public virtual bool HitTest(Vector2 positionLngLat, int zoom) { return false; }
    public virtual bool IsInteractive() { return true; }
    public virtual void DrawPixels(Color32[] buffer, Vector2 bufferPosition, int bufferWidth, int bufferHeight, float zoom, bool invertY = false) { }

    public virtual void OnTileSetChanged(OnlineMapsTileSetControl control, int index)
    {
        control.map.GetCorners(out ViewLeft, out ViewTop, out ViewRight, out ViewBottom);
    }

    /// <summary>The points (Vector2, OnlineMapsVector2d, or pairs of numbers) as longitude and latitude.</summary>
    protected static List<Vector2> ReadPoints(IEnumerable points)
    {
        List<Vector2> result = new List<Vector2>();
        if (points == null) return result;
        double? first = null;
        foreach (object o in points)
        {
            if (o is Vector2) result.Add((Vector2)o);
            else if (o is OnlineMapsVector2d) result.Add(OnlineMapsVector2d.ToVector2((OnlineMapsVector2d)o));
            else if (o is double || o is float || o is int)
            {
                double d = Convert.ToDouble(o);
                if (first == null) first = d;
                else { result.Add(new Vector2((float)first.Value, (float)d)); first = null; }
            }
        }
        return result;
    }

    /// <summary>The points in buffer pixels: tile coordinates at the zoom, less the buffer's tile position.</summary>
    private static List<Vector2> ToBufferPixels(IEnumerable points, Vector2 bufferPosition, float zoom, int bufferHeight, bool invertY)
    {
        List<Vector2> result = new List<Vector2>();
        CoordinateTransform projection = OnlineMaps.instance != null ? OnlineMaps.instance.projection : new MercatorProjection2();
        foreach (Vector2 p in ReadPoints(points))
        {
            double tx, ty;
            projection.ToGridCoordinates(p.x, p.y, (int)zoom, out tx, out ty);
            float x = (float)((tx - bufferPosition.x) * GeoUtils.TileSize), y = (float)((ty - bufferPosition.y) * GeoUtils.TileSize);
            result.Add(new Vector2(x, invertY ? bufferHeight - 1 - y : y));
        }
        return result;
    }

    private static void SetPixel(Color32[] buffer, int width, int height, int x, int y, Color color)
    {
        if (x < 0 || y < 0 || x >= width || y >= height) return;
        int i = y * width + x;
        Color32 c = color, b = buffer[i];
        float a = c.a / 255f;
        buffer[i] = new Color32((byte)(c.r * a + b.r * (1 - a)), (byte)(c.g * a + b.g * (1 - a)), (byte)(c.b * a + b.b * (1 - a)), (byte)Math.Max(b.a, c.a));
    }

    /// <summary>Fills the polygon into the buffer (even-odd scanlines).</summary>
    protected void FillPolygonPixels(Color32[] buffer, Vector2 bufferPosition, int bufferWidth, int bufferHeight, float zoom, IEnumerable points, Color color, bool invertY)
    {
        if (color.a <= 0) return;
        List<Vector2> p = ToBufferPixels(points, bufferPosition, zoom, bufferHeight, invertY);
        if (p.Count < 3) return;
        List<float> xs = new List<float>();
        for (int y = 0; y < bufferHeight; y++)
        {
            xs.Clear();
            float sy = y + 0.5f;
            for (int i = 0, j = p.Count - 1; i < p.Count; j = i++)
            {
                if ((p[i].y > sy) != (p[j].y > sy)) xs.Add(p[i].x + (sy - p[i].y) / (p[j].y - p[i].y) * (p[j].x - p[i].x));
            }
            xs.Sort();
            for (int k = 0; k + 1 < xs.Count; k += 2)
            {
                for (int x = (int)Math.Ceiling(xs[k] - 0.5f); x <= (int)Math.Floor(xs[k + 1] - 0.5f); x++) SetPixel(buffer, bufferWidth, bufferHeight, x, y, color);
            }
        }
    }

    /// <summary>Strokes the polyline into the buffer, width pixels wide.</summary>
    protected void DrawPolylinePixels(Color32[] buffer, Vector2 bufferPosition, int bufferWidth, int bufferHeight, float zoom, IEnumerable points, Color color, float width, bool closed, bool invertY)
    {
        if (color.a <= 0) return;
        List<Vector2> p = ToBufferPixels(points, bufferPosition, zoom, bufferHeight, invertY);
        int half = Math.Max(0, (int)(width / 2));
        int count = closed ? p.Count : p.Count - 1;
        for (int i = 0; i < count; i++)
        {
            Vector2 a = p[i], b = p[(i + 1) % p.Count];
            int steps = (int)Math.Max(Math.Abs(b.x - a.x), Math.Abs(b.y - a.y)) + 1;
            if (steps > 100000) continue;
            for (int s = 0; s <= steps; s++)
            {
                Vector2 q = Vector2.Lerp(a, b, (float)s / steps);
                for (int dy = -half; dy <= half; dy++)
                    for (int dx = -half; dx <= half; dx++) SetPixel(buffer, bufferWidth, bufferHeight, (int)q.x + dx, (int)q.y + dy, color);
            }
        }
    }

    /// <summary>The points in screen positions of the map's control.</summary>
    protected List<Vector2> BuildScreenPath(IEnumerable points, bool closed, bool simplify)
    {
        List<Vector2> result = new List<Vector2>();
        OnlineMapsControlBase control = OnlineMapsControlBase.instance;
        foreach (Vector2 p in ReadPoints(points)) result.Add(control != null ? control.GetScreenPosition(p.x, p.y) : p);
        if (closed && result.Count > 0) result.Add(result[0]);
        return result;
    }

    /// <summary>The game object, mesh and materials that show the element over the tileset.</summary>
    protected void CreateRenderer(OnlineMapsTileSetControl control, Color color, Color secondColor, Texture texture, Texture secondTexture)
    {
        if (gameObject == null)
        {
            gameObject = new GameObject(string.IsNullOrEmpty(name) ? DefaultName : name);
            gameObject.transform.parent = control.transform;
            gameObject.AddComponent<MeshFilter>().sharedMesh = ElementMesh = new Mesh { name = DefaultName };
            MeshRenderer renderer = gameObject.AddComponent<MeshRenderer>();
            Materials = HasSecondMaterial ? new[] { new Material(Shader.Find("Unlit/Color")), new Material(Shader.Find("Unlit/Color")) } : new[] { new Material(Shader.Find("Unlit/Color")) };
            renderer.sharedMaterials = Materials;
        }
        Materials[0].color = color;
        if (texture != null) Materials[0].mainTexture = texture;
        if (Materials.Length > 1) { Materials[1].color = secondColor; if (secondTexture != null) Materials[1].mainTexture = secondTexture; }
    }

    protected void ApplyRenderQueue(OnlineMapsTileSetControl control, int index)
    {
        foreach (Material m in Materials) m.renderQueue = 3000 + index;
    }

    /// <summary>A strip of quads along the points over the tileset, width scene units wide.</summary>
    protected void GenerateMeshData(IEnumerable points, OnlineMapsTileSetControl control, ref List<Vector3> vertices, ref List<Vector3> normals, ref List<int> triangles, ref List<Vector2> uv, float width, bool closed, bool optimize)
    {
        List<Vector2> screen = new List<Vector2>();
        foreach (Vector2 p in ReadPoints(points))
        {
            Vector3 w = control.GetWorldPositionWithElevation(p.x, p.y, ViewLeft, ViewTop, ViewRight, ViewBottom) - control.transform.position;
            screen.Add(new Vector2(w.x, w.z));
        }
        if (closed && screen.Count > 0) screen.Add(screen[0]);
        EmitLineSegments(control, ref screen, ref vertices, ref normals, ref triangles, ref uv, width);
    }

    protected void EmitLineSegments(OnlineMapsTileSetControl control, ref List<Vector2> points, ref List<Vector3> vertices, ref List<Vector3> normals, ref List<int> triangles, ref List<Vector2> uv, float width)
    {
        if (vertices == null) vertices = new List<Vector3>(); else vertices.Clear();
        if (normals == null) normals = new List<Vector3>(); else normals.Clear();
        if (triangles == null) triangles = new List<int>(); else triangles.Clear();
        if (uv == null) uv = new List<Vector2>(); else uv.Clear();
        for (int i = 0; i + 1 < points.Count; i++)
        {
            Vector2 a = points[i], b = points[i + 1], d = b - a;
            if (d.sqrMagnitude < float.Epsilon) continue;
            Vector2 n = new Vector2(-d.y, d.x).normalized * (width / 2);
            int s = vertices.Count;
            vertices.Add(new Vector3(a.x + n.x, 0, a.y + n.y));
            vertices.Add(new Vector3(b.x + n.x, 0, b.y + n.y));
            vertices.Add(new Vector3(b.x - n.x, 0, b.y - n.y));
            vertices.Add(new Vector3(a.x - n.x, 0, a.y - n.y));
            for (int k = 0; k < 4; k++) normals.Add(Vector3.up);
            uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(1, 0)); uv.Add(new Vector2(1, 1)); uv.Add(new Vector2(0, 1));
            triangles.Add(s); triangles.Add(s + 1); triangles.Add(s + 2);
            triangles.Add(s); triangles.Add(s + 2); triangles.Add(s + 3);
        }
    }
}
