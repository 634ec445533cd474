/*
 * Caches map tiles and arbitrary downloaded items at three levels: an in-memory list of entries
 * attached to tiles, a tile file cache on disk, and a URL-keyed custom cache on disk. On Start the
 * component hooks the tile manager's load override, the map's preload event and the tile-loaded
 * event. A load request checks the file cache index and, on a hit, reads the stored image and
 * applies it to the tile; on a miss it hands the tile on to be downloaded. Each finished download
 * is recorded in memory and written to disk, and the on-disk index is saved five seconds later by
 * a coroutine. Both disk stores share one index format, load it lazily on first use, and trim
 * themselves once they pass their megabyte limits. Paths and keys are built in one shared
 * StringBuilder, so each result must become a string before the next call acquires that builder.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

using UnityEngine;

/// <summary> Plugin implementing memory and file caching of tiles. </summary>
[BindingAttribute2("Cache", typeof(OnlineMapsControlBase), true)]
[AddComponentMenu("SylaRa/Online Maps/Plugins/Cache")]
public class OnlineMapsCache : MonoBehaviour, ISavableProvider
{
    /// <summary>
    /// Where the disk caches live: persistentDataPath puts them in an OnlineMapsCache folder under
    /// MapGeometry.PersistentPath, and custom uses fileCacheCustomPath as given.
    /// </summary>
    public enum CacheLocation
    {
        persistentDataPath = 0,
        custom = 1
    }

    /// <summary>
    /// Signature for OnGetFromCustomCache handlers: returning true answers GetItem with the out
    /// bytes before the built-in custom cache is consulted.
    /// </summary>
    public delegate bool CustomCacheLookup(string url, out byte[] bytes);

    /// <summary>
    /// Set in OnEnable; the static Get and Add go through it and do nothing while it is null.
    /// </summary>
    private static OnlineMapsCache _instance;

    /// <summary> Gets the main cache </summary>
    public static OnlineMapsCache Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// The single builder handed out by AcquireSharedBuilder for every key and path; acquiring it
    /// clears it, so a builder returned earlier loses its content.
    /// </summary>
    private static StringBuilder sb;

    /// <summary> Event called after the load of the tile from file cache </summary>
    public Action<MapTile> OnLoadedFromCache;

    [Obsolete("Use OnlineMapsTileManager.OnStartDownloadTile")]
    public Action<MapTile> OnStartDownloadTile;

    /// <summary>
    /// Built on the first GetSavableItems call and returned unchanged afterwards.
    /// </summary>
    private MenuCommand[] savableItems;

    /// <summary> Event handler call to get items from a custom cache </summary>
    public static CustomCacheLookup OnGetFromCustomCache;

    /// <summary>
    /// Created on first access by InitCustomCache, which loads its index from disk.
    /// </summary>
    private CustomCacheStore customCache;

    /// <summary>
    /// Estimated bytes held by the memory cache; every entry counts a fixed 30000, so 10 entries
    /// give 300000.
    /// </summary>
    private int _memoryCacheSize;

    /// <summary>
    /// Non-null while a delayed save of the custom cache index is pending, so AddItem starts at
    /// most one such coroutine at a time.
    /// </summary>
    private IEnumerator customCacheEnumerator;

    public Action<MapTile> OnLoadedFromFileCache;

    public CacheLocation fileCacheLocation = CacheLocation.persistentDataPath;
    public string fileCacheCustomPath;

    /// <summary>
    /// Created on first access by InitFileCache, which loads its index from disk.
    /// </summary>
    private TileCacheStore fileCache;
    /// <summary>
    /// Non-null while a delayed save of the file cache index is pending, so AddFileCacheItem
    /// schedules at most one at a time.
    /// </summary>
    private IEnumerator fileCacheEnumerator;
    /// <summary>
    /// Texture reused by LoadTile when the control renders into one texture; otherwise each tile
    /// keeps its texture and a fresh one replaces this field.
    /// </summary>
    private Texture2D sharedTexture;

    [Obsolete("Now this event is never called.")]
    public Action<MapTile> OnLoadedFromMemoryCache;

    /// <summary>
    /// Number of live entries at the front of memoryCache; slots beyond it are null or unused.
    /// </summary>
    private int countMemoryCache;
    private MemoryCacheEntry[] memoryCache;

    /// <summary>
    /// CustomCacheStore.TrimItems multiplies this by maxCustomCacheSize and removes the
    /// oldest-written items until their summed Size reaches that product.
    /// </summary>
    public float customCacheUnloadRate = 0.3f;
    /// <summary>
    /// Limit in megabytes: AddItem trims once TotalSize exceeds maxCustomCacheSize * 1000000 bytes.
    /// </summary>
    public int maxCustomCacheSize = 100;
    /// <summary>
    /// Template for tile file paths relative to the cache folder; GetShortTilePath replaces each
    /// {token}, and TileCacheStore appends ".png".
    /// </summary>
    public string fileCacheTilePath = "TileCache/{pid}/{mid}/{lbs}/{lng}/{zoom}/{x}/{y}";
    /// <summary>
    /// Fraction of file cache entries removed per trim: with 200 entries and 0.3, TrimItems removes
    /// the 60 with the oldest access ticks.
    /// </summary>
    public float fileCacheUnloadRate = 0.3f;
    /// <summary>
    /// Limit in megabytes: AddFileCacheItem trims once TotalSize exceeds maxFileCacheSize * 1000000
    /// bytes.
    /// </summary>
    public int maxFileCacheSize = 100;
    public bool useFileCache = true;
    /// <summary>
    /// Limit in megabytes; also sets the first memoryCache array length to ten times this value.
    /// </summary>
    public int maxMemoryCacheSize = 10;
    /// <summary>
    /// Fraction of memory entries chosen for release when the memory limit is passed.
    /// </summary>
    public float memoryCacheUnloadRate = 0.3f;
    public bool useMemoryCache = true;

    /// <summary> Get size of the memory cache </summary>
    public int MemoryCacheSize
    {
        get { return _memoryCacheSize; }
        private set { _memoryCacheSize = value; }
    }

    /// <summary> Size of file cache (in bytes). </summary>
    public int TileCacheSize
    {
        get
        {
            // Loads the index on first use so the size includes entries saved in earlier sessions.
            if (fileCache == null) InitFileCache();
            return fileCache.TotalSize;
        }
    }

    /// <summary> Size of custom cache </summary>
    public int CustomCacheSize
    {
        get
        {
            // Loads the index on first use so the size includes items saved in earlier sessions.
            if (customCache == null) InitCustomCache();
            return customCache.TotalSize;
        }
    }

    /// <summary> Clears memory and file caches. </summary>
    public void ClearAllCaches()
    {
        // The custom cache is left untouched; ClearCustomCache clears it separately.
        ClearMemoryCache();
        ClearFileCache();
    }

    /// <summary>
    /// Settings exposed through the savable-item menu; the custom cache limit and unload rate are
    /// not part of this set.
    /// </summary>
    private JsonNode2 SaveSettings()
    {
        return JsonReader.WrapNode(new
        {
            useMemoryCache = useMemoryCache,
            maxMemoryCacheSize = maxMemoryCacheSize,
            memoryCacheUnloadRate = memoryCacheUnloadRate,
            useFileCache = useFileCache,
            maxFileCacheSize = maxFileCacheSize,
            fileCacheUnloadRate = fileCacheUnloadRate,
            fileCacheLocation = fileCacheLocation,
            fileCacheCustomPath = fileCacheCustomPath,
            fileCacheTilePath = fileCacheTilePath
        });
    }

    private void LoadSettings(JsonObject json)
    {
        // Fills every public instance field whose name appears in the JSON, so the property names
        // in SaveSettings must match the field names.
        json.PopulateObject(this, BindingFlags.Instance | BindingFlags.Public);
    }

    /// <summary> Gets the size of the file cache from the file 'tilecacheatlas.dat' (if exists).
    /// This method is faster but less accurate than {@link TileCacheSize} </summary>
    /// <returns>File cache size in bytes</returns>
    public int GetFileCacheSizeFast()
    {
        // Uses the in-memory total when the index is already loaded; otherwise only the index file
        // header is read.
        if (fileCache != null) return fileCache.TotalSize;

        StringBuilder fCachePath = GetFileCacheFolder();
        fCachePath.Append("/").Append(TileCacheStore.TileCacheFileName);

        string path = fCachePath.ToString();
        if (!File.Exists(path)) return 0;

        // Header layout matches SaveToDisk: two marker bytes, a 16-bit format version, then the
        // 32-bit total size; the first four bytes are skipped unchecked.
        BinaryReader reader = new BinaryReader(new FileStream(path, FileMode.Open));
        reader.ReadByte();
        reader.ReadByte();
        reader.ReadInt16();
        int size = reader.ReadInt32();
        reader.Close();
        return size;
    }

    /// <summary> Gets the size of the custom cache from the file 'customcacheatlas.dat' (if exists).
    /// This method is faster but less accurate than {@link CustomCacheSize} </summary>
    /// <returns>Cache size in bytes</returns>
    public int GetCustomCacheSizeFast()
    {
        // Same header read as GetFileCacheSizeFast, applied to the custom cache index file.
        if (customCache != null) return customCache.TotalSize;

        StringBuilder fCachePath = GetFileCacheFolder();
        fCachePath.Append("/").Append(CustomCacheStore.CustomCacheFileName);

        string path = fCachePath.ToString();
        if (!File.Exists(path)) return 0;

        BinaryReader reader = new BinaryReader(new FileStream(path, FileMode.Open));
        reader.ReadByte();
        reader.ReadByte();
        reader.ReadInt16();
        int size = reader.ReadInt32();
        reader.Close();

        return size;
    }

    /// <summary>
    /// Installed as TileManager.TileLoadOverride; a file cache hit raises OnLoadedFromCache, while
    /// a miss goes to the obsolete handler, else the manager's fallback, else a normal tile
    /// download.
    /// </summary>
    private void OnTileLoadRequested(MapTile tile)
    {
        if (TryLoadFromCache(tile))
        {
            if (OnLoadedFromCache != null) OnLoadedFromCache(tile);
        }
        else
        {
            if (OnStartDownloadTile != null) OnStartDownloadTile(tile);
            else if (TileManager.TileLoadFallback != null) TileManager.TileLoadFallback(tile);
            else TileManager.StartTileLoad(tile);
        }
    }

    private void OnEnable()
    {
        // Makes this component the target of the static Get and Add.
        _instance = this;
    }

    private void Start()
    {
        // Subscribed in Start and removed only in OnDestroy, so disabling the component keeps
        // these handlers attached.
        TileManager.TileLoadOverride += OnTileLoadRequested;
        OnlineMaps.OnPreloadTiles += PreloadTilesFromCache;
        MapTile.TileLoaded += OnTileLoaded;
    }

    private void OnDestroy()
    {
        OnlineMaps.OnPreloadTiles -= PreloadTilesFromCache;
        TileManager.TileLoadOverride -= OnTileLoadRequested;
        MapTile.TileLoaded -= OnTileLoaded;
    }

    private void OnDisable()
    {
        // A pending delayed save would be lost when its coroutine stops, so the index is written
        // at once instead.
        if (fileCacheEnumerator != null)
        {
            StopCoroutine(fileCacheEnumerator);
            if (fileCache != null) fileCache.SaveToDisk(this);
        }

        if (customCacheEnumerator != null)
        {
            StopCoroutine(customCacheEnumerator);
            if (customCache != null) customCache.SaveToDisk(this);
        }
    }

    /// <summary> Clears custom cache </summary>
    public void ClearCustomCache()
    {
        // Deletes every stored item file and writes an empty index, so later size queries return
        // 0.
        string customCachePath = GetFileCacheFolder().Append("/CustomCache").ToString();
        if (Directory.Exists(customCachePath)) Directory.Delete(customCachePath, true);
        customCache = new CustomCacheStore();
        customCache.SaveToDisk(this);
    }

    /// <summary> Clears file cache </summary>
    public void ClearFileCache()
    {
        // Deletes every stored tile file and writes an empty index, so later size queries return
        // 0.
        string tileCachePath = GetFileCacheFolder().Append("/TileCache").ToString();
        if (Directory.Exists(tileCachePath)) Directory.Delete(tileCachePath, true);
        fileCache = new TileCacheStore();
        fileCache.SaveToDisk(this);
    }

    /// <summary> Clears memory cache </summary>
    public void ClearMemoryCache()
    {
        // Release3 detaches each entry from its tile; the slot is nulled so the array keeps no
        // reference to it.
        for (int i = 0; i < countMemoryCache; i++)
        {
            memoryCache[i].Release3();
            memoryCache[i] = null;
        }

        MemoryCacheSize = 0;
        countMemoryCache = 0;
    }

    /// <summary>
    /// The key joins map type, tile key, label flag and language, so tiles differing in any of
    /// these get separate memory entries.
    /// </summary>
    private static string GetTileMemoryCacheKey(MapTile tile)
    {
        StringBuilder key = AcquireSharedBuilder();
        MapTile2 rTile = tile as MapTile2;
        key.Append(rTile.MapType.FullId).Append(tile.TileKey).Append(rTile.ShowLabels).Append(rTile.Language);
        return key.ToString();
    }

    /// <summary>
    /// Only the file cache is checked here; memory cache entries are not looked up when loading.
    /// </summary>
    private bool TryLoadFromCache(MapTile tile)
    {
        if (useFileCache && TryLoadFromFileCache(tile)) return true;
        return false;
    }

    private bool TryLoadFromFileCache(MapTile tile)
    {
        if (fileCache == null) InitFileCache();

        // The index key is the expanded template path, without folder or extension.
        string shortFilename = GetShortTilePath(tile).ToString();
        if (fileCache.ContainsKey(shortFilename))
        {
            string fullTilePath = fileCache.GetTileFilePath(this, shortFilename);
            // An index entry whose file no longer exists counts as a miss, so the tile is
            // downloaded again.
            if (!File.Exists(fullTilePath)) return false;

            // Marking the tile as loading at once makes PreloadTilesFromCache, which only picks
            // tiles in state none, skip it while the read is queued.
            tile.State = LoadState2.loading;
            // The file read is deferred through PostQueued and the texture work passed on through
            // QueuePending, so this method returns true before any bytes are read.
            MainThreadDispatcher.PostQueued(() =>
            {
                byte[] bytes = File.ReadAllBytes(fullTilePath);
                MainThreadDispatcher.QueuePending(() =>
                {
                    LoadTile(tile, bytes);
                    // A tile loaded from disk is also recorded in the memory cache.
                    AddMemoryCacheItem(tile);
                    if (OnLoadedFromFileCache != null) OnLoadedFromFileCache(tile);
                });
            });
            return true;
        }

        return false;
    }

    /// <summary> Gets an item from the custom cache </summary>
    /// <param name="url">URL of the item</param>
    /// <returns>Byte array item or null</returns>
    public byte[] GetItem(string url)
    {
        if (string.IsNullOrEmpty(url)) return null;

        byte[] result;
        // A handler that returns true wins, and its bytes are returned as given, even when null.
        if (OnGetFromCustomCache != null && OnGetFromCustomCache(url, out result)) return result;

        if (customCache == null) InitCustomCache();
        // Returns null when the url is not indexed or its data file is missing.
        return customCache.ReadItemBytesFromCache(this, url);
    }

    /// <summary>
    /// Gets an item from the custom cache.
    /// If the main cache is disabled, it always returns null
    /// </summary>
    /// <param name="url">URL of the item</param>
    /// <returns>Returns a byte array with the item or null</returns>
    public static byte[] Get(string url)
    {
        // Returns null while no cache component is enabled.
        if (_instance == null) return null;
        return _instance.GetItem(url);
    }

    private IEnumerator SaveCustomCacheDelayed()
    {
        // Waiting five seconds lets a burst of additions share one index write; clearing the
        // enumerator afterwards lets the next addition schedule another save.
        yield return new WaitForSeconds(5);
        if (customCache != null) customCache.SaveToDisk(this);
        customCacheEnumerator = null;
    }

    private IEnumerator SaveFileCacheDelayed()
    {
        // Waiting five seconds lets many stored tiles share one index write; clearing the
        // enumerator afterwards allows the next save to be scheduled.
        yield return new WaitForSeconds(5);
        if (fileCache != null) fileCache.SaveToDisk(this);
        fileCacheEnumerator = null;
    }

    private void InitFileCache()
    {
        // Replaces any existing store; entries come from the index file when it exists, else the
        // store starts empty.
        fileCache = new TileCacheStore();
        fileCache.LoadFromDisk(this);
    }

    private void InitCustomCache()
    {
        customCache = new CustomCacheStore();
        customCache.LoadFromDisk(this);
    }

    private void LoadTile(MapTile tile, byte[] bytes)
    {
        Texture2D sharedTex = null;
        OnlineMaps api = tile.Map;
        // Rendering into one texture copies the pixels out, so sharedTexture can be reused;
        // otherwise the texture becomes the tile's MainTexture and a new one is needed for each
        // tile.
        if (!api.control.resultIsTexture || sharedTexture == null) sharedTex = sharedTexture = new Texture2D(0, 0, TextureFormat.ARGB32, api.control.mipmapForTiles);
        else sharedTex = sharedTexture;
        // LoadImage resizes the zero-sized texture to the decoded image.
        sharedTex.LoadImage(bytes);
        sharedTex.wrapMode = TextureWrapMode.Clamp;
        if (api.control.resultIsTexture)
        {
            (tile as MapTile2).StorePixelsLoaded(sharedTex);
            api.buffer.ApplyTexture(tile);
        }
        else
        {
            tile.MainTexture = sharedTex;
            OnlineMapsTileSetControl tileSetControl = api.control as OnlineMapsTileSetControl;
            // Texture2D.Compress(true) uses high-quality compression and is applied only when the
            // tileset control asks for it.
            if (tileSetControl != null && tileSetControl.compressTextures) sharedTex.Compress(true);
        }

        // The tile counts as fully loaded only after this; CheckAllLoaded and Redraw then pick up
        // the new state.
        tile.State = LoadState2.loaded;
        tile.CheckAllLoaded();
        tile.Map.Redraw();
        MapTile2 rTile = tile as MapTile2;
        // With traffic enabled and a traffic URL present, an overlay request is started with the
        // tile stored under "tile" so TileManager.OnTrafficRequestDone can reach it.
        if (api.traffic && !string.IsNullOrEmpty(rTile.TrafficUrl) && api.traffic && !string.IsNullOrEmpty(rTile.TrafficUrl))
        {
            rTile.Response = new DownloadRequest(rTile.TrafficUrl);
            rTile.Response["tile"] = tile;
            rTile.Response.OnCompleted += TileManager.OnTrafficRequestDone;
        }
    }

    /// <summary>
    /// Returns the one shared builder, emptied; for example, calling GetShortTilePath clears a
    /// folder builder taken earlier from GetFileCacheFolder.
    /// </summary>
    protected static StringBuilder AcquireSharedBuilder()
    {
        if (sb == null) sb = new StringBuilder();
        else sb.Length = 0;
        return sb;
    }

    /// <summary>
    /// Linear search comparing hash first and the string only on a hash match; a hit only refreshes
    /// the access time, so a key is never stored twice.
    /// </summary>
    private void AddMemoryCacheItem(MapTile tile, int hash, string key)
    {
        int i;
        for (i = 0; i < countMemoryCache; i++)
        {
            if (memoryCache[i].KeyHash == hash && memoryCache[i].Key == key)
            {
                memoryCache[i].LastAccessTicks = DateTime.Now.Ticks;
                return;
            }
        }

        // The first allocation holds ten times maxMemoryCacheSize slots (10 gives 100); a full
        // array grows by 50 slots.
        if (memoryCache == null) memoryCache = new MemoryCacheEntry[maxMemoryCacheSize * 10];
        else if (memoryCache.Length == countMemoryCache) Array.Resize(ref memoryCache, memoryCache.Length + 50);

        MemoryCacheEntry item = new MemoryCacheEntry(key, tile);
        memoryCache[countMemoryCache++] = item;
        MemoryCacheSize += item.Size;
        // The limit is in megabytes: with 10, unloading starts on the 334th entry, since 334 *
        // 30000 = 10020000 exceeds 10000000.
        if (MemoryCacheSize > maxMemoryCacheSize * 1000000) UnloadOldMemoryItems();
    }

    private void AddMemoryCacheItem(MapTile tile)
    {
        // Nothing is cached when the memory cache is off or its limit is zero or negative.
        if (!useMemoryCache || maxMemoryCacheSize <= 0) return;
        string key = GetTileMemoryCacheKey(tile);
        int hash = key.GetHashCode();
        AddMemoryCacheItem(tile, hash, key);
    }

    /// <summary> Adds item to the cache </summary>
    /// <param name="url">URL file.</param>
    /// <param name="bytes">Item value.</param>
    public static void Add(string url, byte[] bytes = null)
    {
        // Does nothing while no cache component is enabled.
        if (_instance != null) _instance.AddItem(url, bytes);
    }

    /// <summary> Forced add item to a custom cache </summary>
    /// <param name="url">URL of the item</param>
    /// <param name="bytes">Byte array of the item or null</param>
    public void AddItem(string url, byte[] bytes = null)
    {
        // Null bytes are ignored, so a call relying on the default parameter stores nothing.
        if (string.IsNullOrEmpty(url) || bytes == null) return;
        if (customCache == null) InitCustomCache();
        // An existing URL is moved to the end of the index with its new size; a new one is
        // appended; the file write is queued.
        customCache.StoreItemWithEmptyPath(this, url, bytes);
        // The limit is in megabytes, so 100 means trimming once TotalSize passes 100000000 bytes.
        if (customCache.TotalSize > maxCustomCacheSize * 1000000) customCache.TrimItems(this);

        if (customCacheEnumerator == null)
        {
            customCacheEnumerator = SaveCustomCacheDelayed();
            StartCoroutine(customCacheEnumerator);
        }
    }

    private void AddFileCacheItem(MapTile tile, byte[] bytes)
    {
        // Nothing is stored when the file cache is off or its limit is zero or negative.
        if (!useFileCache || maxFileCacheSize <= 0) return;
        if (fileCache == null) InitFileCache();
        // Tiles already in the index are skipped, so an existing file is not rewritten.
        fileCache.StoreTileBytes(this, tile, bytes);

        // The limit is in megabytes, so 100 means trimming once TotalSize passes 100000000 bytes.
        if (fileCache.TotalSize > maxFileCacheSize * 1000000) fileCache.TrimItems(this);

        if (fileCacheEnumerator == null)
        {
            fileCacheEnumerator = SaveFileCacheDelayed();
            StartCoroutine(fileCacheEnumerator);
        }
    }

    private void PreloadTilesFromCache(OnlineMaps map)
    {
        // Runs under MapTile.SyncRoot and only picks pending tiles that are not started and not
        // rendered.
        lock (MapTile.SyncRoot)
        {
            float st = Time.realtimeSinceStartup;
            for (int i = 0; i < map.tileManager.PendingLoads.Count; i++)
            {
                MapTile tile = map.tileManager.PendingLoads[i];
                if (tile.State == LoadState2.none && !tile.IsRendered)
                {
                    // A miss marks the tile IsRendered, which excludes it from later passes of
                    // this loop.
                    if (!TryLoadFromCache(tile)) tile.IsRendered = true;
                    else if (OnLoadedFromCache != null) OnLoadedFromCache(tile);
                    // Stops after 20 ms of real time so one call cannot stall the frame; remaining
                    // tiles are left for a later call.
                    if (Time.realtimeSinceStartup - st > 0.02) break;
                }
            }
        }
    }

    private void OnTileLoaded(MapTile tile)
    {
        // The response bytes are stored on disk exactly as downloaded.
        if (useMemoryCache) AddMemoryCacheItem(tile);
        if (useFileCache) AddFileCacheItem(tile, tile.Request.ResponseData);
    }

    /// <summary>
    /// Picks the countUnload entries with the oldest LastAccessTicks by insertion into two small
    /// sorted arrays, releases those whose tiles are not visible, then compacts the array.
    /// </summary>
    private void UnloadOldMemoryItems()
    {
        // For example, 334 entries at rate 0.3 give 100.2, which rounds to 100 entries.
        int countUnload = Mathf.RoundToInt(countMemoryCache * memoryCacheUnloadRate);
        if (countUnload == 0) return;
        if (countUnload < 0) throw new Exception("Can not unload a negative number of items. Check memoryCacheUnloadRate.");
        if (countMemoryCache < countUnload) countUnload = countMemoryCache;

        // ut stays sorted oldest first with id holding the matching array indexes; once full it
        // keeps only the countUnload oldest seen so far.
        long[] ut = new long[countUnload];
        int[] id = new int[countUnload];

        int ucount = 0;

        for (int i = 0; i < countMemoryCache; i++)
        {
            long currentUT = memoryCache[i].LastAccessTicks;

            if (ucount == 0)
            {
                // ucount is zero only on the first pass, where i is 0.
                id[0] = 0;
                ut[0] = currentUT;
                ucount++;
            }
            else
            {
                // Walks back from the end so j stops just after the last stored time strictly
                // older than currentUT.
                int j = ucount;
                for (int k = j - 1; k >= 0; k--)
                {
                    if (ut[k] < currentUT) break;
                    j--;
                }

                // j equals countUnload only when the arrays are full and every kept time is older,
                // so the entry is not among the oldest.
                if (j < countUnload)
                {
                    // Shifting from the end drops the newest kept entry once the arrays are full.
                    for (int k = countUnload - 1; k > j; k--)
                    {
                        id[k] = id[k - 1];
                        ut[k] = ut[k - 1];
                    }

                    id[j] = i;
                    ut[j] = currentUT;
                    if (ucount < countUnload) ucount++;
                }
            }
        }

        for (int i = 0; i < countUnload; i++)
        {
            int ti = id[i];
            MemoryCacheEntry item = memoryCache[ti];
            // Entries of visible tiles are kept, so fewer than countUnload may be released.
            if (!item.IsTileBusy)
            {
                MemoryCacheSize -= item.Size;
                item.Release3();
                memoryCache[ti] = null;
            }
        }

        int rcount = 0;

        // Order-preserving compaction: [A, null, B, null, C] becomes [A, B, C] with rcount 2.
        for (int i = 0; i < countMemoryCache; i++)
        {
            if (memoryCache[i] == null) rcount++;
            else if (rcount > 0) memoryCache[i - rcount] = memoryCache[i];
        }

        countMemoryCache -= rcount;
    }

    /// <summary> Gets the path to the file cache (without the trailing separator)</summary>
    /// <returns>Path to the file cache</returns>
    public StringBuilder GetFileCacheFolder()
    {
        // With the custom location and an empty fileCacheCustomPath the folder is empty, so paths
        // built on it begin with "/".
        StringBuilder directory = AcquireSharedBuilder();
        if (fileCacheLocation == CacheLocation.persistentDataPath) directory.Append(MapGeometry.PersistentPath).Append("/").Append("OnlineMapsCache");
        else if (!string.IsNullOrEmpty(fileCacheCustomPath)) directory.Append(fileCacheCustomPath);
        return directory;
    }

    /// <summary> Gets a list of savable items </summary>
    /// <returns>Array of savable items</returns>
    public MenuCommand[] GetSavableItems()
    {
        if (savableItems != null) return savableItems;
        savableItems = new[]
        {
            new MenuCommand("cache", "Cache", SaveSettings)
            {
                // Loading uses the same command through ExecuteWithArgs, so save and load stay
                // paired under the "cache" id.
                ExecuteWithArgs = LoadSettings
            }
        };
        return savableItems;
    }

    /// <summary> Gets file name for specific tile </summary>
    /// <param name="tile">Tile</param>
    /// <returns>Filename</returns>
    public StringBuilder GetShortTilePath(MapTile tile)
    {
        // Start of literal text in the template not yet copied to shortPath.
        int startPos = 0;
        StringBuilder shortPath = AcquireSharedBuilder();
        MapTile2 rTile = tile as MapTile2;

        int length = fileCacheTilePath.Length;
        for (int i = 0; i < length; i++)
        {
            // A token ends at the first following '}'; a '{' without one stays literal and is
            // copied by the final Append.
            if (fileCacheTilePath[i] == '{')
            {
                for (int j = i + 1; j < length; j++)
                {
                    if (fileCacheTilePath[j] == '}')
                    {
                        shortPath.Append(fileCacheTilePath.Substring(startPos, i - startPos));
                        // Token names are case-insensitive; an unknown token is written as its
                        // lowercased name without braces. With the default template, labels on,
                        // zoom 3, x 5 and y 2, the path ends in "le/<language>/3/5/2".
                        string argument = fileCacheTilePath.Substring(i + 1, j - i - 1).ToLower();
                        if (argument == "pid") shortPath.Append(rTile.MapType.Provider.Id);
                        else if (argument == "mid") shortPath.Append(rTile.MapType.Id);
                        else if (argument == "zoom" || argument == "z") shortPath.Append(tile.Zoom);
                        else if (argument == "x") shortPath.Append(tile.X);
                        else if (argument == "y") shortPath.Append(tile.Y);
                        else if (argument == "quad") MapGeometry.AppendQuadKey(tile.X, tile.Y, tile.Zoom, shortPath);
                        else if (argument == "lng") shortPath.Append(rTile.Language);
                        else if (argument == "lbs") shortPath.Append(rTile.ShowLabels ? "le" : "ld");
                        else shortPath.Append(argument);
                        // Scanning resumes after the closing brace, and the next literal run
                        // starts there.
                        i = j;
                        startPos = j + 1;
                        break;
                    }
                }
            }
        }

        // Copies whatever literal text follows the last token.
        shortPath.Append(fileCacheTilePath.Substring(startPos, length - startPos));

        return shortPath;
    }

    /// <summary>
    /// Index of cache entries shared by the file and custom stores: each entry's key, size and
    /// access ticks, persisted to FileName in the cache folder.
    /// </summary>
    public abstract class CacheStorage<T> where T : CacheEntryBase
    {
        /// <summary>
        /// Written after the 'T','C' marker bytes in every saved index.
        /// </summary>
        protected const short FormatVersion = 1;

        protected int itemCount;
        protected T[] items;
        private int _totalSize;
        /// <summary>
        /// Current array length; LoadFromDisk doubles it when full, while the subclasses' AddEntry
        /// add 100.
        /// </summary>
        protected int capacity = 256;

        protected abstract string FileName { get; }

        public abstract T CreateItem(string key, int size, long ticks);

        public abstract void TrimItems(OnlineMapsCache cache);

        public int TotalSize
        {
            get { return _totalSize; }
            protected set { _totalSize = value; }
        }

        public CacheStorage()
        {
            TotalSize = 0;
            items = new T[capacity];
        }

        public bool ContainsKey(string key)
        {
            // Linear scan comparing the cached hash first and the string only on a hash match.
            int hash = key.GetHashCode();
            for (int i = 0; i < itemCount; i++)
            {
                if (items[i].KeyHash == hash && items[i].Key == key) return true;
            }
            return false;
        }

        public void LoadFromDisk(OnlineMapsCache cache)
        {
            StringBuilder builder = cache.GetFileCacheFolder();
            builder.Append("/").Append(FileName);
            string filename = builder.ToString();
            if (!File.Exists(filename)) return;

            FileStream stream = new FileStream(filename, FileMode.Open);
            BinaryReader reader = new BinaryReader(stream);

            byte t = reader.ReadByte();
            byte c = reader.ReadByte();
            // A 'T','C' header is followed by the version, which is skipped; otherwise reading
            // restarts at 0 and the file is read as a total size followed by entries.
            if (t == 'T' && c == 'C') reader.ReadInt16();
            else stream.Position = 0;

            // The stored total is used as is, not recomputed from the entries.
            TotalSize = reader.ReadInt32();

            long length = stream.Length;
            // Each record is a length-prefixed string key, a 32-bit size and 64-bit access ticks,
            // read until the stream ends.
            while (stream.Position < length)
            {
                string key = reader.ReadString();
                int size = reader.ReadInt32();
                long ticks = reader.ReadInt64();
                T item = CreateItem(key, size, ticks);

                if (capacity <= itemCount)
                {
                    capacity *= 2;
                    Array.Resize(ref items, capacity);
                }

                items[itemCount++] = item;
            }

            // Entries are appended to those already held; InitFileCache and InitCustomCache call
            // this on a fresh store.
            reader.Close();
        }

        public void SaveToDisk(OnlineMapsCache cache)
        {
            StringBuilder builder = cache.GetFileCacheFolder();
            builder.Append("/").Append(FileName);
            string filename = builder.ToString();

            FileInfo info = new FileInfo(filename);
            if (!Directory.Exists(info.DirectoryName)) Directory.CreateDirectory(info.DirectoryName);

            // The array, count and total are snapshotted so later changes to the store do not
            // alter the queued write.
            T[] itemsCopy = new T[items.Length];
            items.CopyTo(itemsCopy, 0);
            int countCopy = itemCount;
            int sizeCopy = TotalSize;

            MainThreadDispatcher.PostQueued(() =>
            {
                // FileMode.Create overwrites the previous index file.
                BinaryWriter writer = new BinaryWriter(new FileStream(filename, FileMode.Create));
                writer.Write((byte)'T');
                writer.Write((byte)'C');
                writer.Write(FormatVersion);
                writer.Write(sizeCopy);

                for (int i = 0; i < countCopy; i++)
                {
                    T item = itemsCopy[i];
                    writer.Write(item.Key);
                    writer.Write(item.Size);
                    writer.Write(item.LastAccessTicks);
                }

                writer.Close();
            });
        }
    }

    /// <summary>
    /// Fields shared by all entries; KeyHash holds Key.GetHashCode so lookups can skip most string
    /// comparisons.
    /// </summary>
    public abstract class CacheEntryBase
    {
        public int Size;
        public int KeyHash;
        public string Key;
        public long LastAccessTicks;

        protected CacheEntryBase()
        {
        }
    }

    /// <summary>
    /// URL-keyed item store; each item's bytes live in CustomCache/&lt;KeyHash&gt;.dat under the
    /// cache folder.
    /// </summary>
    public class CustomCacheStore : CacheStorage<CustomCacheEntry>
    {
        public const string CustomCacheFileName = "customcacheatlas.dat";

        protected override string FileName
        {
            get { return CustomCacheFileName; }
        }

        public override CustomCacheEntry CreateItem(string key, int size, long ticks)
        {
            return new CustomCacheEntry(key, size, ticks);
        }

        public byte[] ReadItemBytesFromCache(OnlineMapsCache cache, string url)
        {
            int hash = url.GetHashCode();
            for (int i = 0; i < itemCount; i++)
            {
                CustomCacheEntry item = items[i];
                // Returns null when no entry matches or its data file is missing.
                if (item.KeyHash == hash && item.Key == url) return item.ReadDatBytes(cache);
            }
            return null;
        }

        /// <summary>
        /// Keeps the array ordered by last write: an existing URL gets its new size and moves to
        /// the end, a new URL is appended.
        /// </summary>
        public void StoreItemWithEmptyPath(OnlineMapsCache cache, string url, byte[] bytes)
        {
            int hash = url.GetHashCode();
            int index = -1;
            string path = "";

            for (int i = 0; i < itemCount; i++)
            {
                CustomCacheEntry item = items[i];
                if (item.KeyHash == hash && item.Key == url)
                {
                    TotalSize -= item.Size;
                    item.Size = bytes.Length;
                    TotalSize += bytes.Length;

                    // Shifts later entries down one slot so the updated entry can take the last
                    // slot.
                    for (int j = i + 1; j < itemCount; j++) items[j - 1] = items[j];
                    items[itemCount - 1] = item;

                    path = item.GetCustomCacheFilePath(cache);
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                CustomCacheEntry entry = AddEntry(url, bytes.Length);
                path = entry.GetCustomCacheFilePath(cache);
                TotalSize += bytes.Length;
            }

            // The bytes are written through a queued action, so the index changes before the file
            // exists on disk.
            MainThreadDispatcher.PostQueued(() =>
            {
                FileInfo info = new FileInfo(path);
                if (!Directory.Exists(info.DirectoryName)) Directory.CreateDirectory(info.DirectoryName);
                File.WriteAllBytes(path, bytes);
            });
        }

        private CustomCacheEntry AddEntry(string key, int size)
        {
            CustomCacheEntry entry = new CustomCacheEntry(key, size);
            // A full array grows by 100 slots.
            if (capacity <= itemCount)
            {
                capacity += 100;
                Array.Resize(ref items, capacity);
            }

            items[itemCount++] = entry;
            return entry;
        }

        /// <summary>
        /// Removes from the front of the array, the entries written longest ago, until their sizes
        /// add up to the target.
        /// </summary>
        public override void TrimItems(OnlineMapsCache cache)
        {
            // For example, a limit of 100 and rate 0.3 give a target of 30.
            int targetSize = Mathf.RoundToInt(cache.maxCustomCacheSize * cache.customCacheUnloadRate);
            int unloadedSize = 0;
            int countUnload = 0;

            while (countUnload < items.Length && unloadedSize < targetSize)
            {
                unloadedSize += items[countUnload].Size;
                countUnload++;
            }

            string[] unloadFiles = new string[countUnload];

            for (int i = 0; i < countUnload; i++)
            {
                CustomCacheEntry item = items[i];
                TotalSize -= item.Size;
                unloadFiles[i] = item.GetCustomCacheFilePath(cache);
                items[i] = null;
            }

            // Moves the remaining entries to the front, keeping their order.
            for (int i = countUnload; i < itemCount; i++) items[i - countUnload] = items[i];

            itemCount -= countUnload;

            // File deletions are queued; the index no longer lists these items already.
            MainThreadDispatcher.PostQueued(() =>
            {
                for (int i = 0; i < countUnload; i++)
                {
                    string path = unloadFiles[i];
                    if (File.Exists(path)) File.Delete(path);
                }
            });
        }
    }

    public class CustomCacheEntry : CacheEntryBase
    {
        public CustomCacheEntry(string key, int size) : this(key, size, DateTime.Now.Ticks)
        {
        }

        public CustomCacheEntry(string key, int size, long ticks)
        {
            Key = key;
            KeyHash = key.GetHashCode();
            Size = size;
            LastAccessTicks = ticks;
        }

        /// <summary>
        /// The file name depends only on KeyHash, not on the full URL.
        /// </summary>
        public string GetCustomCacheFilePath(OnlineMapsCache cache)
        {
            StringBuilder builder = cache.GetFileCacheFolder();
            builder.Append("/CustomCache/").Append(KeyHash).Append(".dat");
            return builder.ToString();
        }

        public byte[] ReadDatBytes(OnlineMapsCache cache)
        {
            string path = GetCustomCacheFilePath(cache);
            if (!File.Exists(path)) return null;
            return File.ReadAllBytes(path);
        }
    }

    /// <summary>
    /// Index of tile image files, keyed by the expanded template path.
    /// </summary>
    public class TileCacheStore : CacheStorage<TileCacheEntry>
    {
        public const string TileCacheFileName = "tilecacheatlas.dat";

        protected override string FileName
        {
            get { return TileCacheFileName; }
        }

        public override TileCacheEntry CreateItem(string key, int size, long ticks)
        {
            return new TileCacheEntry(key, size, ticks);
        }

        public string GetTileFilePath(OnlineMapsCache cache, string shortFilename)
        {
            StringBuilder builder = cache.GetFileCacheFolder();
            // ".png" is appended whatever image format the stored bytes hold.
            builder.Append("/").Append(shortFilename).Append(".png");
            return builder.ToString();
        }

        public void StoreTileBytes(OnlineMapsCache cache, MapTile tile, byte[] bytes)
        {
            string shortFilename = cache.GetShortTilePath(tile).ToString();
            // An indexed tile keeps its file and its size is not counted again.
            if (ContainsKey(shortFilename)) return;

            string fullFilename = GetTileFilePath(cache, shortFilename);
            MainThreadDispatcher.PostQueued(() =>
            {
                FileInfo info = new FileInfo(fullFilename);
                if (!Directory.Exists(info.DirectoryName)) Directory.CreateDirectory(info.DirectoryName);
                File.WriteAllBytes(fullFilename, bytes);
            });

            // The entry is added and counted at once, before the queued write has run.
            AddEntry(shortFilename, bytes.Length);
            TotalSize += bytes.Length;
        }

        private void AddEntry(string key, int size)
        {
            TileCacheEntry entry = new TileCacheEntry(key, size);
            // A full array grows by 100 slots.
            if (capacity <= itemCount)
            {
                capacity += 100;
                Array.Resize(ref items, capacity);
            }

            items[itemCount++] = entry;
        }

        /// <summary>
        /// Uses the same oldest-first selection as UnloadOldMemoryItems, then drops the chosen
        /// index entries and queues deletion of their files.
        /// </summary>
        public override void TrimItems(OnlineMapsCache cache)
        {
            // For example, 200 entries at 0.3 give 60 to remove.
            int countUnload = Mathf.RoundToInt(itemCount * cache.fileCacheUnloadRate);
            // Zero also throws: a single entry at rate 0.3 rounds to 0.
            if (countUnload <= 0) throw new Exception("Can not unload a negative number of items. Check fileCacheUnloadRate.");
            if (itemCount < countUnload) countUnload = itemCount;

            long[] ut = new long[countUnload];
            int[] id = new int[countUnload];
            string[] unloadFiles = new string[countUnload];

            int ucount = 0;

            for (int i = 0; i < itemCount; i++)
            {
                long currentUT = items[i].LastAccessTicks;

                if (ucount == 0)
                {
                    id[0] = 0;
                    ut[0] = currentUT;
                    ucount++;
                }
                else
                {
                    int j = ucount;
                    for (int k = j - 1; k >= 0; k--)
                    {
                        if (ut[k] < currentUT) break;
                        j--;
                    }

                    if (j < countUnload)
                    {
                        for (int k = countUnload - 1; k > j; k--)
                        {
                            id[k] = id[k - 1];
                            ut[k] = ut[k - 1];
                        }

                        id[j] = i;
                        ut[j] = currentUT;
                        if (ucount < countUnload) ucount++;
                    }
                }
            }

            // Every chosen entry is removed; unlike the memory cache, tile visibility is not
            // checked.
            for (int i = 0; i < countUnload; i++)
            {
                int ti = id[i];
                TotalSize -= items[ti].Size;
                unloadFiles[i] = GetTileFilePath(cache, items[ti].Key);
                items[ti] = null;
            }

            int rcount = 0;

            // Order-preserving compaction over the nulled slots.
            for (int i = 0; i < itemCount; i++)
            {
                if (items[i] == null) rcount++;
                else if (rcount > 0) items[i - rcount] = items[i];
            }

            itemCount -= countUnload;

            MainThreadDispatcher.PostQueued(() =>
            {
                for (int i = 0; i < countUnload; i++)
                {
                    string path = unloadFiles[i];
                    if (File.Exists(path)) File.Delete(path);
                }
            });
        }
    }

    /// <summary>
    /// Entry for one tile file; Key is the short tile path.
    /// </summary>
    public class TileCacheEntry : CacheEntryBase
    {
        public TileCacheEntry(string key, int size, long ticks)
        {
            Key = key;
            KeyHash = key.GetHashCode();
            Size = size;
            LastAccessTicks = ticks;
        }

        /// <summary>
        /// New entries take the current time as their access time.
        /// </summary>
        public TileCacheEntry(string key, int size) : this(key, size, DateTime.Now.Ticks)
        {
        }
    }

    /// <summary>
    /// Memory entry tied to its tile through AddAttachment; Size is a fixed 30000-byte estimate for
    /// every tile.
    /// </summary>
    private class MemoryCacheEntry : CacheEntryBase
    {
        private MapTile tile;

        public MemoryCacheEntry(string key, MapTile tile)
        {
            Key = key;
            KeyHash = key.GetHashCode();
            Size = 30000;
            LastAccessTicks = DateTime.Now.Ticks;
            this.tile = tile;
            tile.AddAttachment(this);
        }

        public bool IsTileBusy
        {
            // Entries of visible tiles are skipped when unloading.
            get { return tile.IsVisible; }
        }

        public override string ToString()
        {
            return Key;
        }

        /// <summary>
        /// Detaches from the tile and drops both references; the entry must not be used afterwards.
        /// </summary>
        public void Release3()
        {
            tile.RemoveAttachment(this);
            tile = null;
            Key = null;
        }
    }
}
