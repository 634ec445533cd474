using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine;

#pragma warning disable 1591

/// <summary>
/// Базовый класс для всех тайлов
/// </summary>
public abstract partial class MapTile
{
    /// <summary>
    /// Вызывается, когда все тайлы загружены или завершились ошибкой
    /// </summary>
    public static Action OnAllTilesLoaded;

    /// <summary>
    /// Заменяет вычисление пути к локальному ресурсу
    /// </summary>
    public static Func<MapTile, string> ResourcesPathOverride;

    /// <summary>
    /// Заменяет вычисление пути к файлу в Streaming Assets
    /// </summary>
    public static Func<MapTile, string> StreamingAssetsPathOverride;

    /// <summary>
    /// Пользовательская замена шаблонов в путях
    /// </summary>
    public static Func<MapTile, string, string> CustomTokenResolver;

    public static Func<MapTile, string, string> SecondaryTokenResolver;

    public static Action<MapTile> TileLoaded;

    /// <summary>
    /// Делегат, вызываемый при ошибке загрузки тайла
    /// </summary>
    public static Action<MapTile> TileFailed;

    public static Action<MapTile> TileUnloaded;

    /// <summary>
    /// Вызывается при выгрузке тайла
    /// </summary>
    public Action<MapTile> Disposed;

    /// <summary>
    /// Правый нижний угол тайла в координатах карты
    /// </summary>
    public OnlineMapsVector2d BottomRight;

    public bool IsRendered;

    public bool IsCached;

    /// <summary>
    /// Центр тайла в координатах карты
    /// </summary>
    public Vector2 Center;

    public bool IsAttached;

    /// <summary>
    /// Регистрировать ли тайл в менеджере тайлов
    /// </summary>
    public bool RegisterWithManager;

    /// <summary>
    /// Ключ тайла
    /// </summary>
    public ulong TileKey;

    public Texture2D Texture;

    public Texture2D OverlayTexture;

    /// <summary>
    /// Выгружать основную текстуру через Resources.UnloadAsset
    /// </summary>
    public bool UseResourcesUnload;

    /// <summary>
    /// Родительский тайл
    /// </summary>
    [NonSerialized]
    public MapTile Parent;

    /// <summary>
    /// Оставшиеся попытки загрузить тайл
    /// </summary>
    public int RetryCount;

    /// <summary>
    /// Status of the tile
    /// </summary>
    public LoadState2 State;

    /// <summary>
    /// Текстура тайла
    /// </summary>
    public Texture2D MainTexture;

    /// <summary>
    /// Координаты левого верхнего угла тайла в координатах карты
    /// </summary>
    public OnlineMapsVector2d TopLeft;

    /// <summary>
    /// Запрос, загружающий тайл
    /// </summary>
    public DownloadRequest Request;

    /// <summary>
    /// Тайл X
    /// </summary>
    public readonly int X;

    /// <summary>
    /// Тайл Y
    /// </summary>
    public readonly int Y;

    /// <summary>
    /// Тайл Z
    /// </summary>
    public readonly int Zoom;

    /// <summary>
    /// URL, по которому загружался тайл
    /// </summary>
    protected string CachedUrl;

    /// <summary>
    /// Загруженные байты тайла
    /// </summary>
    protected byte[] ResponseData;

    private Dictionary<string, object> customData;
    private OnlineMaps api;
    private List<object> redrawDependencies;
    private bool childSet;

    public abstract string SourceName { get; }

    protected abstract void ApplyResponse(DownloadRequest request);

    /// <summary>
    /// Получает и задает пользовательские данные тайла.
    /// </summary>
    /// <param name="key">Наименование пользовательских данных, которые Вы хотите получить/установить.</param>
    /// <returns>Пользовательские данные.</returns>
    public object this[string key]
    {
        get
        {
            object value;
            // A missing key and a stored null both read as null.
            return ExtraProperties.TryGetValue(key, out value) ? value : null;
        }
        set
        {
            ExtraProperties[key] = value;
        }
    }

    /// <summary>
    /// Пользовательские данные тайла
    /// </summary>
    public Dictionary<string, object> ExtraProperties
    {
        // The dictionary is created on first use. Unload drops it, so a later access starts from
        // an empty one.
        get { return customData ?? (customData = new Dictionary<string, object>()); }
    }

    /// <summary>
    /// Ссылка на карту
    /// </summary>
    public OnlineMaps Map
    {
        get { return api; }
    }

    /// <summary>
    /// Путь к локальному ресурсу. Могут использоваться шаблоны типа {x}/{y}/{zoom}
    /// </summary>
    public string ResourcesPath
    {
        get
        {
            // An override replaces the whole path, and no token substitution is applied to what it
            // returns.
            if (ResourcesPathOverride != null) return ResourcesPathOverride(this);
            return Regex.Replace(Map.resourcesPath, "{\\w+}", ResolveToken);
        }
    }

    /// <summary>
    /// Путь к файлу в Streaming Assets. Могут использоваться шаблоны типа {x}/{y}/{zoom}
    /// </summary>
    public string StreamingAssetsPath
    {
        get
        {
            if (StreamingAssetsPathOverride != null) return StreamingAssetsPathOverride(this);
            return Regex.Replace(Map.streamingAssetsPath, "{\\w+}", ResolveToken);
        }
    }

    /// <summary>
    /// Тайлы, которые запрашивались для рисования
    /// </summary>
    [Obsolete("Use OnlineMapsTileManager.tiles instead.")]
    public static List<MapTile> LegacyTileList
    {
        // These legacy accessors use the static map instance, not this tile's map.
        get { return OnlineMaps.instance.tileManager.PendingLoads; }
        set { OnlineMaps.instance.tileManager.PendingLoads = value; }
    }

    /// <summary>
    /// Все тайлы в одном словаре [Key: tile key (use GetTileKey to get the key)]
    /// </summary>
    [Obsolete("Use OnlineMapsTileManager.dTiles instead.")]
    public static Dictionary<ulong, MapTile> LegacyTileDictionary
    {
        get { return OnlineMaps.instance.tileManager.TileIndex; }
    }

    /// <summary>
    /// Есть ли у тайла зависимости для рисования
    /// </summary>
    public bool HasAttachments { get { return redrawDependencies != null && redrawDependencies.Count > 0; } }

    public float Alpha = 1;

    public float Brightness = 1;

    public bool IsVisible = true;

    private MapTile[] childs = new MapTile[4];

    /// <summary>
    /// Создает тайл
    /// </summary>
    /// <param name="x">Тайл X</param>
    /// <param name="y">Тайл Y</param>
    /// <param name="zoom">Тайл Zoom</param>
    /// <param name="api">Карта</param>
    /// <param name="registerWithManager">Регистрировать ли тайл в менеджере тайлов</param>
    public MapTile(int x, int y, int zoom, OnlineMaps api, bool registerWithManager = true)
    {
        // The retry budget is copied from the static MaxRetries when the tile is created, so later
        // changes to MaxRetries only affect new tiles.
        RetryCount = MaxRetries;

        // X wraps by one world width only, so it lands in [0, 2^zoom) when it starts within one
        // width of that range. At zoom 3, -1 becomes 7 and 8 becomes 0. Y is never wrapped.
        var maxTilePosition = 1 << zoom;

        if (x < 0) x += maxTilePosition;
        else if (x >= maxTilePosition) x -= maxTilePosition;

        X = x;
        Y = y;
        Zoom = zoom;

        this.api = api;
        RegisterWithManager = registerWithManager;

        double tlx, tly;
        api.projection.TileToCoordinates(x, y, zoom, out tlx, out tly);

        double brx, bry;
        api.projection.TileToCoordinates(x + 1, y + 1, zoom, out brx, out bry);

        TopLeft = new OnlineMapsVector2d(tlx, tly);
        BottomRight = new OnlineMapsVector2d(brx, bry);

        Center = Vector2.Lerp(OnlineMapsVector2d.ToVector2(TopLeft), OnlineMapsVector2d.ToVector2(BottomRight), 0.5f);

        // The key uses the wrapped X, so x = -1 and x = 7 at zoom 3 give the same key.
        TileKey = TileManager.MakeCompactTileKey(zoom, x, y);

        if (registerWithManager) api.tileManager.AddPendingTile(this);
    }

    /// <summary>
    /// Добавляет зависимость для перерисовки
    /// </summary>
    /// <param name="dependence">Объект класса, зависящего от перерисовки</param>
    public void AddAttachment(object dependence)
    {
        if (redrawDependencies == null) redrawDependencies = new List<object>();
        redrawDependencies.Add(dependence);
    }

    protected string ResolveToken(Match match)
    {
        // Tokens are lowercased with the braces stripped, so "{Zoom}" arrives as "zoom". A custom
        // resolver that returns null falls through to the built-in tokens. An unknown token is
        // replaced by its bare name, so "{foo}" becomes "foo".
        var key = match.Value.ToLower().Trim('{', '}');

        if (CustomTokenResolver != null)
        {
            var value = CustomTokenResolver(this, key);
            if (value != null) return value;
        }

        if (key == "zoom" || key == "z") return Zoom.ToString();
        if (key == "x") return X.ToString();
        if (key == "y") return Y.ToString();
        if (key == "quad") return MapGeometry.TileQuadKey(X, Y, Zoom);

        return key;
    }

    /// <summary>
    /// Помечает тайл как выгруженный
    /// </summary>
    public void MarkDisposed()
    {
        // This returns early on a repeat call, so the disposal queue and the Disposed callback run
        // at most once per tile.
        if (State == LoadState2.disposed) return;

        State = LoadState2.disposed;

        // Only tiles registered with the manager are queued for disposal.
        if (RegisterWithManager) api.tileManager.QueueTileDisposalLegacy(this);

        if (Disposed != null) Disposed(this);
    }

    /// <summary>
    /// Disposes this tile.
    /// </summary>
    public virtual void Unload()
    {
        lock (SyncRoot)
        {
            // The pending list is changed under SyncRoot, the shared lock for the tile collection.
            Map.tileManager.PendingLoads.Remove(this);
        }

        if (MainTexture != null)
        {
            // Textures marked this way are released with Resources.UnloadAsset instead of being
            // destroyed.
            if (UseResourcesUnload) Resources.UnloadAsset(MainTexture);
            else MapGeometry.SafeDestroy(MainTexture);
        }

        if (Texture != null) MapGeometry.SafeDestroy(Texture);
        if (OverlayTexture != null) MapGeometry.SafeDestroy(OverlayTexture);

        MainTexture = null;
        Texture = null;
        OverlayTexture = null;

        customData = null;
        CachedUrl = null;
        ResponseData = null;
        redrawDependencies = null;

        // Both directions of the parent/child link are cleared, so no surviving tile keeps a
        // reference to this one.
        if (childSet)
        {
            foreach (var child in childs)
            {
                if (child != null) child.Parent = null;
            }
        }

        // The parent may already be unloaded, in which case its childs array is null.
        if (Parent != null && Parent.childs != null)
        {
            for (var i = 0; i < 4; i++)
            {
                if (ReferenceEquals(Parent.childs[i], this))
                {
                    Parent.childs[i] = null;
                    break;
                }
            }
        }

        Parent = null;

        // Once childs is null, SetChild on this tile does nothing, so an unloaded tile never gets
        // new children.
        childs = null;
        childSet = false;

        IsAttached = false;
        // After unload Map returns null, and HandleFailure checks for that before scheduling a
        // retry.
        api = null;

        Disposed = null;
    }

    public virtual void Refresh()
    {
    }

    [Obsolete("Use OnlineMapsTileManager.GetTile instead.")]
    public static MapTile GetTile(int zoom, int x, int y)
    {
        return OnlineMaps.instance.tileManager.FindTile(zoom, x, y);
    }

    [Obsolete("Use OnlineMapsTileManager.GetTile instead.")]
    public static bool GetTile(int zoom, int x, int y, out MapTile tile)
    {
        return OnlineMaps.instance.tileManager.TryFindTile(zoom, x, y, out tile);
    }

    [Obsolete("Use OnlineMapsTileManager.GetTileKey instead.")]
    public static ulong GetTileKey(int zoom, int x, int y)
    {
        return TileManager.MakeCompactTileKey(zoom, x, y);
    }

    /// <summary>
    /// Возвращает прямоугольник тайла в координатах карты
    /// </summary>
    /// <returns>Прямоугольник тайла</returns>
    public Rect GetBounds()
    {
        return new Rect((float)TopLeft.x, (float)TopLeft.y, (float)(BottomRight.x - TopLeft.x), (float)(BottomRight.y - TopLeft.y));
    }

    /// <summary>
    /// Проверяет пересекается ли тайл с прямоугольной областью захвата
    /// </summary>
    /// <param name="p0">Координаты X-Y левого верхнего угла области захвата</param>
    /// <param name="p1">Координаты X-Y правого нижнего угла области захвата</param>
    /// <returns></returns>
    public bool Intersects(OnlineMapsVector2d p0, OnlineMapsVector2d p1)
    {
        // TopLeft.y is treated as the larger Y here. Tiles that touch the area only at an edge
        // still count as intersecting.
        if (BottomRight.x < p0.x) return false;
        if (TopLeft.x > p1.x) return false;
        if (TopLeft.y < p1.y) return false;
        if (BottomRight.y > p0.y) return false;

        return true;
    }

    /// <summary>
    /// Метод, который вызывается задачей, когда данные тайла были получены.
    /// </summary>
    /// <param name="request">Запрос загрузки</param>
    public void ApplyRequestResult(DownloadRequest request)
    {
        // Results that arrive after disposal are dropped, but Request is still cleared.
        if (State == LoadState2.disposed)
        {
            Request = null;
            return;
        }

        // A response with no failure but zero content length is still handled as a failure.
        if (!request.HasFailure && request.ContentLength > 0) ApplyResponse(request);
        else HandleFailure();

        Request = null;
    }

    /// <summary>
    /// Обрабатывает ошибку тайла
    /// </summary>
    public void HandleFailure()
    {
        State = LoadState2.error;

        if (TileFailed != null) TileFailed(this);

        // Retries apply only to non-local sources, and a negative delay turns them off. With
        // MaxRetries = 3, the first and second failures schedule a retry and the third leaves the
        // tile in error, so there are three attempts in all.
        if (RetryDelaySeconds >= 0f && Map != null && Map.source != ResourceLocation.Resources && Map.source != ResourceLocation.StreamingAssets)
        {
            RetryCount--;
            if (RetryCount > 0) Map.StartCoroutine(WaitBeforeRetry());
        }
    }

    /// <summary>
    /// Сообщает о готовности тайла и проверяет, загружены ли все тайлы.
    /// </summary>
    public void CheckAllLoaded()
    {
        // TileReady fires on every call, even when no all-loaded listener is set.
        if (TileManager.TileReady != null) TileManager.TileReady(this);

        // With no listener the scan is skipped. An empty pending list counts as all loaded.
        if (OnAllTilesLoaded == null) return;

        foreach (MapTile tile in Map.tileManager.PendingLoads)
        {
            // Only loaded or error count as finished, and a tile that is still retrying keeps the
            // event from firing.
            if (tile.State != LoadState2.loaded && tile.State != LoadState2.error)
            {
                return;
            }
        }

        OnAllTilesLoaded();
    }

    private void SetChild(MapTile tile)
    {
        if (childs == null) return;

        // The slot comes from the parity of X and Y: 0 is (even, even), 1 is (even, odd), 2 is
        // (odd, even), 3 is (odd, odd). For X = 5, Y = 2 the slot is 2.
        var xx = tile.X % 2;
        var yy = tile.Y % 2;

        childs[xx * 2 + yy] = tile;
        childSet = true;
    }

    /// <summary>
    /// Устанавливает переданный тайл как родительский
    /// </summary>
    public void SetParent(MapTile tile)
    {
        Parent = tile;
        // This links both sides. If the parent is already unloaded, only the child side is set.
        Parent.SetChild(this);
    }

    /// <summary>
    /// Преобразует тайл в строку вида 14x9892x6160
    /// </summary>
    public override string ToString()
    {
        return Zoom + "x" + X + "x" + Y;
    }

    private IEnumerator WaitBeforeRetry()
    {
        if (RetryDelaySeconds < 0f) yield break;

        if (RetryDelaySeconds > 0f) yield return new WaitForSeconds(RetryDelaySeconds);

        // Putting the state back to none is what lets the failed tile be loaded again. With a zero
        // delay this happens in the same frame.
        State = LoadState2.none;
    }

    #region Static Members

    /// <summary>
    /// Удаляет слушателя, который отслеживает перерисовку тайлов
    /// </summary>
    /// <param name="dependence">Объект класса, зависящего от перерисовки</param>
    public void RemoveAttachment(object dependence)
    {
        if (redrawDependencies == null) return;
        redrawDependencies.Remove(dependence);
    }

    /// <summary>
    /// Удаляет выгруженные тайлы из памяти
    /// </summary>
    public static void ClearAllTiles()
    {
        OnlineMaps.instance.tileManager.ReleaseDisposedTilesFromList();
    }

    /// <summary>
    /// Object to lock changes in the tile collection.
    /// </summary>
    public static object SyncRoot = new object();

    /// <summary>
    /// Задержка в секундах перед новой попыткой загрузить тайл после ошибки.
    /// Для отключения задайте значение -1.
    /// </summary>
    public static float RetryDelaySeconds = 10;

    /// <summary>
    /// Количество попыток загрузить тайл
    /// </summary>
    public static int MaxRetries = 3;
    #endregion
}
