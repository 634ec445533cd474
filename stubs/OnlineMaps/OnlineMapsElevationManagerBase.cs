// Stand-in for the Online Maps core's elevation manager base (absent from the repository): the map and control it
// serves, the range of the loaded elevations, their scale and the events of an elevation request.
using System;
using UnityEngine;

public abstract partial class OnlineMapsElevationManagerBase : MonoBehaviour
{
    public static Action OnElevationRequested;
    public static Action OnElevationUpdated;
    public static Action<string> OnElevationFails;

    protected static OnlineMapsElevationManagerBase _instance;

    /// <summary>The active elevation manager.</summary>
    public static OnlineMapsElevationManagerBase instance { get { return _instance; } }

    /// <summary>Whether an elevation manager is active.</summary>
    public static bool isRunning { get { return _instance != null && _instance.enabled; } }

    /// <summary>The elevation from the active manager at a point of the map's mesh; 0 without one.</summary>
    public static float GetElevation(double x, double z, float yScale, double tlx, double tly, double brx, double bry)
    {
        return isRunning ? _instance.GetElevationValue(x, z, yScale, tlx, tly, brx, bry) : 0;
    }

    /// <summary>Called with the corners (longitude, latitude) of an area whose elevations are wanted, when the scene
    /// gives them itself instead of the web service.</summary>
    public static Action<double, double, double, double> OnGetElevation;

    public OnlineMaps map;
    public OnlineMapsControlBaseDynamicMesh control;

    /// <summary>The map's tile position (integer) when the elevations were last requested.</summary>
    protected OnlineMapsVector2i lastTilePosition = new OnlineMapsVector2i(-1, -1);
    protected OnlineMapsVector2i mapCenterPoint = new OnlineMapsVector2i(-1, -1);

    /// <summary>The map's top-left tile (integer) now.</summary>
    protected OnlineMapsVector2i tilePosition
    {
        get
        {
            double tlx, tly, brx, bry;
            map.GetTileCorners(out tlx, out tly, out brx, out bry);
            return new OnlineMapsVector2i((int)tlx, (int)tly);
        }
    }

    protected OnlineMapsVector2i centerPosition { get { return tilePosition; } }

    // The names that the elevation managers use for the members above.
    protected OnlineMaps MapControl { get { return map; } }
    protected OnlineMapsControlBaseDynamicMesh ControlUpdater { get { return control; } }
    protected Vector2 sizeInScene { get { return control.sizeInScene; } }

    /// <summary>Takes the loaded elevations: their range, then the map redraws.</summary>
    protected void UpdateData()
    {
        UpdateElevationRange();
    }
    public float scale = 1;
    public ValueBound bottomMode = ValueBound.Zero;
    public OnlineMapsRange zoomRange = new OnlineMapsRange(11, 20);
    public short minValue;
    public short maxValue;

    /// <summary>The scale of the elevations over the view's corners, from the active elevation manager.</summary>
    public static float GetBestElevationYScale(double tlx, double tly, double brx, double bry)
    {
        OnlineMapsControlBase3D control = OnlineMapsControlBase3D.instance;
        OnlineMapsElevationManagerBase manager = control != null ? control.elevationManager : null;
        return manager != null && manager.enabled ? manager.scale : 1;
    }

    /// <summary>The highest loaded elevation, scaled.</summary>
    public float GetMaxElevation(float yScale) { return maxValue * yScale; }

    protected virtual void Start()
    {
        map = GetComponent<OnlineMaps>();
        control = GetComponent<OnlineMapsControlBaseDynamicMesh>();
    }

    protected virtual void Update() { }
    protected virtual void OnEnable() { _instance = this; }
    protected virtual void OnDestroy() { }
    public virtual void CancelCurrentElevationRequest() { }
    public virtual void RequestNewElevationData() { }
    protected virtual void UpdateElevationRange() { }
    public virtual bool IsDataReady { get { return false; } }
    public virtual void SetElevationData(short[,] data) { }
    public abstract float GetElevationValue(double x, double z, float yScale, double tlx, double tly, double brx, double bry);
    public abstract float GetUnscaledElevationValue(double x, double z, double tlx, double tly, double brx, double bry);
}
