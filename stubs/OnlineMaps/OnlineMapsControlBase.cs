// Stand-in for the Online Maps core's control base (absent from the repository): the map's input and display. It
// turns screen positions into map coordinates (the control's screen rectangle spans the map's view), zooms on a point
// and holds the marker manager; the player sends it the input positions.
using System;
using UnityEngine;

public abstract partial class OnlineMapsControlBase : MonoBehaviour
{
    public static OnlineMapsControlBase _instance;
    public static OnlineMapsControlBase instance { get { return _instance; } }

    public OnlineMaps map;
    public OnlineMapsMarkerManager markerManager;
    public Texture2D activeTexture;
    public bool resultIsTexture = true;
    public bool isMapDrag;
    public ZoomAnchor zoomMode = ZoomAnchor.target;
    public bool allowUserControl = true;
    public bool allowZoom = true;

    public bool mipmapForTiles;
    /// <summary>The renderer that shows the map's texture (texture and 3D controls).</summary>
    public Renderer rendererInstance;
    /// <summary>The marker that the user drags (set by the scripts on a long press).</summary>
    public OnlineMapsMarkerBase dragMarker;
    /// <summary>The drawer of the 2D markers, when a script replaces the default one.</summary>
    public object markerDrawer;

    public Action OnDrawMarkers;
    public Action OnMapPress;
    public Action OnMapRelease;
    public Action OnMapClick;
    public Action OnUpdateBefore;
    public Func<ZoomTrigger, float, bool> OnValidateZoom;
    public Func<Vector2> OnGetInputPosition;
    public Func<Vector2[]> OnGetMultitouchInputPositions;
    public Func<int> OnGetTouchCount;

    /// <summary>The input position that the player last sent (mouse or first touch).</summary>
    public static Vector2 inputPosition;
    public static int touchCount;

    /// <summary>The drawing elements of the map.</summary>
    public OnlineMapsDrawingElementManager drawingElementManager { get { return OnlineMapsDrawingElementManager.instance; } }

    /// <summary>A new raster tile of the map (registered with its tile manager).</summary>
    public MapTile CreateTile(int x, int y, int zoom, bool background = true)
    {
        return new MapTile2(x, y, zoom, map);
    }

    public Vector2 GetInputPosition()
    {
        return OnGetInputPosition != null ? OnGetInputPosition() : inputPosition;
    }

    public int GetTouchCount()
    {
        return OnGetTouchCount != null ? OnGetTouchCount() : touchCount;
    }

    public void UpdateLastPosition() { }

    /// <summary>Tells the map's listeners that the pointer went down / up on it (as a press on the map itself).</summary>
    public void InvokeBasePress() { if (OnMapPress != null) OnMapPress(); }
    public void InvokeBaseRelease() { if (OnMapRelease != null) OnMapRelease(); }

    /// <summary>The coordinate under the input position (or under a screen position).</summary>
    public Vector2 GetCoords() { return GetCoords(GetInputPosition()); }

    public Vector2 GetCoords(Vector2 position)
    {
        double lng, lat;
        GetCoords(position, out lng, out lat);
        return new Vector2((float)lng, (float)lat);
    }

    public bool GetCoords(out double lng, out double lat) { return GetCoords(GetInputPosition(), out lng, out lat); }

    /// <summary>Changes the zoom by delta, keeping the coordinate under the screen point in place.</summary>
    public void ZoomOnPoint(float delta, Vector2 screenPoint)
    {
        if (OnValidateZoom != null && !OnValidateZoom(ZoomTrigger.wheel, map.floatZoom + delta)) return;
        double lng, lat;
        bool hit = GetCoords(screenPoint, out lng, out lat);
        map.floatZoom += delta;
        if (!hit || zoomMode == ZoomAnchor.center) return;
        double lng2, lat2, clng, clat;
        GetCoords(screenPoint, out lng2, out lat2);
        map.GetPosition(out clng, out clat);
        map.SetPosition(clng + lng - lng2, clat + lat - lat2);
    }

    /// <summary>The marker or drawing element under a screen position.</summary>
    public object GetInteractiveElement(Vector2 screenPosition)
    {
        double lng, lat;
        if (!GetCoords(screenPosition, out lng, out lat) || markerManager == null) return map != null ? map.GetDrawingElement(screenPosition) : null;
        for (int i = markerManager.items.Count - 1; i >= 0; i--)
        {
            OnlineMapsMarker m = markerManager.items[i];
            Vector2 p = GetScreenPosition(m.position.x, m.position.y);
            OnlineMapsVector2i o = m.GetAlignOffset();
            Rect r = new Rect(p.x - o.x * m.scale, p.y - (m.height - o.y) * m.scale, m.width * m.scale, m.height * m.scale);
            if (m.enabled && r.Contains(screenPosition)) return m;
        }
        return map.GetDrawingElement(screenPosition);
    }

    /// <summary>The coordinate at a screen position: the control's rectangle spans the map's view.</summary>
    public virtual bool GetCoords(Vector2 position, out double lng, out double lat)
    {
        double tx, ty;
        lng = lat = 0;
        if (!GetTile(position, out tx, out ty)) return false;
        map.projection.FromGridCoordinates(tx, ty, map.zoom, out lng, out lat);
        return true;
    }

    public virtual bool GetTile(Vector2 position, out double tx, out double ty)
    {
        Rect rect = GetRect();
        tx = ty = 0;
        if (map == null || !rect.Contains(position)) return false;
        double cx, cy;
        map.GetTilePosition(out cx, out cy);
        double scale = map.zoomCoof / GeoUtils.TileSize;
        tx = cx + (position.x - rect.center.x) / rect.width * map.width * scale;
        ty = cy - (position.y - rect.center.y) / rect.height * map.height * scale;
        return true;
    }

    /// <summary>The screen position of a coordinate.</summary>
    public virtual Vector2 GetScreenPosition(double lng, double lat)
    {
        Rect rect = GetRect();
        double tx, ty, cx, cy;
        map.projection.ToGridCoordinates(lng, lat, map.zoom, out tx, out ty);
        map.GetTilePosition(out cx, out cy);
        double scale = map.zoomCoof / GeoUtils.TileSize;
        return new Vector2((float)(rect.center.x + (tx - cx) / (map.width * scale) * rect.width),
            (float)(rect.center.y - (ty - cy) / (map.height * scale) * rect.height));
    }

    public virtual void SetTexture(Texture2D texture) { activeTexture = texture; }
    public virtual Rect GetRect() { return new Rect(0, 0, Screen.width, Screen.height); }

    protected virtual void Awake()
    {
        _instance = this;
        map = GetComponent<OnlineMaps>();
        if (map != null) map.control = this;
        markerManager = GetComponent<OnlineMapsMarkerManager>();
        rendererInstance = GetComponent<Renderer>();
    }
}
