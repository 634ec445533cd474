using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// This class is responsible for loading and unloading tiles.
/// </summary>
public partial class TileManager
{
    /// <summary>
    /// If set, it is called instead of starting the load of a tile.
    /// </summary>
    public static System.Action<MapTile> TileLoadOverride;

    public static System.Action CacheCleared;

    /// <summary>
    /// Event that is triggered before a tile from the download list PendingLoads is loaded.
    /// </summary>
    public static System.Action<MapTile> TileLoading;

    /// <summary>
    /// If set and TileLoadOverride is not set, it is called instead of starting the load of a tile.
    /// </summary>
    public static System.Action<MapTile> TileLoadFallback;

    public static System.Action<MapTile> TileReady;

    // Array with tiles, which should be loaded.
    private MapTile[] tilesToLoad;
    // Dictionary of all created tiles, where key is the unique key of the tile.
    private Dictionary<ulong, MapTile> tileIndex;
    // Instance OnlineMaps.
    private OnlineMaps map;
    // List of tiles that should be loaded: PendingLoads.
    private List<MapTile> pendingLoads;
    // List of tiles that should be unloaded.
    private List<MapTile> unloadTiles;

    public Dictionary<ulong, MapTile> GetTileIndex()
    {
        return tileIndex;
    }

    /// <summary>
    /// Create new instance of the tile manager.
    /// </summary>
    /// <param name="map">Instance OnlineMaps</param>
    public TileManager(OnlineMaps map)
    {
        this.map = map;

        unloadTiles = new List<MapTile>();
        pendingLoads = new List<MapTile>();
        tileIndex = new Dictionary<ulong, MapTile>();
    }

    /// <summary>
    /// This method unloads all tiles of the unloading list and clears it.
    /// </summary>
    public void ReleaseDisposedTiles()
    {
        // After Unload runs on every queued tile, the list is emptied so each tile is unloaded
        // once per queueing.
        if (unloadTiles == null) return;
        for (var i = 0; i < unloadTiles.Count; i++) unloadTiles[i].Unload();
        unloadTiles.Clear();
    }

    /// <summary>
    /// Dictionary of all created tiles, where key is the unique key of the tile.
    /// </summary>
    public Dictionary<ulong, MapTile> TileIndex
    {
        get { return tileIndex; }
    }

    /// <summary>
    /// This method creates a unique identifier for the tile.
    /// </summary>
    /// <param name="zoom">Zoom</param>
    /// <param name="x">Tile coordinates X</param>
    /// <param name="y">Tile coordinates Y</param>
    public static ulong MakeTileKey(int zoom, int x, int y)
    {
        // Packs zoom into bits 58 and up, x into bits 29–57 and y into bits 0–28. Keys are unique
        // only for non-negative x and y below 2^29 and zoom below 64. Example: zoom 3, x 5, y 7
        // gives 864691128455135232 + 2684354560 + 7 = 864691131139489799.
        return ((ulong) zoom << 58) + ((ulong) x << 29) + ((ulong) y);
    }

    /// <summary>
    /// Download list. It contains the tiles that should be loaded.
    /// </summary>
    public List<MapTile> PendingLoads
    {
        get { return pendingLoads; }
        set { pendingLoads = value; }
    }

    /// <summary>
    /// This method unloads all tiles of the unloading list and clears it.
    /// </summary>
    public void ReleaseDisposedTilesFromList()
    {
        if (unloadTiles == null) return;
        for (var i = 0; i < unloadTiles.Count; i++) unloadTiles[i].Unload();
        unloadTiles.Clear();
    }

    /// <summary>
    /// This method is executed at the end of downloading the traffic of the tile.
    /// </summary>
    /// <param name="request">Request</param>
    public static void OnTrafficRequestDone(DownloadRequest request)
    {
        var tl = request["tile"] as MapTile2;
        if (tl == null) return;

        // The traffic texture is built only from a response that has finished downloading.
        if (tl.Response == null || !tl.Response.IsDownloaded) return;

        // If tile was disposed, clear operation.
        if (tl.State == LoadState2.disposed)
        {
            // For a disposed tile the response is dropped and no texture, redraw or event follows.
            tl.Response = null;
            return;
        }

        // A failed or empty traffic download leaves the tile with no traffic response.
        if (request.HasFailure || request.ContentLength <= 0)
        {
            // For this instance we don't have traffic texture.
            tl.Response = null;
            return;
        }

        if (tl.Map.control.resultIsTexture)
        {
            if (tl.FetchFromCache())
            {
                tl.Map.buffer.ApplyTile(tl);
            }
        }
        else if (tl.Response != null && tl.Map.traffic)
        {
            var tex = new Texture2D(256, 256, TextureFormat.ARGB32, false)
            {
                wrapMode = TextureWrapMode.Clamp
            };
            if (tl.Map.useSoftwareJPEGDecoder) MapTile2.DecodeImage(tex, request.ResponseData);
            else tl.Response.LoadTextureFromPayload(tex);

            var setControl = tl.Map.control as OnlineMapsTileSetControl;
            if (setControl != null && setControl.compressTextures) tex.Compress(true);
            tl.TileTexture = tex;
        }

        // This is raised after the traffic result is applied, just before the redraw.
        if (MapTile.TileUnloaded != null) MapTile.TileUnloaded(tl);

        // Redraw the map.
        tl.Map.Redraw();
    }

    /// <summary>
    /// This method starts loading the waiting tiles, lowest zoom first. The number of tiles loaded at the same time is limited by MaxConcurrentLoads.
    /// </summary>
    public void ProcessLoadQueue()
    {
        if (PendingLoads == null) return;

        var loadStart = Time.realtimeSinceStartup;

        var count = 0;
        var tileCount = 0;

        lock (MapTile.SyncRoot)
        {
            for (var i = 0; i < PendingLoads.Count; i++)
            {
                var tile = PendingLoads[i];
                if (tile.State == LoadState2.loading && tile.Request != null)
                {
                    count++;

                    // Returns without starting anything once the loads already running reach
                    // MaxConcurrentLoads.
                    if (count >= MaxConcurrentLoads) return;
                }
            }

            var maxCount = MaxConcurrentLoads - count;
            // The array is created once with MaxConcurrentLoads slots and reused on later calls.
            if (tilesToLoad == null) tilesToLoad = new MapTile[MaxConcurrentLoads];

            for (var j = 0; j < PendingLoads.Count; j++)
            {
                var tile = PendingLoads[j];
                // Only tiles that have not started loading are candidates.
                if (tile.State != LoadState2.none) continue;
                if (tileCount == 0)
                {
                    tilesToLoad[0] = tile;
                    tileCount++;
                }
                else
                {
                    // Insertion keeps tilesToLoad sorted by ascending zoom. A new tile goes after
                    // tiles of equal zoom, and when all maxCount slots are full the last one is
                    // dropped. Example with maxCount 2 and zooms arriving 5, 3, 4: [5], then [3,
                    // 5], then [3, 4].
                    var index = tileCount;
                    for (var i = tileCount - 1; i >= 0; i--)
                    {
                        if (tilesToLoad[i].Zoom <= tile.Zoom) break;
                        index--;
                    }

                    if (index < maxCount)
                    {
                        for (var i = maxCount - 1; i > index; i--) tilesToLoad[i] = tilesToLoad[i - 1];

                        tilesToLoad[index] = tile;
                        if (tileCount < maxCount) tileCount++;
                    }
                }
            }
        }

        // Start loading the selected tiles.
        for (var i = 0; i < tileCount; i++)
        {
            // If the time allocated for downloading the tile has ended, skip the download operation.
            if (Time.realtimeSinceStartup - loadStart > 0.02d) break;

            var tile = tilesToLoad[i];
            // count continues from the number of running loads, so running plus newly started
            // loads never exceed MaxConcurrentLoads.
            count++;
            if (count > MaxConcurrentLoads) break;

            if (TileLoading != null) TileLoading(tile);

            // Only one path starts a tile. TileLoadOverride wins over TileLoadFallback, and
            // StartTileLoad is the default.
            if (TileLoadOverride != null) TileLoadOverride(tile);
            else if (TileLoadFallback != null) TileLoadFallback(tile);
            else StartTileLoad(tile);
        }
    }

    /// <summary>
    /// This method removes all tiles from the download list and thus stops the download.
    /// </summary>
    public void ClearTileLists()
    {
        // Tiles are marked disposed before the lists are cleared, so completion handlers that
        // check for the disposed state drop their results.
        foreach (var t in GetAllTiles()) t.MarkDisposed();
        PendingLoads.Clear();
        TileIndex.Clear();
    }

    /// <summary>
    /// This method creates a unique identifier for the tile.
    /// </summary>
    /// <param name="zoom">Zoom</param>
    /// <param name="x">Tile coordinates X</param>
    /// <param name="y">Tile coordinates Y</param>
    public static ulong MakeCompactTileKey(int zoom, int x, int y)
    {
        return ((ulong) zoom << 58) + ((ulong) x << 29) + ((ulong) y);
    }

    /// <summary>
    /// This method adds the tile to the download list PendingLoads and registers it.
    /// </summary>
    /// <param name="tile">Tile</param>
    public void AddToAllTiles(MapTile tile)
    {
        GetAllTiles().Add(tile);
        // A tile with an existing key replaces the earlier index entry. The earlier tile stays in
        // the list.
        if (GetTileIndex().ContainsKey(tile.TileKey))
            TileIndex[tile.TileKey] = tile;
        else TileIndex.Add(tile.TileKey, tile);
    }

    /// <summary>
    /// This method creates a tile download coroutine.
    /// </summary>
    /// <param name="tile">The tile that will be loaded.</param>
    public static void StartTileLoad(MapTile tile)
    {
        // The state is set before the coroutine starts, so a later ProcessLoadQueue counts this
        // tile as loading and does not pick it again.
        tile.State = LoadState2.loading;
        tile.Map.StartCoroutine(LoadTile(tile));
    }

    /// <summary>
    /// This method adds the tile to the download list PendingLoads and registers it.
    /// </summary>
    /// <param name="tile">Tile</param>
    public void AddPendingTile(MapTile tile)
    {
        PendingLoads.Add(tile);
        if (TileIndex.ContainsKey(tile.TileKey))
            TileIndex[tile.TileKey] = tile;
        else TileIndex.Add(tile.TileKey, tile);
    }

    /// <summary>
    /// This method is responsible for adding the tile to the unloading list.
    /// </summary>
    /// <param name="tile">Tile</param>
    public void QueueTileDisposal(MapTile tile)
    {
        // The tile is removed from the index at once, so FindTile stops returning it. It is
        // unloaded only by the next ReleaseDisposedTiles call and is not removed from PendingLoads
        // here.
        unloadTiles.Add(tile);

        if (tileIndex.ContainsKey(tile.TileKey)) tileIndex.Remove(tile.TileKey);
    }

    // This method is executed at the end of downloading the traffic of the tile, using the request's "BackgroundCam" value.
    public static void OnBackgroundRequestDone(DownloadRequest request)
    {
        var tl = request.ReadCustomValue("BackgroundCam") as MapTile2;
        if (tl == null) return;

        if (tl.Response == null || !tl.Response.IsLoaded()) return;

        if (tl.State == LoadState2.disposed)
        {
            tl.Response = null;
            return;
        }

        // A body of one byte or less is treated like a failure.
        if (request.HasErrorStatus() || request.GetBufferLength() <= 1)
        {
            // For this instance we don't have traffic texture.
            tl.Response = null;
            return;
        }

        if (tl.Map.control.resultIsTexture)
        {
            if (tl.FetchBytesIfNone()) tl.Map.GetBuffer().ApplyTile(tl);
        }
        else if (tl.Response != null && tl.Map.traffic)
        {
            var tex = new Texture2D(256, 256, TextureFormat.RGB565, false)
            {
                wrapMode = TextureWrapMode.Repeat
            };
            if (tl.Map.useSoftwareJPEGDecoder) MapTile2.DecodeImage(tex, request.GetBodyBytes());
            else tl.Response.LoadTextureFromSource(tex);

            var setControl = tl.Map.GetControl() as OnlineMapsTileSetControl;
            // Compress(false) asks for the lower-quality compression.
            if (setControl != null && setControl.compressTextures) tex.Compress(false);
            tl.TileTexture = tex;
        }

        if (MapTile.TileUnloaded != null) MapTile.TileUnloaded(tl);

        // Redraw the map.
        tl.Map.Redraw();
    }

    /// <summary>
    /// Instance OnlineMaps.
    /// </summary>
    public OnlineMaps Map
    {
        get { return map; }
    }

    /// <summary>
    /// This method finds the tile if it exists and is not disposed.
    /// </summary>
    /// <param name="zoom">Zoom</param>
    /// <param name="x">Tile coordinates X</param>
    /// <param name="y">Tile coordinates Y</param>
    public MapTile FindTile(int zoom, int x, int y)
    {
        var key = MakeCompactTileKey(zoom, x, y);
        if (TileIndex.ContainsKey(key))
        {
            var tile = TileIndex[key];
            // A disposed tile still in the index is treated as absent.
            if (tile.State != LoadState2.disposed) return tile;
        }

        return null;
    }

    public OnlineMaps GetMap()
    {
        return map;
    }

    /// <summary>
    /// This method adds the tile to the download list PendingLoads and registers it.
    /// </summary>
    /// <param name="tile">Tile</param>
    public void RegisterTile(MapTile tile)
    {
        GetAllTiles().Add(tile);
        if (GetTileIndex().ContainsKey(tile.TileKey))
            TileIndex[tile.TileKey] = tile;
        else TileIndex.Add(tile.TileKey, tile);
    }

    public List<MapTile> GetAllTiles()
    {
        // This returns the same list as PendingLoads, so AddToAllTiles, RegisterTile and
        // AddPendingTile all add to the download list.
        return pendingLoads;
    }

    /// <summary>
    /// This method disposes all tiles of the download list and releases the lists and the map.
    /// </summary>
    public void DisposeCache()
    {
        foreach (var t in PendingLoads) t.MarkDisposed();
        // After this, PendingLoads and TileIndex are null. ProcessLoadQueue returns early, but
        // adding, finding or clearing tiles throws. unloadTiles is kept, so ReleaseDisposedTiles
        // still works.
        map = null;
        tileIndex = null;
        pendingLoads = null;
    }

    /// <summary>
    /// This method is responsible for adding the tile to the unloading list.
    /// </summary>
    /// <param name="tile">Tile</param>
    public void QueueTileDisposalAlt(MapTile tile)
    {
        unloadTiles.Add(tile);

        if (tileIndex.ContainsKey(tile.TileKey)) tileIndex.Remove(tile.TileKey);
    }

    /// <summary>
    /// This method finds the tile if it exists and is not disposed.
    /// </summary>
    /// <param name="zoom">Zoom</param>
    /// <param name="x">Tile coordinates X</param>
    /// <param name="y">Tile coordinates Y</param>
    /// <param name="tile">The tile found, or null</param>
    public bool TryFindTile(int zoom, int x, int y, out MapTile tile)
    {
        tile = null;
        var key = MakeCompactTileKey(zoom, x, y);
        MapTile value;
        // This follows the same rule as FindTile: a disposed entry counts as not found.
        if (TileIndex.TryGetValue(key, out value) && value.State != LoadState2.disposed)
        {
            tile = value;
            return true;
        }

        return false;
    }

    /// <summary>
    /// This method is responsible for adding the tile to the unloading list.
    /// </summary>
    /// <param name="tile">Tile</param>
    public void QueueTileDisposalLegacy(MapTile tile)
    {
        unloadTiles.Add(tile);

        if (tileIndex.ContainsKey(tile.TileKey)) tileIndex.Remove(tile.TileKey);
    }

    /// <summary>
    /// This method disposes all tiles of the download list and releases the lists and the map.
    /// </summary>
    public void DisposeCacheAlt()
    {
        foreach (var t in PendingLoads) t.MarkDisposed();
        map = null;
        tileIndex = null;
        pendingLoads = null;
    }

    /// <summary>
    /// This method is responsible for adding the tile to the unloading list.
    /// </summary>
    /// <param name="tile">Tile</param>
    public void QueueTileDisposalCopy(MapTile tile)
    {
        unloadTiles.Add(tile);

        if (tileIndex.ContainsKey(tile.TileKey)) tileIndex.Remove(tile.TileKey);
    }

    /// <summary>
    /// This method disposes all tiles of the download list and releases the lists and the map.
    /// </summary>
    public void DisposeCacheCopy()
    {
        foreach (var t in PendingLoads) t.MarkDisposed();
        map = null;
        tileIndex = null;
        pendingLoads = null;
    }

    // This method is executed at the end of downloading the tile.
    private static void OnTileRequestDone(DownloadRequest request)
    {
        var tile = request["tile"] as MapTile;
        if (tile == null) return;

        // The tile is looked up under the "tile" key set in LoadTile. A request without it is
        // ignored.
        tile.ApplyRequestResult(request);
    }

    /// <summary>
    /// This method removes all tiles from the download list and thus stops the download.
    /// </summary>
    public void ClearPendingTiles()
    {
        foreach (var t in PendingLoads) t.MarkDisposed();
        PendingLoads.Clear();
        TileIndex.Clear();
    }

    // This method loads the tile from resources or streaming assets and else starts the online download.
    static IEnumerator LoadTile(MapTile tile)
    {
        var loadOnline = true;
        var map = tile.Map;

        switch (map.source)
        {
            case ResourceLocation.Resources:
            case ResourceLocation.ResourcesAndOnline:
                yield return LoadTileFromResources(tile);
                // An error from the local source ends the load. A successful local load skips the
                // online download. Otherwise, for the "AndOnline" sources, loading falls through
                // to the online request.
                if (tile.State == LoadState2.error) yield break;
                if (tile.State == LoadState2.loaded) loadOnline = false;
                break;
            case ResourceLocation.StreamingAssets:
            case ResourceLocation.StreamingAssetsAndOnline:
                yield return LoadTileFromStreamingAssets(tile);
                if (tile.State == LoadState2.error) yield break;
                if (tile.State == LoadState2.loaded) loadOnline = false;
                break;
        }

        if (loadOnline)
        {
            if (tile.Request != null)
            {
                Debug.Log("tile has www " + tile + "   " + tile.State);
                yield break;
            }

            tile.Request = new DownloadRequest(tile.SourceName);
            tile.Request["tile"] = tile;
            tile.Request.OnCompleted += OnTileRequestDone;
            tile.State = LoadState2.loading;
        }

        var tl = tile as MapTile2;
        // Any exception while setting up the traffic request is logged and not passed on to the
        // coroutine.
        try
        {
            if (map.traffic && !string.IsNullOrEmpty(tl.TrafficUrl))
            {
                tl.Response = new DownloadRequest(tl.TrafficUrl);
                tl.Response["tile"] = tile;
                tl.Response.OnCompleted += OnTrafficRequestDone;
            }
        }
        catch (System.Exception exception)
        {
            Debug.LogException(exception);
        }
    }

    // This method downloads tiles from resources.
    static IEnumerator LoadTileFromResources(MapTile tile)
    {
        var request = Resources.LoadAsync(tile.ResourcesPath);
        yield return request;

        // The tile's map can be released while the asynchronous load is pending, so it is checked
        // after the yield.
        if (tile.Map == null)
        {
            tile.HandleFailure();
            yield break;
        }

        var tex = request.asset as Texture2D;
        if (tex != null)
        {
            tex.wrapMode = TextureWrapMode.Clamp;
            if (tile.Map.control.resultIsTexture)
            {
                (tile as MapTile2).StorePixelsLoaded(tex);
                tile.Map.buffer.ApplyTile(tile);
                // In texture mode the pixels are copied into the map buffer, so the loaded asset
                // is unloaded right away.
                Resources.UnloadAsset(tex);
            }
            else
            {
                tile.MainTexture = tex;
                tile.State = LoadState2.loaded;
            }

            tile.CheckAllLoaded();
            tile.UseResourcesUnload = true;
            tile.Map.Redraw();
        }
        else if (tile.Map.source == ResourceLocation.Resources) tile.HandleFailure();
    }

    // This method downloads tiles from streaming assets.
    static IEnumerator LoadTileFromStreamingAssets(MapTile tile)
    {
        if (tile.Map == null)
        {
            tile.HandleFailure();
            yield break;
        }

        var path = Application.streamingAssetsPath + '/' + tile.StreamingAssetsPath;
        if (!File.Exists(path))
        {
            // A missing file counts as a failure only for StreamingAssets alone. The "AndOnline"
            // source goes on to download.
            if (tile.Map.source == ResourceLocation.StreamingAssets) tile.HandleFailure();
            yield break;
        }

        var bytes = File.ReadAllBytes(path);
        // The 1×1 size is a placeholder, because LoadImage resizes the texture to the decoded
        // image.
        var tex = new Texture2D(1, 1);
        tex.LoadImage(bytes);

        tex.wrapMode = TextureWrapMode.Clamp;
        if (tile.Map.control.resultIsTexture)
        {
            (tile as MapTile2).StorePixelsLoaded(tex);
            tile.Map.buffer.ApplyTile(tile);
            // In texture mode the pixels now live in the map buffer, so the temporary texture is
            // destroyed.
            MapGeometry.SafeDestroy(tex);
        }
        else
        {
            tile.MainTexture = tex;
            var setControl = tile.Map.control as OnlineMapsTileSetControl;
            if (setControl != null && setControl.compressTextures) tex.Compress(true);
            tile.State = LoadState2.loaded;
        }

        tile.CheckAllLoaded();
        tile.Map.Redraw();
    }
}
