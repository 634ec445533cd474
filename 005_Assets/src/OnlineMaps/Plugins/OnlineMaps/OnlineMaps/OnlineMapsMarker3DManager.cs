/*
 * Manages 3D map markers as scene objects grouped under a container parented to the map. Markers
 * come from a prefab through Create, from an existing GameObject through
 * CreateFromExistGameObject, from the N key in Update at the pointer's map coordinates, or from a
 * saved JSON node through LoadSettings. GetSettingsNode adds this manager's own settings to the
 * base node so that they can be loaded back. OnEnable binds every stored marker to this manager
 * and to the map's 3D control, and OnDisable reinitialises them. The static CreateItem overloads
 * forward to the current instance and return null when it is null.
 */
using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// 3D markers manager class.
/// Inherited from OnlineMapsMarkerManagerBase
/// </summary>
[Serializable]
[DisallowMultipleComponent]
[AddComponentMenu("")]
public class OnlineMapsMarker3DManager : OnlineMapsMarkerManagerBase<OnlineMapsMarker3DManager, OnlineMapsMarker3D>
{
    /// <summary>
    /// Default prefab for markers created with the N key.
    /// </summary>
    public GameObject defaultPrefab;

    /// <summary>
    /// Allow add marker with keyboard events? (N key)
    /// </summary>
    public bool allowAddMarker3DByN = true;

    private Transform _container;

    /// <summary>
    /// Container for the marker instances.
    /// </summary>
    public Transform container
    {
        get
        {
            // The container is built on first access, or rebuilt after the Unity object is
            // destroyed, since a destroyed object compares equal to null.
            if (_container == null)
            {
                GameObject go = new GameObject("3D Markers");
                _container = go.transform;
                _container.parent = map.transform;
                // The local transform is reset so that marker positions are relative to the map's
                // transform.
                _container.localPosition = Vector3.zero;
                _container.localRotation = Quaternion.identity;
                _container.localScale = Vector3.one;
            }
            return _container;
        }
    }

    public override MenuCommand[] GetSavableItems()
    {
        // The array is built once, and later calls return the same cached array.
        if (savableItems != null) return savableItems;

        savableItems = new[]
        {
            new MenuCommand("markers3D", "3D Markers", GetSettingsNode)
            {
                // When saved settings are restored, LoadSettings receives the stored node.
                ExecuteWithArgs = LoadSettings,
                Priority = 90
            }
        };
        return savableItems;
    }

    /// <summary>
    /// Adds a marker
    /// </summary>
    /// <param name="longitude">Longitude</param>
    /// <param name="latitude">Latitude</param>
    /// <param name="prefab">Prefab</param>
    /// <returns></returns>
    public OnlineMapsMarker3D Create(double longitude, double latitude, GameObject prefab)
    {
        OnlineMapsMarker3D item = CreateNew(longitude, latitude);
        item.prefab = prefab;
        item.manager = this;
        item.scale = defaultScale;
        // Instantiation and placement are left to the marker, which is given the shared container
        // as its parent.
        item.Init(container);
        Redraw();
        return item;
    }

    /// <summary>
    /// Creates a marker from an existing GameObject
    /// </summary>
    /// <param name="longitude">Longitude</param>
    /// <param name="latitude">Latitude</param>
    /// <param name="gameObject">Existing GameObject</param>
    /// <returns></returns>
    public OnlineMapsMarker3D CreateFromExistGameObject(double longitude, double latitude, GameObject gameObject)
    {
        OnlineMapsMarker3D item = CreateNew(longitude, latitude);
        // The existing GameObject serves as both the prefab and the instance, so nothing new is
        // instantiated. Init is skipped, and inited and control are set here by hand.
        item.prefab = item.instance = gameObject;
        item.control = map.control as OnlineMapsControlBase3D;
        item.manager = this;
        item.scale = defaultScale;
        // The added component links the GameObject back to its marker.
        gameObject.AddComponent<OnlineMapsMarker3DInstance>().Marker = item;
        item.inited = true;
        // The manager's own Update runs before OnInitComplete fires and the map redraws.
        Update();
        if (item.OnInitComplete != null) item.OnInitComplete(item);
        Redraw();
        return item;
    }

    #region CreateItem
    /// <summary>
    /// Creates a marker
    /// </summary>
    /// <param name="longitude">Longitude</param>
    /// <param name="latitude">Latitude</param>
    /// <param name="prefab">Prefab</param>
    /// <returns></returns>
    public static OnlineMapsMarker3D CreateItem(double longitude, double latitude, GameObject prefab)
    {
        return instance != null ? instance.Create(longitude, latitude, prefab) : null;
    }

    /// <summary>
    /// Creates a marker
    /// </summary>
    /// <param name="location">Location of the marker (X - longitude, Y - latitude)</param>
    /// <param name="prefab">Prefab</param>
    /// <returns></returns>
    public static OnlineMapsMarker3D CreateItem(Vector2 location, GameObject prefab)
    {
        // The float components of the Vector2 are widened to double, so the position keeps only
        // float precision.
        return instance != null ? instance.Create(location.x, location.y, prefab) : null;
    }

    /// <summary>
    /// Creates a marker from an existing GameObject
    /// </summary>
    /// <param name="longitude">Longitude</param>
    /// <param name="latitude">Latitude</param>
    /// <param name="gameObject">Existing GameObject</param>
    /// <returns></returns>
    public static OnlineMapsMarker3D CreateItemFromExistGameObject(double longitude, double latitude,
        GameObject gameObject)
    {
        return instance != null ? instance.CreateFromExistGameObject(longitude, latitude, gameObject) : null;
    }
    #endregion

    /// <summary>
    /// Loads the markers and the manager settings
    /// </summary>
    /// <param name="json">Settings node</param>
    public void LoadSettings(JsonNode2 json)
    {
        JsonNode2 items = json["items"];
        // Existing markers are removed before the saved ones are added, so a load replaces the
        // marker set instead of merging into it.
        RemoveAll(true);

        foreach (JsonNode2 jitem in items)
        {
            OnlineMapsMarker3D marker = new OnlineMapsMarker3D();

            double mx = jitem.GetValueOrDefault<double>("longitude");
            double my = jitem.GetValueOrDefault<double>("latitude");

            // Each marker is rebuilt field by field from its JSON entry and then registered
            // through Add, without Create.
            marker.SetPosition(mx, my);

            marker.range = jitem.GetValueOrDefault<OnlineMapsRange>("range");
            marker.label = jitem.GetValueOrDefault<string>("label");
            // The prefab is stored as an integer ID, as written by GetSettingsNode. The result is
            // cast with as, so anything other than a GameObject leaves prefab null.
            marker.prefab = MapGeometry.NullObject(jitem.GetValueOrDefault<int>("prefab")) as GameObject;
            marker.rotationY = jitem.GetValueOrDefault<float>("rotationY");
            marker.scale = jitem.GetValueOrDefault<float>("scale");
            marker.enabled = jitem.GetValueOrDefault<bool>("enabled");
            // The size mode is stored as an int and cast back to the enum.
            marker.sizeType = (OnlineMapsMarker3D.MarkerSizeMode)jitem.GetValueOrDefault<int>("sizeType");
            Add(marker);
        }

        (json["settings"] as JsonObject).PopulateObject(this, BindingFlags.Instance | BindingFlags.Public);
    }

    protected override JsonNode2 GetSettingsNode()
    {
        JsonNode2 json = base.GetSettingsNode();
        // The default prefab is saved as its instance ID, or -1 when none is assigned.
        json["settings"].AppendObject(new
        {
            allowAddMarker3DByN,
            defaultPrefab = defaultPrefab != null ? defaultPrefab.GetInstanceID() : -1,
            defaultScale
        });
        return json;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        OnlineMapsControlBase3D control = map.control as OnlineMapsControlBase3D;
        // Without a 3D control, no markers are bound.
        if (control == null) return;

        // This manager takes the control's marker3DManager slot only when it is empty.
        if (control.marker3DManager == null) control.marker3DManager = this;

        foreach (OnlineMapsMarker3D marker in _items)
        {
            // Markers that already had a manager are redrawn in the map's scene. Markers with no
            // manager yet are only bound here.
            bool hadNoManager = marker.manager == null;
            marker.manager = this;
            marker.control = control;
            if (!hadNoManager) marker.DrawInSceneOfMap();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Each marker is reinitialised when the manager is disabled.
        foreach (OnlineMapsMarker3D marker in _items) marker.Reinit();
    }

    protected override void Update()
    {
        base.Update();

        double lng, lat;
        // Because of short-circuiting, GetCoords is called only when the feature is on and N was
        // released. A marker is added only if GetCoords reports success.
        if (allowAddMarker3DByN && Input.GetKeyUp(KeyCode.N) && map.control.GetCoords(out lng, out lat))
        {
            Create(lng, lat, defaultPrefab).scale = defaultScale;
        }
    }
}
