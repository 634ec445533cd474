using System;
using UnityEngine;

/// <summary>
/// Class describes methods for working with markers
/// </summary>
[Serializable]
public partial class OnlineMapsMarker3D : OnlineMapsMarkerBase
{
    #region NestedTypes

    /// <summary>
    /// Size type for marker
    /// </summary>
    public enum MarkerSizeMode
        {
        scene, //в масштабе сцены
        realWorld, //в масштабе реального мира
        meters, //в метрах
        screen,
    }

    #endregion

    #region Variables

    /// <summary>
    /// Whether to verify belonging of marker to the map area
    /// </summary>
    public bool checkMapBoundaries = true;

    /// <summary>
    /// Function to check the marker on the boundaries
    /// </summary>
    public System.Func<bool> OnCheckMapBoundaries;

    /// <summary>
    /// Altitude of the marker
    /// </summary>
    public float? altitude;

    /// <summary>
    /// Type of elevation
    /// </summary>
    public PositionMode altitudeType;

    /// <summary>
    /// Reference to the 3D control
    /// </summary>
    [NonSerialized]
    public OnlineMapsControlBase3D control;

    /// <summary>
    /// Whether to initialize the marker
    /// </summary>
    [HideInInspector]
    public bool inited;

    /// <summary>
    /// Reference to the marker's game object
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public GameObject instance;

    private bool _visible = true;

    /// <summary>
    /// The marker's prefab
    /// </summary>
    public GameObject prefab;

    /// <summary>
    /// Size type scale
    /// </summary>
    public MarkerSizeMode sizeType = MarkerSizeMode.scene;

    private GameObject _prefab;
    private Vector3 _relativePosition;
    [SerializeField]
    private float _rotationY;

    #endregion

    #region Methods

    /// <summary>
    /// Specialized constructor
    /// </summary>
    public OnlineMapsMarker3D()
    {
    }

    /// <summary>
    /// Specialized constructor
    /// </summary>
    /// <param name="gameObject">The marker's prefab</param>
    public OnlineMapsMarker3D(GameObject gameObject)
        : this()
    {
        // The given object serves as both prefab and instance, so _prefab equals prefab and no
        // rebuild happens on the first draw.
        prefab = _prefab = gameObject;
        instance = gameObject;
        gameObject.AddComponent<OnlineMapsMarker3DInstance>().Marker = this;
        DrawInSceneOfMap();
    }

    /// <summary>
    /// Initializes the marker
    /// </summary>
    /// <param name="parent">Parent object</param>
    public void Init(Transform parent)
    {
        // Init can be called again, so any existing instance is destroyed first to avoid leaving a
        // stray object.
        if (instance != null) MapGeometry.SafeDestroy(instance);

        if (prefab == null)
        {
            instance = GameObject.CreatePrimitive(PrimitiveType.Cube);
            instance.transform.localScale = Vector3.one;
        }
        else instance = UnityEngine.Object.Instantiate(prefab);

        // Records which prefab the instance was built from; the draw code compares it with prefab
        // and rebuilds when they differ.
        _prefab = prefab;

        instance.transform.parent = parent;
        // Restores the stored Y rotation, which survives rebuilding the instance.
        instance.transform.localRotation = Quaternion.Euler(0, _rotationY, 0);
        instance.layer = parent.gameObject.layer;

        OnlineMapsMarker3DInstance markerInstance = instance.AddComponent<OnlineMapsMarker3DInstance>();
        markerInstance.Marker = this;

        // The new instance starts hidden, and _visible is set to match, so the next draw activates
        // it through the visible setter.
        _visible = false;
        instance.SetActive(false);

        inited = true;
        control = map.control as OnlineMapsControlBase3D;

        DrawInSceneOfMap();

        if (OnInitComplete != null) OnInitComplete(this);
    }

    /// <summary>
    /// Recreates the marker's game object and draws it on the map
    /// </summary>
    public void Reinit()
    {
        double tlx2, tly1, brx2, bry1;
        map.GetCorners(out tlx2, out tly1, out brx2, out bry1);
        Reinit(tlx2, tly1, brx2, bry1, map.zoom);
    }

    /// <summary>
    /// Recreates the marker's game object and draws it on the map
    /// </summary>
    /// <param name="tlx2">Left boundary of the map</param>
    /// <param name="tly1">Upper boundary of the map</param>
    /// <param name="brx2">Right boundary of the map</param>
    /// <param name="bry1">Lower boundaries of the map</param>
    /// <param name="zoom"></param>
    public void Reinit(double tlx2, double tly1, double brx2, double bry1, int zoom)
    {
        if (instance != null)
        {
            // The parent is read before destroying the instance, since Init needs it.
            Transform parent = instance.transform.parent;
            MapGeometry.SafeDestroy(instance);
            Init(parent);
        }
        DrawInSceneOfMap(tlx2, tly1, brx2, bry1, zoom);

        if (OnInitComplete != null) OnInitComplete(this);
    }

    /// <summary>
    /// Destroys the marker's game object
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        if (instance != null)
        {
            MapGeometry.SafeDestroy(instance);
            instance = null;
        }
    }

    /// <summary>
    /// Draws a marker on the map
    /// </summary>
    public override void DrawInSceneOfMap()
    {
        double tlx2, tly1, brx2, bry1;
        map.GetCorners(out tlx2, out tly1, out brx2, out bry1);
        DrawInSceneOfMap(tlx2, tly1, brx2, bry1, map.zoom);
    }

    /// <summary>
    /// Draws a marker on the map
    /// </summary>
    /// <param name="tlx">Left boundary of the map</param>
    /// <param name="tly">Upper boundary of the map</param>
    /// <param name="brx">Right boundary of the map</param>
    /// <param name="bry">Lower boundaries of the map</param>
    /// <param name="zoom"></param>
    public override void DrawInSceneOfMap(double tlx, double tly, double brx, double bry, int zoom)
    {
        // Falls back to the shared 3D control. Drawing is skipped until the control has a mesh.
        if (control == null) control = OnlineMapsControlBase3D.instance;
        if (control.meshFilter == null) return;

        double tlx1, tly2, brx1, bry2;
        map.GetTileCorners(out tlx1, out tly2, out brx1, out bry2, zoom);
        float yScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(tlx, tly, brx, bry);

        DrawInSceneOfMap(control.meshFilter.sharedMesh.bounds, tlx, tly, brx, bry, zoom, tlx1, tly2, brx1, bry2, yScale);
    }

    /// <summary>
    /// Draws a marker on the map
    /// </summary>
    /// <param name="map">Map</param>
    /// <param name="control">Control</param>
    /// <param name="bounds">Boundaries of the map</param>
    /// <param name="tlx2">Left boundary of the map</param>
    /// <param name="tly1">Upper boundary of the map</param>
    /// <param name="brx2">Right boundary of the map</param>
    /// <param name="bry1">Lower boundaries of the map</param>
    /// <param name="zoom"></param>
    /// <param name="tlx1">Left tile position of the map</param>
    /// <param name="tly2">Upper tile position of the map</param>
    /// <param name="brx1">Right tile position of the map</param>
    /// <param name="bry2">Lower tile position of the map</param>
    /// <param name="yScale">Elevation scale</param>
    public void DrawInSceneOfMap(OnlineMaps map, OnlineMapsControlBase3D control, Bounds bounds, double tlx2, double tly1, double brx2, double bry1, int zoom, double tlx1, double tly2, double brx1, double bry2, float yScale)
    {
        DrawInSceneOfMap(bounds, tlx2, tly1, brx2, bry1, zoom, tlx1, tly2, brx1, bry2, yScale);
    }

    /// <summary>
    /// Draws a marker on the map
    /// </summary>
    /// <param name="bounds">Boundaries of the map</param>
    /// <param name="tlx2">Left boundary of the map</param>
    /// <param name="tly1">Upper boundary of the map</param>
    /// <param name="brx2">Right boundary of the map</param>
    /// <param name="bry1">Lower boundaries of the map</param>
    /// <param name="zoom"></param>
    /// <param name="tlx1">Left tile position of the map</param>
    /// <param name="tly2">Upper tile position of the map</param>
    /// <param name="brx1">Right tile position of the map</param>
    /// <param name="bry2">Lower tile position of the map</param>
    /// <param name="yScale">Elevation scale</param>
    public void DrawInSceneOfMap(Bounds bounds, double tlx2, double tly1, double brx2, double bry1, int zoom, 
                                 double tlx1, double tly2, double brx1, double bry2,
                                 float yScale)
    {
        if (!enabled) return;
        // The game object is created lazily on the first draw.
        if (instance == null) Init(control.marker3DManager.container);

        // Order matters: the zoom range wins, then a custom boundary callback, then the built-in
        // latitude/longitude test.
        if (!range.Contains(zoom)) visible = false;
        else if (OnCheckMapBoundaries != null) visible = OnCheckMapBoundaries();
        else if (checkMapBoundaries)
        {
            // Check 180 ° Meridian
            if (latitude > tly1 || latitude < bry1) visible = false;
            else if (tlx2 < brx2)
            {
                // When the view does not cross the 180° meridian, the longitude is also tried
                // shifted by ±360 so that values outside -180..180 still match. When tlx2 > brx2
                // the view crosses the meridian, and the marker is hidden only if its longitude
                // lies in the gap between brx2 and tlx2.
                visible = longitude >= tlx2 && longitude <= brx2 ||
                          longitude - 360 >= tlx2 && longitude - 360 <= brx2 ||
                          longitude + 360 >= tlx2 && longitude + 360 <= brx2;
            }
            else visible = !(tlx2 > brx2 && longitude < tlx2 && longitude > brx2);
        }
        else visible = true;

        if (!visible) return;

        if (_prefab != prefab)
        {
            Reinit(tlx2, tly1, brx2, bry1, zoom);
        }

        double px, py;
        map.projection.CoordinatesToTile(longitude, latitude, zoom, out px, out py);

        // There are 2^zoom tiles per axis, e.g. 8 at zoom 3. If the right tile edge is left of the
        // left one, the view wraps, e.g. tlx1 = 7 and brx1 = 1 gives wD = -6 + 8 = 2.
        int tilesnum = 1 << zoom;
        double wD = brx1 - tlx1;
        double w =  px - tlx1;
        if (wD <= 0) wD += tilesnum;

        if (checkMapBoundaries)
        {
            // Wraps the offset back into 0..tilesnum so a marker just past the tile seam lands
            // inside the view.
            if (w < 0) w += tilesnum;
            else if (w > tilesnum) w -= tilesnum;
        }
        else
        {
            // Without boundary checks the marker may sit beyond the view. If it is farther from
            // the left edge than from the right edge, both plain and shifted by a world width, it
            // is moved one world width to the right.
            double d1 = Math.Abs(px - tlx1);
            double d2 = Math.Abs(px - brx1);
            double d3 = Math.Abs(px - brx1 + tilesnum);
            if (d1 > d2 && d1 > d3) w += tilesnum;
        }

        // tx and ty are 0..1 across the view, with ty measured down from the top edge.
        double tx = w / wD;
        double ty = (tly2 - py) / (tly2 - bry2);

        _relativePosition = new Vector3((float)tx, 0, (float)ty);

        OnlineMapsTileSetControl tsc = control as OnlineMapsTileSetControl;
        double ax, ay;
        if (tsc != null)
        {
            // The tileset spans x from 0 to -sizeInScene.x and y from 0 to sizeInScene.y. For
            // example, tx = 0 gives ax = 0 and tx = 1 gives ax = -sizeInScene.x.
            ax = -tsc.sizeInScene.x / 2 - (tx - 0.5) * tsc.sizeInScene.x;
            ay = tsc.sizeInScene.y / 2 + (ty - 0.5) * tsc.sizeInScene.y;
        }
        else
        {
            Vector3 center = bounds.center;
            Vector3 size = bounds.size;
            // tx = ty = 0.5 maps to the bounds center.
            ax = center.x - (tx - 0.5) * size.x / map.transform.lossyScale.x;
            ay = center.z + (ty - 0.5) * size.z / map.transform.lossyScale.z;
        }

        Vector3 oldPos = instance.transform.localPosition;
        float elevation = 0;
        bool hasElev = hasElevation;
        if (altitude != null)
        {
            float elevYScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(tlx2, tly1, brx2, bry1);
            elevation = altitude.Value;
            // A relative altitude is added on top of the terrain height, but only for a tileset
            // with elevation enabled.
            if (altitudeType == PositionMode.relative && tsc != null && hasElev) elevation += elevationManager.GetUnscaledElevationValue(ax, ay, tlx2, tly1, brx2, bry1);
            elevation *= elevYScale;
            if (tsc != null && hasElev)
            {
                // With bottomMode minValue the lowest terrain point is shifted to zero, so the
                // marker height is shifted by the same amount.
                if (elevationManager.bottomMode == ValueBound.minValue) elevation -= (elevationManager.minValue * yScale);
                elevation *= elevationManager.scale;
            }
        }
        else if (tsc != null && hasElev) elevation = elevationManager.GetElevationValue(ax, ay, yScale, tlx2, tly1, brx2, bry1);

        Vector3 pos = new Vector3((float)ax, elevation, (float)ay);

        if (sizeType == MarkerSizeMode.meters)
        {
            double x, y;
            MapGeometry.GeoDistanceParts(tlx2, tly1, brx2, bry1, out x, out y);
            if (tsc != null)
            {
                // Converts the measured span into scene size per thousandth of that span. For
                // example, 1024 scene units over a span of 2 gives 1024 / 2 / 1000 = 0.512.
                x = tsc.sizeInScene.x / x / 1000;
                y = tsc.sizeInScene.y / y / 1000;
            }
            float s = (float)((x + y) / 2 * scale);
            instance.transform.localScale = new Vector3(s, s, s);
        }

        // Assigns the position only on change, to avoid rewriting the transform every redraw.
        if (oldPos != pos) instance.transform.localPosition = pos;
    }

    /// <summary>
    /// Changes the direction of the marker
    /// </summary>
    /// <param name="v">Coordinates of point</param>
    public override void RotationToDirection(OnlineMapsVector2d v)
    {
        double px, py;
        // Both points are projected at the same fixed zoom 20 so the bearing is computed in one
        // tile space.
        map.projection.CoordinatesToTile(v.x, v.y, 20, out px, out py);

        double mx, my;
        map.projection.CoordinatesToTile(longitude, latitude, 20, out mx, out my);

        rotation = Quaternion.Euler(0, (float)(MapGeometry.Bearing(px, py, mx, my) - 90), 0);
    }

    /// <summary>
    /// Coordinates of the marker relative to the map
    /// </summary>
    public Vector3 relativePosition
    {
        get
        {
            // A disabled marker reports the zero vector.
            if (!enabled) return Vector3.zero;
            return _relativePosition;
        }
    }

    /// <summary>
    /// Rotation angle around Y-axis
    /// </summary>
    public float rotationY
    {
        get { return _rotationY; }
        set
        {
            // The value is stored before the rotation setter runs, so it is kept even when no
            // instance exists yet.
            _rotationY = value;
            rotation = Quaternion.Euler(0, value, 0);
        }
    }

    /// <summary>
    /// Marker instance transform
    /// </summary>
    public Transform transform
    {
        get
        {
            if (instance == null) return null;
            return instance.transform;
        }
    }

    /// <summary>
    /// Whether to show marker
    /// </summary>
    private bool visible
    {
        get { return _visible; }
        set
        {
            // Skips SetActive when the state is unchanged.
            if (_visible == value) return;

            _visible = value;
            if (instance != null) instance.SetActive(value);
        }
    }

    /// <summary>
    /// Whether the elevation manager is present and enabled
    /// </summary>
    protected bool hasElevation
    {
        get { return elevationManager != null && elevationManager.enabled; }
    }

    /// <summary>
    /// Elevation manager of the control
    /// </summary>
    protected OnlineMapsElevationManagerBase elevationManager
    {
        get { return control.elevationManager; }
    }

    /// <summary>
    /// Rotation of marker
    /// </summary>
    public Quaternion rotation
    {
        get
        {
            // Without an instance this returns a default Quaternion with all components zero.
            if (transform == null) return new Quaternion();
            return transform.localRotation;
        }
        set
        {
            // With no instance the rotation is not applied and _rotationY keeps its old value.
            if (transform != null)
            {
                transform.localRotation = value;
                _rotationY = value.eulerAngles.y;
            }
        }
    }

    /// <summary>
    /// Converts the marker to JSON
    /// </summary>
    /// <returns>JSON node</returns>
    public override JsonNode2 ToJSON()
    {
        // Uses 0 as the prefab id when no prefab is set.
        return base.ToJSON().AppendObject(new MarkerStyleKey<int, float, int>(prefab != null ? prefab.GetInstanceID() : 0, _rotationY, (int)sizeType));
    }

    /// <summary>
    /// Toggle marker
    /// </summary>
    public override bool enabled
    {
        set
        {
            if (_enabled == value) return;

            _enabled = value;

            // Disabling only hides the object. Enabling redraws only while playing.
            if (!value)
            {
                visible = false;
            }
            else if (OnlineMaps.isPlaying) DrawInSceneOfMap();

            if (OnEnabledChange != null) OnEnabledChange(this);
        }
    }

    #endregion
}
