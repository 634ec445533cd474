using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for elevation manager based on tiles.
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class OnlineMapsTiledElevationManager<T> : OnlineMapsElevationManager<T> where T : OnlineMapsTiledElevationManager<T>
{
    /// <summary>
    /// Tile for elevation data.
    /// </summary>
    public class ElevationTile
    {
        /// <summary>
        /// Indicates that tile is loaded.
        /// </summary>
        public bool IsLoaded;

        /// <summary>
        /// Column (X position) of the tile.
        /// </summary>
        public int TileX;
        /// <summary>
        /// Row (Y position) of the tile.
        /// </summary>
        public int TileY;
        /// <summary>
        /// Zoom level of the tile.
        /// </summary>
        public int Zoom;

        /// <summary>
        /// Minimum elevation value of the tile.
        /// </summary>
        public short MinElevation;
        /// <summary>
        /// Maximum elevation value of the tile.
        /// </summary>
        public short MaxElevation;
        /// <summary>
        /// Width of tile in pixels.
        /// </summary>
        public int Width;
        /// <summary>
        /// Height of tile in pixels.
        /// </summary>
        public int Height;

        /// <summary>
        /// Elevation data.
        /// </summary>
        public short[,] Elevations;

        public bool IsInView;

        public string BuildTileCacheKey(string prefix)
        {
            return prefix + TileManager.MakeCompactTileKey(Zoom, TileX, TileY);
        }

        public float SampleElevationAtMaxCorner(double lng, double lat)
        {
            // An unloaded tile may have no Elevations array yet, so it yields 0 rather than
            // reading it.
            if (!IsLoaded) return 0;

            // lng and lat here are grid coordinates at this tile's zoom, so the fractional part is
            // the position inside the tile. For example, with Width 256 and a fraction of 0.5, ox
            // is 127.5, so x1 is 127, x2 is 128 and dx is 0.5.
            double ox = (lng - (int)lng) * (Width - 1);
            double oy = (lat - (int)lat) * (Height - 1);

            int x1 = (int)ox;
            int x2 = x1 + 1;
            int y1 = (int)oy;
            int y2 = y1 + 1;

            // On the last row or column there is no next sample, so the far corner is clamped to
            // the edge.
            if (x2 >= Width) x2 = Width - 1;
            if (y2 >= Height) y2 = Height - 1;

            double dx = ox - x1;
            double dy = oy - y1;

            double c11 = Elevations[x1, y1];
            double c12 = Elevations[x2, y1];
            double c21 = Elevations[x1, y2];
            double c22 = Elevations[x2, y2];

            // This must run before the next line, because it reads the original c12 before c12 is
            // reused for the interpolated bottom row.
            c11 = (c12 - c11) * dx + c11;
            c12 = (c22 - c21) * dx + c21;

            return (float)((c12 - c11) * dy + c11);
        }
    }

    /// <summary>
    /// Offset of zoom from the standard zoom of Online Maps. Zoom current map zoom minus offset.
    /// </summary>
    public int zoomOffset = 3;

    /// <summary>
    /// Specifies whether or not to cache elevation data.
    /// </summary>
    public bool cacheElevations = true;

    /// <summary>
    /// Event is called after loading all tiles.
    /// </summary>
    public Action<OnlineMapsTiledElevationManager<T>> OnAllTilesLoaded;

    /// <summary>
    /// Event is called before starting loading tile.
    /// Could be used in the case that you implement your custom load method.
    /// Use the OnDownloadSuccess event to pass the loaded data.
    /// </summary>
    public Action<ElevationTile> OnDownload;

    /// <summary>
    /// Event is called after success loading tile.
    /// Could be used in the case that you implement your custom load method.
    /// </summary>
    public Action<ElevationTile, DownloadRequest> OnDownloadSuccess;

    private bool needUpdateTiles = true;

    protected Dictionary<ulong, ElevationTile> tiles;

    protected bool rangeDirty = true;

    private int currentX;
    private int currentY;

    /// <summary>
    /// Returns the width of the tiles in pixels.
    /// </summary>
    protected abstract int TileWidth { get; }

    /// <summary>
    /// Returns the height of the tiles in pixels.
    /// </summary>
    protected abstract int TileHeight { get; }

    /// <summary>
    /// Returns prefix of cache keys.
    /// </summary>
    protected abstract string CacheKeyPrefix { get; }

    /// <summary>
    /// Starts loading of the elevation tile.
    /// </summary>
    /// <param name="tile">Elevation tile.</param>
    public abstract void StartDownloadElevationTile(ElevationTile tile);

    /// <summary>
    /// Returns that the manager is ready to provide data.
    /// </summary>
    public override bool IsDataReady
    {
        // This is always true. Coordinates with no loaded tile simply give 0.
        get { return true; }
    }

    /// <summary>
    /// Raises OnAllTilesLoaded when all tiles are loaded.
    /// </summary>
    protected void CheckAllTilesLoaded()
    {
        foreach (KeyValuePair<ulong, ElevationTile> pair in tiles)
        {
            // A single unloaded tile suppresses the event. An empty dictionary raises it.
            if (!pair.Value.IsLoaded) return;
        }

        if (OnAllTilesLoaded != null) OnAllTilesLoaded(this);
    }

    /// <summary>
    /// Returns elevation value at specified coordinates.
    /// </summary>
    /// <param name="lng">Longitude.</param>
    /// <param name="lat">Latitude.</param>
    /// <param name="scale">Scale of elevation. Elevation from the manager will be multiplied by the scale.</param>
    /// <param name="topLatitude">Top latitude of the map (north edge).</param>
    /// <param name="leftLongitude">Left longitude of the map (west edge).</param>
    /// <param name="downLatitude">Down latitude of the map (south edge).</param>
    /// <param name="rightLongitude">Right longitude of the map (east edge).</param>
    /// <returns>Elevation value.</returns>
    public override float GetElevationValue(double lng, double lat, float scale, double topLatitude, double leftLongitude, double downLatitude, double rightLongitude)
    {
        float elevationValue = GetUnscaledElevationValue(lng, lat, topLatitude, leftLongitude, downLatitude, rightLongitude);
        // In minValue mode, the lowest elevation in the current area becomes zero.
        if (bottomMode == ValueBound.minValue) elevationValue = elevationValue - this.minValue;
        return elevationValue * scale * this.scale;
    }

    /// <summary>
    /// Returns unscaled elevation value at specified coordinates.
    /// </summary>
    /// <param name="lng">Longitude.</param>
    /// <param name="lat">Latitude.</param>
    /// <param name="topLatitude">Top latitude of the map (north edge).</param>
    /// <param name="leftLongitude">Left longitude of the map (west edge).</param>
    /// <param name="downLatitude">Down latitude of the map (south edge).</param>
    /// <param name="rightLongitude">Right longitude of the map (east edge).</param>
    /// <returns></returns>
    public override float GetUnscaledElevationValue(double lng, double lat, double topLatitude, double leftLongitude, double downLatitude, double rightLongitude)
    {
        // On the first call the dictionary is created and 0 is returned.
        if (tiles == null)
        {
            tiles = new Dictionary<ulong, ElevationTile>();
            return 0;
        }

        // This turns the scene position into a 0..1 fraction across the map. The x axis is divided
        // by the negated width.
        lng /= -sizeInScene.x;
        lat /= sizeInScene.y;

        double left, top, right, bottom;

        OnlineMaps map = this.map;
        CoordinateTransform projection = map.projection;

        projection.ToGridCoordinates(leftLongitude, topLatitude, map.zoom, out left, out top);
        projection.ToGridCoordinates(rightLongitude, downLatitude, map.zoom, out right, out bottom);

        // The view crosses the antimeridian, so the right edge is moved one world width further.
        // At zoom 3 that adds 8 tiles.
        if (right < left) right += 1 << map.zoom;

        double ox = (right - left) * lng + left;
        double oy = (bottom - top) * lat + top;

        int z = map.zoom - zoomOffset;
        // ox and oy now hold longitude and latitude, which are re-projected at the elevation zoom
        // z.
        projection.FromGridCoordinates(ox, oy, map.zoom, out ox, out oy);

        double mx, my;
        projection.ToGridCoordinates(ox, oy, z, out mx, out my);

        int nx = (int)mx;
        int ny = (int)my;

        ulong key = TileManager.MakeCompactTileKey(z, nx, ny);
        ElevationTile tile;
        bool contains = tiles.TryGetValue(key, out tile);
        // A tile that is requested but not yet loaded counts as missing.
        if (contains && !tile.IsLoaded) contains = false;

        if (!contains)
        {
            // Try high-resolution tiles...
            for (int i = z; !contains && i < 20; contains = tiles.TryGetValue(key, out tile) && tile.IsLoaded)
            {
                i++;
                projection.ToGridCoordinates(ox, oy, i, out mx, out my);

                nx = (int)mx;
                ny = (int)my;

                key = TileManager.MakeCompactTileKey(i, nx, ny);
            }
        }

        if (!contains)
        {
            // Try low-resolution tiles...
            for (int i = z; !contains && i > 1; contains = tiles.TryGetValue(key, out tile) && tile.IsLoaded)
            {
                i--;
                projection.ToGridCoordinates(ox, oy, i, out mx, out my);

                nx = (int)mx;
                ny = (int)my;

                key = TileManager.MakeCompactTileKey(i, nx, ny);
            }
        }

        if (!contains) return 0;
        
        // The point is re-projected at the found tile's zoom, because the tile may be finer or
        // coarser than z.
        projection.ToGridCoordinates(ox, oy, tile.Zoom, out mx, out my);
        return tile.SampleElevationAtMaxCorner(mx, my);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (map != null)
        {
            // These detach the handlers that Start attaches.
            map.OnChangePosition -= CheckRedraw;
            map.OnChangeZoom -= OnChangeZoom;
            map.OnLateUpdateBefore -= OnLateUpdateBefore;
        }
    }

    private void CheckRedraw()
    {
        // An update is already pending, so there is nothing more to check.
        if (needUpdateTiles) return;
        
        double cx, cy;
        map.GetTilePosition(out cx, out cy);

        int tileX = (int)cx;
        int tileY = (int)cy;

        // Only a change of the whole-tile position, not movement within a tile, triggers a tile
        // refresh.
        if (currentX != tileX || currentY != tileY) needUpdateTiles = true;
    }

    private void OnChangeZoom()
    {
        needUpdateTiles = true;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (tiles == null) tiles = new Dictionary<ulong, ElevationTile>();
    }

    private void OnLateUpdateBefore()
    {
        // With no tile refresh pending, only the range is recalculated, and only after a tile has
        // loaded.
        if (!needUpdateTiles)
        {
            if (rangeDirty) UpdateElevationRange();
            return;
        }

        // The flag is cleared first, so an out-of-range zoom below waits for the next zoom or
        // position change.
        needUpdateTiles = false;

        int z = map.zoom - zoomOffset;
        if (z < 1) z = 1;
        if (!zoomRange.IsInRange(map.zoom)) return;
        // This is normally zoomOffset, or less when z was clamped to 1.
        int newZoom = map.zoom - z;

        // This is the pixel width of one elevation tile at the map zoom. With newZoom 3 it is
        // 2048.
        int systemWidth = (1 << newZoom) * 256;

        // Half the map size in elevation tiles is rounded up, doubled, and given a one-tile margin
        // on each side. For a 1024-pixel map: ceil(512/2048)=1, so the count is 4.
        int countX = Mathf.CeilToInt(map.width / 2f / systemWidth) * 2 + 2;
        int countY = Mathf.CeilToInt(map.height / 2f / systemWidth) * 2 + 2;

        double cx, cy;
        map.GetTilePosition(out cx, out cy, z);

        currentX = (int)cx;
        currentY = (int)cy;

        int sx = currentX - countX / 2;
        int sy = currentY - countY / 2;
        
        int maxTiles = 1 << z;

        // Every tile is unmarked, and only tiles in the new range get marked again. Unmarked tiles
        // become removal candidates.
        foreach (KeyValuePair<ulong, ElevationTile> pair in tiles) pair.Value.IsInView = false;

        for (int x = sx; x < sx + countX; x++)
        {
            int tx = x;
            // Columns wrap around the world. Rows are clamped below because there is no vertical
            // wrap.
            if (tx < 0) tx += maxTiles;
            else if (tx >= maxTiles) tx -= maxTiles;

            for (int y = Mathf.Max(sy, 0); y < Mathf.Min(sy + countY, maxTiles); y++)
            {
                ulong key = TileManager.MakeCompactTileKey(z, tx, y);
                ElevationTile t;
                if (tiles.TryGetValue(key, out t))
                {
                    t.IsInView = true;
                    continue;
                }

                t = new ElevationTile()
                {
                    TileX = tx,
                    TileY = y,
                    Zoom = z,
                    Width = TileWidth,
                    Height = TileHeight,
                    IsInView = true
                };

                // The tile is added before loading, so CheckAllTilesLoaded, which a cache hit
                // triggers, already sees it.
                tiles.Add(key, t);

                // The cache is tried first. An OnDownload handler replaces the built-in download
                // entirely.
                if (!TryLoadTileFromCache(t))
                {
                    if (OnDownload != null) OnDownload(t);
                    else StartDownloadElevationTile(t);
                }
            }
        }

        double t1, t2, t3, t4;
        map.GetTileCorners(out t1, out t2, out t3, out t4);

        int tileX1 = (int)t1;
        int tileY1 = (int)t2;
        int tileX2 = (int)t3;
        int tileY2 = (int)t4;

        // Keys are collected first because the dictionary cannot change while it is being
        // enumerated.
        List<ulong> dispose = new List<ulong>();
        foreach (KeyValuePair<ulong, ElevationTile> pair in tiles)
        {
            ElevationTile t = pair.Value;
            if (!t.IsInView)
            {
                // Subtraction binds tighter than the shift, so this is 1 << (map.zoom - t.Zoom):
                // the number of map-zoom tiles across one elevation tile. A difference of 3 gives
                // 8.
                int wh = 1 << map.zoom - t.Zoom;
                
                int x = t.TileX * wh;
                int y = t.TileY * wh;

                // An out-of-view tile is dropped if it misses the visible corners or is 3 or more
                // zoom levels away from z.
                if (tileX2 < x || tileX1 > x + wh || tileY2 < y || tileY1 > y + wh || Mathf.Abs(z - t.Zoom) >= 3) dispose.Add(pair.Key);
            }
        }

        foreach (ulong key in dispose) tiles.Remove(key);

        UpdateElevationRange();
    }

    /// <summary>
    /// Cache elevation tile.
    /// </summary>
    /// <param name="tile">Elevation tile.</param>
    /// <param name="data">Data of elevations.</param>
    protected void SaveTileToCache(ElevationTile tile, short[,] data)
    {
        if (!cacheElevations) return;

        // Each sample takes two bytes, low byte first, with rows ordered by y.
        // TryLoadTileFromCache reads the same layout.
        byte[] bytes = new byte[TileWidth * TileHeight * 2];
        int c = 0;

        for (int y = 0; y < TileHeight; y++)
        {
            for (int x = 0; x < TileWidth; x++)
            {
                short t = data[x, y];
                bytes[c++] = (byte)(t & 0xFF);
                bytes[c++] = (byte)(t >> 8);
            }
        }

        OnlineMapsCache.Add(tile.BuildTileCacheKey(CacheKeyPrefix), bytes);
    }

    /// <summary>
    /// Set elevation data for the tile.
    /// </summary>
    /// <param name="tile">Elevation tile.</param>
    /// <param name="data">Data of elevations.</param>
    protected void ApplyTileElevations(ElevationTile tile, short[,] data)
    {
        // The array is stored by reference, not copied.
        tile.Elevations = data;

        // data must be at least TileWidth by TileHeight.
        short min = short.MaxValue;
        short max = short.MinValue;
        for (int y = 0; y < TileHeight; y++)
        {
            for (int x = 0; x < TileWidth; x++)
            {
                short t = data[x, y];
                if (t < min) min = t;
                if (t > max) max = t;
            }
        }

        tile.MinElevation = min;
        tile.MaxElevation = max;

        tile.IsLoaded = true;
        // The next late update recalculates the area's minimum and maximum.
        rangeDirty = true;

        CheckAllTilesLoaded();
        this.map.Redraw();
    }

    /// <summary>
    /// Start is called on the frame when a script is enabled just before any of the Update methods are called the first time.
    /// </summary>
    protected override void Start()
    {
        // OnDestroy removes these subscriptions.
        map.OnChangePosition += CheckRedraw;
        map.OnChangeZoom += OnChangeZoom;
        map.OnLateUpdateBefore += OnLateUpdateBefore;
    }

    /// <summary>
    /// Try get elevation tile from cache.
    /// </summary>
    /// <param name="tile">Elevation tile.</param>
    /// <returns>True if tile is already cached.</returns>
    protected bool TryLoadTileFromCache(ElevationTile tile)
    {
        if (!cacheElevations) return false;

        byte[] bytes = OnlineMapsCache.Get(tile.BuildTileCacheKey(CacheKeyPrefix));
        // A cached entry of the wrong size, for example after a tile size change, counts as a
        // miss.
        if (bytes == null || bytes.Length != TileWidth * TileHeight * 2) return false;

        short[,] data = new short[TileWidth, TileHeight];
        int c = 0;

        for (int y = 0; y < TileHeight; y++)
        {
            for (int x = 0; x < TileWidth; x++)
            {
                // Casting to short restores the sign. Bytes 0x18 and 0xFC give 0xFC18, which is
                // -1000.
                data[x, y] = (short)((bytes[c + 1] << 8) + bytes[c]);
                c += 2;
            }
        }

        ApplyTileElevations(tile, data);
        if (OnElevationUpdated != null) OnElevationUpdated();

        return true;
    }

    /// <summary>
    /// Method calculate minimal and maximal values of elevation in the current map area.
    /// </summary>
    protected override void UpdateElevationRange()
    {
        rangeDirty = false;

        double left, top, right, bottom;
        map.GetTileCorners(out left, out top, out right, out bottom);

        // If no loaded tile overlaps the view, these remain at the short extremes.
        minValue = short.MaxValue;
        maxValue = short.MinValue;

        int x1 = (int)left;
        int y1 = (int)top;
        int x2 = (int)right;
        int y2 = (int)bottom;

        foreach (KeyValuePair<ulong, ElevationTile> pair in tiles)
        {
            ElevationTile tile = pair.Value;
            if (!tile.IsLoaded) continue;
            int wh = 1 << map.zoom - tile.Zoom;
            int tx = tile.TileX * wh;
            int ty = tile.TileY * wh;

            // The overlap is tested in map-zoom tile units, and touching edges count as
            // overlapping.
            if (x2 < tx || x1 > tx + wh || y2 < ty || y1 > ty + wh) continue;
            if (tile.MinElevation < minValue) minValue = tile.MinElevation;
            if (tile.MaxElevation > maxValue) maxValue = tile.MaxElevation;
        }
    }
}
