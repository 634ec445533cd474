// Stand-in for the Online Maps core component (absent from the repository): the map holding its position, zoom and
// tiles. Coordinates and tiles use the Web Mercator math of the repository's MercatorProjection; the tiles that cover
// the view are made (MapTile2), handed to the TileManager and loaded from the provider's URL; the map services'
// base address (servicesUrl, the setting that points every web request of the scripts at one server) builds the
// tile URLs of the built-in provider. When the tiles change, the map's renderer (MapTileRenderer) draws the view into
// the texture control's texture.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class OnlineMaps : MonoBehaviour
{
    private static string _servicesUrl;

    /// <summary>
    /// The base address of the map web services (tiles, geocoding, places, directions, elevation). When it is set, every
    /// download of the scripts (DownloadRequest) goes to it: the request's path and query are kept, its scheme and host
    /// replaced (DownloadRequest.UrlRewriter).
    /// </summary>
    public static string servicesUrl
    {
        get { return _servicesUrl; }
        set
        {
            _servicesUrl = string.IsNullOrEmpty(value) ? null : value.TrimEnd('/');
            DownloadRequest.UrlRewriter = _servicesUrl == null ? null : (Func<string, string>)ToServices;
        }
    }

    private static string ToServices(string url)
    {
        Uri uri;
        return Uri.TryCreate(url, UriKind.Absolute, out uri) ? _servicesUrl + uri.PathAndQuery : url;
    }

    public static bool isPlaying = true;
    public static Action<OnlineMaps> OnPreloadTiles;

    private static OnlineMaps _instance;
    public static OnlineMaps instance { get { return _instance; } }

    public int width = 1024;
    public int height = 1024;
    public int countParentLevels = 5;
    public bool renderInThread;
    public bool labels = true;
    public string language = "en";
    public bool traffic;
    public MapProvider2 trafficProvider;
    public string customProviderURL = "http://localhost/{zoom}/{x}/{y}.png";
    public string customTrafficProviderURL;
    public ResourceLocation source = ResourceLocation.Online;
    public string resourcesPath = "OnlineMapsTiles/{zoom}/{x}/{y}";
    public string streamingAssetsPath = "OnlineMapsTiles/{zoom}/{x}/{y}.png";
    public bool useSoftwareJPEGDecoder;
    public bool notInteractUnderGUI = true;
    public TooltipTrigger showMarkerTooltip = TooltipTrigger.onHover;
    public Texture2D tooltipBackgroundTexture;
    public OnlineMapsRange zoomRange;
    public GeoBounds positionRange;
    public Vector2 tilesetSize = new Vector2(1024, 1024);

    public Action OnChangePosition;
    public Action OnChangeZoom;
    public Action OnMapUpdated;
    public Action OnGUIAfter;

    public MapTileRenderer buffer;
    public TileManager tileManager;
    /// <summary>Web Mercator (spherical), the projection of the map tiles.</summary>
    public CoordinateTransform projection = new MercatorProjection2();
    public OnlineMapsControlBase control;

    private MapProvider.MapType _activeType;
    private double longitude, latitude;
    private float _zoom = 3;

    /// <summary>Number of frames the map has redrawn.</summary>
    public int redrawCount;

    public MapProvider.MapType activeType
    {
        get { return _activeType ?? (_activeType = MapProvider.FindMapType(null)); }
        set { _activeType = value; Redraw(); }
    }

    public string mapType
    {
        get { return activeType.fullID; }
        set { activeType = MapProvider.FindMapType(value); }
    }

    public int zoom
    {
        get { return (int)_zoom; }
        set { floatZoom = value; }
    }

    public float floatZoom
    {
        get { return _zoom; }
        set
        {
            float z = Mathf.Clamp(value, 1, 20);
            if (zoomRange != null) z = Mathf.Clamp(z, Mathf.Max(zoomRange.min, 1), Mathf.Min(zoomRange.max, 20));
            if (Math.Abs(z - _zoom) < float.Epsilon) return;
            _zoom = z;
            if (OnChangeZoom != null) OnChangeZoom();
            Redraw();
        }
    }

    /// <summary>The scale of the tiles at the fractional zoom.</summary>
    public float zoomCoof { get { return 1 / Mathf.Pow(2, _zoom - (int)_zoom); } }

    public Vector2 position
    {
        get { return new Vector2((float)longitude, (float)latitude); }
        set { SetPosition(value.x, value.y); }
    }

    public OnlineMaps activeMap { get { return this; } }

    public void GetPosition(out double lng, out double lat)
    {
        lng = longitude;
        lat = latitude;
    }

    public void GetCenterPosition(out double lng, out double lat)
    {
        GetPosition(out lng, out lat);
    }

    public void SetPosition(double lng, double lat)
    {
        if (positionRange != null)
        {
            lng = Math.Min(Math.Max(lng, positionRange.MinLongitude), positionRange.MaxLongitude);
            lat = Math.Min(Math.Max(lat, positionRange.MinLatitude), positionRange.MaxLatitude);
        }
        while (lng < -180) lng += 360;
        while (lng > 180) lng -= 360;
        lat = Math.Min(Math.Max(lat, -85.05112878), 85.05112878);
        if (lng == longitude && lat == latitude) return;
        longitude = lng;
        latitude = lat;
        if (OnChangePosition != null) OnChangePosition();
        Redraw();
    }

    public void SetPositionAndZoom(double lng, double lat, float z = 0)
    {
        if (z > 0 && Math.Abs(Mathf.Clamp(z, 1, 20) - _zoom) > float.Epsilon)
        {
            _zoom = Mathf.Clamp(z, 1, 20);
            if (OnChangeZoom != null) OnChangeZoom();
        }
        SetPosition(lng, lat);
    }

    public void GetTilePosition(out double tx, out double ty)
    {
        projection.ToGridCoordinates(longitude, latitude, zoom, out tx, out ty);
    }

    public void SetTilePosition(double tx, double ty, int atZoom)
    {
        double lng, lat;
        projection.FromGridCoordinates(tx, ty, atZoom, out lng, out lat);
        SetPosition(lng, lat);
    }

    public void SetTilePosition(double tx, double ty)
    {
        double lng, lat;
        projection.FromGridCoordinates(tx, ty, zoom, out lng, out lat);
        SetPosition(lng, lat);
    }

    /// <summary>The corners of the view: top-left and bottom-right longitude and latitude.</summary>
    public void GetCorners(out double tlx, out double tly, out double brx, out double bry)
    {
        double tx, ty;
        GetTilePosition(out tx, out ty);
        double hx = width / 2.0 / GeoUtils.TileSize * zoomCoof, hy = height / 2.0 / GeoUtils.TileSize * zoomCoof;
        projection.FromGridCoordinates(tx - hx, ty - hy, zoom, out tlx, out tly);
        projection.FromGridCoordinates(tx + hx, ty + hy, zoom, out brx, out bry);
    }

    public Vector2 topLeftPosition { get { double a, b, c, d; GetCorners(out a, out b, out c, out d); return new Vector2((float)a, (float)b); } }
    public Vector2 bottomRightPosition { get { double a, b, c, d; GetCorners(out a, out b, out c, out d); return new Vector2((float)c, (float)d); } }
    /// <summary>The view (the marker layer reads its size as mapWidth and mapHeight).</summary>
    public OnlineMaps GetTopLeftPosition() { return this; }
    public void GetTopLeftPosition(out double lng, out double lat) { double a, b; GetCorners(out lng, out lat, out a, out b); }
    public void GetBottomRightPosition(out double lng, out double lat) { double a, b; GetCorners(out a, out b, out lng, out lat); }
    public int mapWidth { get { return width; } }
    public int mapHeight { get { return height; } }
    public Vector2 GetBottomRightPosition() { return bottomRightPosition; }

    /// <summary>Whether a coordinate lies in the view.</summary>
    public bool InMapView(double lng, double lat)
    {
        double tlx, tly, brx, bry;
        GetCorners(out tlx, out tly, out brx, out bry);
        return lng >= tlx && lng <= brx && lat <= tly && lat >= bry;
    }

    public float GetFloatZoom() { return floatZoom; }
    public OnlineMapsControlBase GetControl() { return control; }
    public MapTileRenderer GetBuffer() { return buffer; }
    public MapTileRenderer GetActiveBuffer() { return buffer; }
    public CoordinateTransform GetProjection() { return projection; }
    public CoordinateTransform GetActiveProjection() { return projection; }
    public CoordinateTransform GetCurrentProjection() { return projection; }
    public MapProvider.MapType GetActiveType() { return activeType; }

    public Action OnLateUpdateBefore;
    public bool needRedraw;
    public float tileSize { get { return GeoUtils.TileSize; } }
    public float zoomDiv { get { return zoomCoof; } }

    /// <summary>The view's corners in tiles at the map's zoom.</summary>
    public void GetTileCorners(out double tlx, out double tly, out double brx, out double bry)
    {
        double tx, ty;
        GetTilePosition(out tx, out ty);
        double hx = width / 2.0 / GeoUtils.TileSize * zoomCoof, hy = height / 2.0 / GeoUtils.TileSize * zoomCoof;
        tlx = tx - hx;
        tly = ty - hy;
        brx = tx + hx;
        bry = ty + hy;
    }

    /// <summary>The view's corners in tiles at a zoom.</summary>
    public void GetTileCorners(out double tlx, out double tly, out double brx, out double bry, int atZoom)
    {
        GetTileCorners(out tlx, out tly, out brx, out bry);
        double f = Math.Pow(2, atZoom - zoom);
        tlx *= f; tly *= f; brx *= f; bry *= f;
    }

    public void GetTilePosition(out double tx, out double ty, int atZoom)
    {
        projection.ToGridCoordinates(longitude, latitude, atZoom, out tx, out ty);
    }

    /// <summary>The view's bounds.</summary>
    public Bounds2 bounds
    {
        get
        {
            double tlx, tly, brx, bry;
            GetCorners(out tlx, out tly, out brx, out bry);
            return new Bounds2(tlx, bry, brx - tlx, tly - bry);
        }
    }

    public void SetTexture(Texture2D texture) { if (control != null) control.SetTexture(texture); }

    /// <summary>Asks the map services whether they answer, and calls back with the result.</summary>
    public void CheckServerConnection(Action<bool> callback)
    {
        DownloadRequest request = new DownloadRequest(servicesUrl + "/status");
        request.OnCompleted += r => callback(!r.HasFailure);
    }

    /// <summary>The drawing element under a screen position, if any.</summary>
    public DrawingElement GetDrawingElement(Vector2 screenPosition)
    {
        double lng, lat;
        if (control == null || !control.GetCoords(screenPosition, out lng, out lat)) return null;
        OnlineMapsDrawingElementManager manager = OnlineMapsDrawingElementManager.instance;
        if (manager == null) return null;
        for (int i = manager.items.Count - 1; i >= 0; i--)
        {
            if (manager.items[i].HitTest(new Vector2((float)lng, (float)lat), zoom)) return manager.items[i];
        }
        return null;
    }

    /// <summary>Makes the tiles that cover the view (and their parents up to countParentLevels) and loads them.</summary>
    public void Redraw()
    {
        redrawCount++;
        if (tileManager == null) return;
        double tx, ty;
        GetTilePosition(out tx, out ty);
        int max = 1 << zoom;
        int cx = (int)Math.Ceiling(width / 2.0 / GeoUtils.TileSize) + 1, cy = (int)Math.Ceiling(height / 2.0 / GeoUtils.TileSize) + 1;
        for (int y = (int)ty - cy; y <= (int)ty + cy; y++)
        {
            if (y < 0 || y >= max) continue;
            for (int x = (int)tx - cx; x <= (int)tx + cx; x++)
            {
                int wx = ((x % max) + max) % max;
                MapTile tile;
                if (!tileManager.TryFindTile(zoom, wx, y, out tile)) new MapTile2(wx, y, zoom, this);
            }
        }
        if (OnMapUpdated != null) OnMapUpdated();
    }

    public void RedrawImmediately()
    {
        Redraw();
    }

    protected virtual void Awake()
    {
        _instance = this;
        control = GetComponent<OnlineMapsControlBase>();
        tileManager = new TileManager(this);
        buffer = new MapTileRenderer(this);
        // a tile not loaded yet shows blank pixels
        if (MapTile2.EmptyPixels == null) MapTile2.EmptyPixels = new Color32[GeoUtils.TileSize * GeoUtils.TileSize];
    }

    protected virtual void Start()
    {
        if (control == null) control = GetComponent<OnlineMapsControlBase>();
        if (control != null && control.resultIsTexture && control.activeTexture == null)
        {
            // A texture control shows the map in a texture of the map's size.
            control.SetTexture(new Texture2D(width, height) { name = "Map" });
        }
        Redraw();
    }

    private int drawnCount;

    protected virtual void Update()
    {
        if (needRedraw) { needRedraw = false; Redraw(); }
        if (tileManager != null) tileManager.ProcessLoadQueue();
        // When the tiles have changed, the renderer draws the view and the texture control shows its pixels.
        if (drawnCount != redrawCount && buffer != null && control != null && control.resultIsTexture && control.activeTexture != null)
        {
            drawnCount = redrawCount;
            buffer.RenderOverlayFrame();
            control.activeTexture.SetPixels32(buffer.OutputPixels);
            control.activeTexture.Apply();
        }
    }
}
