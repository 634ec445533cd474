using System;
using UnityEngine;

/// <summary>
/// Class managing markers<br />
/// Класс управляющий маркерами
/// </summary>
[Serializable]
[AddComponentMenu("")]
[DisallowMultipleComponent]
public class OnlineMapsMarkerManager : OnlineMapsMarkerManagerBase<OnlineMapsMarkerManager, OnlineMapsMarker>
{
    /// <summary>
    /// Default marker texture<br />
    /// Текстура маркера по умолчанию
    /// </summary>
    public Texture2D defaultTexture;

    /// <summary>
    /// Alignment of the marker on the map by default<br />
    /// Выравнивание маркеров по умолчанию
    /// </summary>
    public AnchorPosition defaultAlign = AnchorPosition.Bottom;
    
    /// <summary>
    /// Enabled the ability to add a token at the cursor position by pressing M?<br />
    /// Включена ли возможность добавлять маркер в позиции курсора при нажатии M?
    /// </summary>
    public bool allowAddMarkerByM = true;

    public override MenuCommand[] GetSavableItems()
    {
        // The array is built once and cached, so later calls return the same commands.
        if (savableItems != null) return savableItems;

        savableItems = new MenuCommand[]
        {
            new MenuCommand("markers", "2D Markers", () => GetSettings())
            {
                Priority = 90,
                ExecuteWithArgs = LoadSettings
            }
        };
        return savableItems;
    }

    /// <summary>
    /// Create a new marker and add it to a collection.<br />
    /// Создает новый маркер и добавляет его в коллекцию.
    /// </summary>
    /// <param name="position">Position of the marker<br />
    /// Позиция маркера</param>
    /// <param name="texture">Texture of the marker<br />
    /// Текстура маркера</param>
    /// <param name="label">Title of the marker<br />
    /// Заголовок маркера</param>
    /// <returns>The created marker<br />
    /// Созданный маркер.</returns>
    public OnlineMapsMarker Create(Vector2 position, Texture2D texture = null, string label = "")
    {
        // Even though this is an instance method, it returns null when no static instance is set.
        if (instance == null) return null;

        // Vector2 carries longitude in x and latitude in y, as floats, so precision is lower than
        // in the double overload.
        return Create(position.x, position.y, texture, label);
    }

    /// <summary>
    /// Create a new marker and add it to a collection.<br />
    /// Создает новый маркер и добавляет его в коллекцию.
    /// </summary>
    /// <param name="longitude">Longitude<br />Долгота</param>
    /// <param name="latitude">Latitude<br />Широта</param>
    /// <param name="texture">Texture of the marker<br />
    /// Текстура маркер</param>
    /// <param name="label">Title of the marker<br />
    /// Заголовок маркера</param>
    /// <returns>The created marker<br />
    /// Созданный маркер.</returns>
    public OnlineMapsMarker Create(double longitude, double latitude, Texture2D texture = null, string label = "")
    {
        // A null texture falls back to defaultTexture, which may itself be null.
        if (texture == null) texture = defaultTexture;
        OnlineMapsMarker marker = CreateNew(longitude, latitude);
        marker.manager = this;
        marker.texture = texture;
        marker.label = label;
        marker.align = defaultAlign;
        marker.scale = defaultScale;
        // manager and all display fields are assigned before Init, so Init runs on a fully
        // configured marker.
        marker.Init();
        // The map is redrawn so the new marker appears at once.
        Redraw();
        return marker;
    }

    /// <summary>
    /// Create a new marker and add it to a collection.<br />
    /// Создает новый маркер и добавляет его в коллекцию.
    /// </summary>
    /// <param name="position">Position of the marker<br />
    /// Позиция маркера</param>
    /// <param name="texture">Texture of the marker<br />
    /// Текстура маркера</param>
    /// <param name="label">Title of the marker<br />
    /// Заголовок маркера</param>
    /// <returns>The created marker<br />
    /// Созданный маркер.</returns>
    public static OnlineMapsMarker CreateItem(Vector2 position, Texture2D texture = null, string label = "")
    {
        if (instance == null) return null;

        return instance.Create(position.x, position.y, texture, label);
    }

    /// <summary>
    /// Create a new marker and add it to a collection.<br />
    /// Создает новый маркер и добавляет его в коллекцию.
    /// </summary>
    /// <param name="longitude">Longitude<br />Долгота</param>
    /// <param name="latitude">Latitude<br />Широта</param>
    /// <param name="texture">Texture of the marker<br />
    /// Текстура маркера</param>
    /// <param name="label">Title of the marker<br />
    /// Заголовок маркера</param>
    /// <returns>The created marker<br />
    /// Созданный маркер.</returns>
    public static OnlineMapsMarker CreateItem(double longitude, double latitude, Texture2D texture = null,
        string label = "")
    {
        if (instance == null) return null;

        return instance.Create(longitude, latitude, texture, label);
    }

    /// <summary>
    /// Create a new marker and add it to a collection.<br />
    /// Создает новый маркер и добавляет его в коллекцию.
    /// </summary>
    /// <param name="longitude">Longitude<br />Долгота</param>
    /// <param name="latitude">Latitude<br />Широта</param>
    /// <param name="label">Title of the marker<br />
    /// Заголовок маркера</param>
    /// <returns>The created marker<br />
    /// Созданный маркер.</returns>
    public static OnlineMapsMarker CreateItem(double longitude, double latitude, string label)
    {
        if (instance == null) return null;

        return instance.Create(longitude, latitude, null, label);
    }

    /// <summary>
    /// Create a new marker and add it to a collection.<br />
    /// Создает новый маркер и добавляет его в коллекцию.
    /// </summary>
    /// <param name="position">Position of the marker<br />
    /// Позиция маркера</param>
    /// <param name="label">Title of the marker<br />
    /// Заголовок маркера</param>
    /// <returns>The created marker<br />
    /// Созданный маркер.</returns>
    public static OnlineMapsMarker CreateItem(Vector2 position, string label)
    {
        if (instance == null) return null;

        return instance.Create(position.x, position.y, null, label);
    }

    protected override JsonNode2 GetSettings()
    {
        JsonNode2 container = base.GetSettings();
        
        // The texture is stored as its instance ID, or -1 when there is none. LoadSettings
        // resolves this ID back into a texture.
        container["settings"].AppendObject(new
        {
            defaultTexture = defaultTexture != null ? defaultTexture.GetInstanceID() : -1,
            defaultAlign = (int)defaultAlign,
            defaultScale = defaultScale,
            allowAddMarkerByM = allowAddMarkerByM
        });

        return container;
    }

    protected override void Start()
    {
        base.Start();

        // Markers that already exist at Start were not made through Create, so they get their
        // manager and Init here.
        foreach (OnlineMapsMarker marker in items)
        {
            marker.manager = this;
            marker.Init();
        }
    }

    protected override void Update()
    {
        base.Update();

        // GetKeyUp fires once per key release, so holding M adds only one marker.
        if (!allowAddMarkerByM || !Input.GetKeyUp(KeyCode.M)) return;

        double lng, lat;
        // When the control reports no coordinates under the cursor, nothing is added.
        if (!map.control.GetCoords(out lng, out lat)) return;

        Create(lng,lat);
    }

    /// <summary>
    /// Loading settings<br />
    /// Загружает настройки
    /// </summary>
    public void LoadSettings(JsonNode2 settings)
    {
        JsonNode2 markers = settings["items"];
        // Existing markers are removed first, so loading replaces the collection rather than
        // appending to it.
        RemoveAll(true);
        foreach (JsonNode2 markerContainer in markers)
        {
            // Markers are built directly instead of through Create, so defaultTexture,
            // defaultAlign and defaultScale are not applied. Keys missing from the node take
            // GetValueOrDefault's value.
            var marker = new OnlineMapsMarker();
            double longitude = markerContainer.GetValueOrDefault<double>("longitude");
            double latitude = markerContainer.GetValueOrDefault<double>("latitude");
            marker.SetPosition(longitude, latitude);
            marker.range = markerContainer.GetValueOrDefault<OnlineMapsRange>("range");
            marker.label = markerContainer.GetValueOrDefault<string>("label");
            // Any object that is not a Texture2D becomes null through the as cast.
            marker.texture = MapGeometry.NullObject(markerContainer.GetValueOrDefault<int>("texture")) as Texture2D;
            // align is stored as an int, matching the cast in GetSettings.
            marker.align = (AnchorPosition)markerContainer.GetValueOrDefault<int>("align");
            marker.rotation = markerContainer.GetValueOrDefault<float>("rotation");
            marker.enabled = markerContainer.GetValueOrDefault<bool>("enabled");
            Add(marker);
        }

        JsonNode2 settingsElement = settings["settings"];
        // The saved instance ID is resolved the same way as the per-marker texture.
        defaultTexture = MapGeometry.NullObject(settingsElement.GetValueOrDefault<int>("defaultTexture")) as Texture2D;
        defaultAlign = (AnchorPosition)settingsElement.GetValueOrDefault<int>("defaultAlign");
        defaultScale = settingsElement.GetValueOrDefault<float>("defaultScale");
        allowAddMarkerByM = settingsElement.GetValueOrDefault<bool>("allowAddMarkerByM");
    }
}
