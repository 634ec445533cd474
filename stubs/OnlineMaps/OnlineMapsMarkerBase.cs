// Stand-in for the Online Maps core's marker base (absent from the repository): a position on the map, a label, a
// scale, a rotation, a zoom range and a visibility; the managers add and remove markers and the map places them.
using System;
using UnityEngine;

public abstract partial class OnlineMapsMarkerBase : IDisposable
{
    public static Action<OnlineMapsMarkerBase> OnMarkerDrawTooltip;

    public Action<OnlineMapsMarkerBase> OnClick;
    public Action<OnlineMapsMarkerBase> OnPress;
    public Action<OnlineMapsMarkerBase> OnRelease;
    public Action<OnlineMapsMarkerBase> OnRollOver;
    public Action<OnlineMapsMarkerBase> OnRollOut;
    public Action<OnlineMapsMarkerBase> OnDrawTooltip;
    public Action<OnlineMapsMarkerBase> OnInitComplete;
    public Action<OnlineMapsMarkerBase> OnPositionChanged;
    public Action<OnlineMapsMarkerBase> OnEnabledChange;
    public Action<OnlineMapsMarkerBase> OnDrag;

    /// <summary>The manager that holds the marker (OnlineMapsMarkerManager or OnlineMapsMarker3DManager).</summary>
    public OnlineMapsInteractiveElementManagerBase manager;

    /// <summary>The map of the marker's manager, else the map of the scene.</summary>
    protected OnlineMaps map
    {
        get
        {
            OnlineMaps result = manager != null ? manager.map : null;
            return result != null ? result : OnlineMaps.instance;
        }
    }

    public string label = "";
    public float scale = 1;
    public float rotation;
    public bool locked;
    public OnlineMapsRange range = new OnlineMapsRange();
    public object customData;
    private readonly System.Collections.Generic.Dictionary<string, object> customFields = new System.Collections.Generic.Dictionary<string, object>();

    /// <summary>The marker's custom fields by name.</summary>
    public object this[string key]
    {
        get { object v; return customFields.TryGetValue(key, out v) ? v : null; }
        set { customFields[key] = value; }
    }
    public int order;
    public float positionAltitude;

    protected bool _enabled = true;
    protected double longitude, latitude;

    public virtual bool enabled
    {
        get { return _enabled; }
        set { _enabled = value; }
    }

    public Vector2 position
    {
        get { return new Vector2((float)longitude, (float)latitude); }
        set { SetPosition(value.x, value.y); }
    }

    public float rotationDegree
    {
        get { return rotation * 360; }
        set { rotation = value / 360; }
    }

    public void GetPosition(out double lng, out double lat)
    {
        lng = longitude;
        lat = latitude;
    }

    public Vector2 GetPosition() { return position; }

    public void GetCoordinates(out double lng, out double lat)
    {
        GetPosition(out lng, out lat);
    }

    public void GetGlobalPosition(out double lng, out double lat)
    {
        GetPosition(out lng, out lat);
    }

    public virtual void SetPosition(double lng, double lat)
    {
        if (longitude == lng && latitude == lat) return;
        longitude = lng;
        latitude = lat;
        if (OnPositionChanged != null) OnPositionChanged(this);
    }

    /// <summary>The marker's position in tiles at the map's zoom.</summary>
    public void GetTilePosition(out double tx, out double ty)
    {
        OnlineMaps map = OnlineMaps.instance;
        map.projection.ToGridCoordinates(longitude, latitude, map.zoom, out tx, out ty);
    }

    public virtual void UpdatePosition() { }
    public virtual void Dispose() { OnClick = OnRollOver = OnRollOut = OnDrawTooltip = OnInitComplete = null; }
    public virtual JsonNode2 ToJSON() { return null; }
    public virtual void DrawInSceneOfMap() { }
    public virtual void DrawInSceneOfMap(double tlx, double tly, double brx, double bry, int zoom) { }
    public virtual void RotationToDirection(OnlineMapsVector2d direction) { }
}
