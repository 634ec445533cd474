/*
 * Computes the geographic bounds of the pending view and gathers or requests the tiles that cover
 * it, wrapping columns around the antimeridian. Each tile is composited into CanvasPixels at a
 * 256-pixel slot measured from OriginTile. When a tile is not loaded yet, pixels are upscaled from
 * its nearest loaded ancestor instead. ResampleOutputPixels then turns the canvas into
 * OutputPixels using ZoomScale and PixelOffset. Tiles can be queued into pendingTiles under a
 * lock, and the flush methods later raise completion on each of them unless abortRequested is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class MapTileRenderer {
    /// <summary>
    /// Converts the view centre to fractional tile coordinates and moves half the view's tile count
    /// each way, scaled by ZoomScale. It then converts both corners back to coordinates. Example:
    /// Width 1024 gives countX 4, so with centre tile x 10.5 and scale 1 the corners land at 8.5
    /// and 12.5.
    /// </summary>
    public void GetWrappedBoundsMercator(out double _nw_lng, out double _nw_lat, out double _se_lng, out double _se_lat) {
        // Integer division drops partial tiles, so a width of 1000 counts as 3 tiles.
        int countX = PendingView.Width / 256;
        int countY = PendingView.Height / 256;

        Map.GetProjection().CoordinatesToTile(PendingView.Longitude, PendingView.Latitude, PendingView.ZoomLevel, out _nw_lng, out _nw_lat);
        float scale = PendingView.ZoomScale;

        // The south-east corner lies at larger tile numbers, so it is reached by adding the
        // half-extent before the north-west corner is overwritten.
        _se_lng = _nw_lng + countX / 2f * scale;
        _se_lat = _nw_lat + countY / 2f * scale;

        _nw_lng = _nw_lng - countX / 2f * scale;
        _nw_lat = _nw_lat - countY / 2f * scale;

        Map.GetActiveProjection().TileToCoordinates(_nw_lng, _nw_lat, PendingView.ZoomLevel, out _nw_lng, out _nw_lat);
        Map.GetActiveProjection().TileToCoordinates(_se_lng, _se_lat, PendingView.ZoomLevel, out _se_lng, out _se_lat);

        // When the view is exactly one world wide at scale 1, the corners are replaced so the
        // longitude span covers the whole globe. Shifting a long keeps 2^zoom * 256 from
        // overflowing int. Example: zoom 2, width 1024, longitude 30 gives nw -149.999 and se
        // -150.001.
        if ((1L << PendingView.ZoomLevel) * 256L == PendingView.Width && Math.Abs(scale - 1) < float.Epsilon) {
            double centerLng = PendingView.Longitude + 180;
            _nw_lng = centerLng + 0.001;
            if (_nw_lng > 180) _nw_lng -= 360;
            _se_lng = centerLng - 0.001;
            if (_se_lng > 180) _se_lng -= 360;
        }
    }
    /// <summary>
    /// Performs the same steps as GetWrappedBoundsMercator, but both conversions go through
    /// Map.projection.
    /// </summary>
    public void GetWrappedBoundsFlat(out double _nw_lng, out double _nw_lat, out double _se_lng, out double _se_lat) {
        int countX = PendingView.Width / 256;
        int countY = PendingView.Height / 256;

        Map.projection.CoordinatesToTile(PendingView.Longitude, PendingView.Latitude, PendingView.ZoomLevel, out _nw_lng, out _nw_lat);
        float scale = PendingView.ZoomScale;

        _se_lng = _nw_lng + countX / 2f * scale;
        _se_lat = _nw_lat + countY / 2f * scale;

        _nw_lng = _nw_lng - countX / 2f * scale;
        _nw_lat = _nw_lat - countY / 2f * scale;

        Map.projection.TileToCoordinates(_nw_lng, _nw_lat, PendingView.ZoomLevel, out _nw_lng, out _nw_lat);
        Map.projection.TileToCoordinates(_se_lng, _se_lat, PendingView.ZoomLevel, out _se_lng, out _se_lat);

        if ((1L << PendingView.ZoomLevel) * 256L == PendingView.Width && Math.Abs(scale - 1) < float.Epsilon)
        {
            double centerLng = PendingView.Longitude + 180;
            _nw_lng = centerLng + 0.001;
            if (_nw_lng > 180) _nw_lng -= 360;
            _se_lng = centerLng - 0.001;
            if (_se_lng > 180) _se_lng -= 360;
        }
    }
    /// <summary>
    /// Walks a countX by countY grid starting at origin and passes each cell to AddTileAt. The
    /// world width maxX is taken from PendingView.ZoomLevel, not from the zoom argument.
    /// </summary>
    private void GatherTileRegionWrapped(int zoom, int countX, OnlineMapsVector2i origin, int countY, int maxY, List<MapTile> tiles) {
        // The % 31 keeps the shift inside int range.
        var maxX = 1 << (PendingView.ZoomLevel % 31);

        for (int x = 0; x < countX; x++) {
            int tileX = x + origin.x;
            // Wraps by a single world width only. Example: maxX 4, origin.x -1 and countX 3 give
            // columns 3, 0, 1.
            if (tileX < 0) {
                tileX = tileX + maxX;
            } else if (tileX >= maxX) {
                tileX = tileX - maxX;
            }
            // Rows are not wrapped here, so the per-cell method decides what to do with rows
            // outside the map.
            for (int y = 0; y < countY; y++) {
                AddTileAt(zoom, origin, maxY, tiles, y, tileX);
            }
        }
    }
    /// <summary>
    /// Uses the same wrapped grid walk as GatherTileRegionWrapped, but each cell goes to
    /// AddVisibleTileAt.
    /// </summary>
    private void GatherTileRegionWrappedForward(int zoom, int countX, OnlineMapsVector2i origin, int countY, int maxY, List<MapTile> tiles) {
        var maxX = 1 << (PendingView.ZoomLevel % 31);

        for (int x = 0; x < countX; x++) {
            int tileX = x + origin.x;
            if (tileX < 0) {
                tileX = tileX + maxX;
            } else if (tileX >= maxX) {
                tileX = tileX - maxX;
            }
            for (int y = 0; y < countY; y++) {
                AddVisibleTileAt(zoom, origin, maxY, tiles, y, tileX);
            }
        }
    }
    /// <summary>
    /// Uses the same wrapped grid walk, but each cell goes to RequestTileAtLevel.
    /// </summary>
    private void GatherTileRegionWrappedBackward(int zoom, int countX, OnlineMapsVector2i origin, int countY, int maxY, List<MapTile> tiles) {
        var maxX = 1 << (PendingView.ZoomLevel % 31);
        for (int x = 0; x < countX; x++) {
            int tileX = x + origin.x;
            if (tileX < 0) {
                tileX = tileX + maxX;
            } else if (tileX >= maxX) {
                tileX = tileX - maxX;
            }
            for (int y = 0; y < countY; y++) {
                RequestTileAtLevel(zoom, origin, maxY, tiles, y, tileX);
            }
        }
    }
    /// <summary>
    /// Uses the same wrapped grid walk, but each cell goes to RequestTileAt, which looks the tile
    /// up or creates it.
    /// </summary>
    private void RequestTileRegionWrapped(int zoom, int countX, OnlineMapsVector2i origin, int countY, int maxY, List<MapTile> tiles) {
        var maxX = 1 << (PendingView.ZoomLevel % 31);

        for (int x = 0; x < countX; x++) {
            int tileX = x + origin.x;
            if (tileX < 0) {
                tileX = tileX + maxX;
            } else if (tileX >= maxX) {
                tileX = tileX - maxX;
            }
            for (int y = 0; y < countY; y++) {
                RequestTileAt(zoom, origin, maxY, tiles, y, tileX);
            }
        }
    }
    /// <summary>
    /// Fills a 256-pixel canvas block at px, py by upscaling a size-by-size region at sx, sy from
    /// the nearest loaded, attached ancestor. It returns false only when that ancestor's pixel
    /// array is not 256*256.
    /// </summary>
    private bool BlitParentTile(MapTile tile, int px, int py, int size, int sx, int sy) {
        var parent = tile.Parent;

        // With no ancestor left, nothing is drawn but true is still returned.
        if (parent == null) return true;

        // Climbs one level, halving the sampled size and mapping sx, sy into the parent's
        // quadrant. Example: a tile whose parent has X 2 and sx 128 becomes sx 64 + 0 = 64 at size
        // 128.
        if (parent.State != LoadState2.loaded || !parent.IsAttached) {
            sx = sx / 2 + parent.X % 2 * 128;
            sy = sy / 2 + parent.Y % 2 * 128;
            return BlitParentTile(parent, px, py, size / 2, sx, sy);
        }

        // The parent is assumed to be a MapTile2 here.
        var colors = (parent as MapTile2).GetPixels();
        // A size of 64 gives scale 4, so each source pixel becomes a 4x4 block and 64x64 pixels
        // fill 256x256.
        var scale = 256 / size;

        if (colors.Length != 256 * 256) return false;
        // Source rows are walked downward from startRow while target rows go upward from py.
        var startRow = 256 - sy - 256 / size;

        // Locking the pixel array serialises this read with any other code that locks the same
        // array.
        lock (colors) {
            // This is a fast path for one level of upscaling: each source pixel is written to a
            // 2x2 block covering this row and the row above.
            if (size == 128) {
                for (int y = 0; y < 128; y++) {
                    int sourceIndex = (startRow - y) * 256 + sx;
                    int targetIndex = (y * 2 + py) * Width + px;
                    for (int x = 0; x < 128; x++) {
                        var color = colors[sourceIndex + x];
                        CanvasPixels[targetIndex] = color;
                        CanvasPixels[targetIndex + Width] = color;
                        CanvasPixels[++targetIndex] = color;
                        CanvasPixels[targetIndex + Width] = color;
                        targetIndex += 1;
                    }
                }
            } else {
                // This is the general case: each source pixel fills a scale-by-scale square.
                for (int y = 0; y < size; y++) {
                    int sourceIndex = (startRow - y) * 256 + sx;
                    int targetY = y * scale + py;
                    for (int x = 0; x < size; x++) {
                        var color = colors[sourceIndex + x];
                        int targetX = x * scale + px;
                        for (int row = targetY; row < targetY + scale; row++) {
                            int rowStart = row * Width + targetX;
                            for (int i = rowStart; i < rowStart + scale; i++) CanvasPixels[i] = color;
                        }
                    }
                }
            }
        }

        return true;
    }
    /// <summary>
    /// Copies one tile's 256x256 pixels into CanvasPixels at its slot relative to OriginTile. It
    /// returns the canvas rectangle it covered, an empty Rect when the result is not a texture, or
    /// a 1x1 Rect when the tile is off-canvas.
    /// </summary>
    private Rect CopyTileToCanvas2(MapTile tile, int? offsetX = null) {
        if (!Map.control.resultIsTexture) return new Rect();
        int sourceIndex = 0;

        // px and py start as tile offsets and become pixel offsets only after the multiplications
        // below.
        int px = tile.X - OriginTile.x;
        int py = tile.Y - OriginTile.y;

        int maxX = 1 << (tile.Zoom % 31);
        if (px < 0) px += maxX;
        else if (px >= maxX) px -= maxX;

        // In the one-world-wide view with no explicit offset, the tile is also handed to
        // CopyTileToCanvasFromControl before the normal copy.
        if (PendingView.Width == maxX * 256 && px < 256 && !offsetX.HasValue) CopyTileToCanvasFromControl(tile, maxX);
        // offsetX is added in tile units, before scaling, so an offset of 1 moves the tile by 256
        // pixels.
        if (offsetX != null) px += offsetX.Value;

        px *= 256;
        py *= 256;

        if (px + 256 < 0 || py + 256 < 0 || px > Width || py > Height) return new Rect(0, 0, 1, 1);

        // An unloaded or detached tile is drawn from an ancestor. Its own quadrant inside the
        // parent is chosen by X and Y parity.
        if (!tile.IsAttached || tile.State != LoadState2.loaded) {
            int sx = tile.X % 2 * 128;
            int sy = tile.Y % 2 * 128;
            if (CopyTilePixelsFromAncestor(tile, px, py, 256, sx, sy))
                return new Rect(px, py, 256, 256);
        }

        var colors = (tile as MapTile2).GetPixels();

        // Canvas rows run from py + 255 down to py while the source advances 256 per row, so
        // source row 0 lands on the highest canvas row.
        lock (colors) {
            var total = Width * Height;
            for (int y = py + 256 - 1; y >= py; y--) {
                int targetIndex = y * Width + px;
                // Only rows that overlap the canvas index range are copied, and sourceIndex
                // advances only for those rows.
                if (targetIndex + 256 >= 0 && targetIndex < total) {
                    int length = 256;
                    // A row that starts before index 0 is shortened by the overhang and copied
                    // from index 0.
                    if (targetIndex < 0) {
                        length = length + targetIndex;
                        targetIndex = 0;
                    } else if (targetIndex + 256 > total) {
                        length = length - (total - (targetIndex + 256));
                        targetIndex = total - 256 - 1;
                    }
                    // Any exception from Array.Copy is discarded, and the loop moves on to the
                    // next row.
                    try {
                        Array.Copy(colors, sourceIndex, CanvasPixels, targetIndex, length);
                    } catch { }
                    sourceIndex += 256;
                }
            }
            return new Rect(px, py, 256, 256);
        }
    }
    /// <summary>
    /// Load callback that redraws only tiles at the current view zoom, so tiles from an earlier
    /// zoom are ignored.
    /// </summary>
    private void OnTileLoadedRedraw(MapTile2 tile) {
        if (tile.Zoom == PendingView.ZoomLevel) BlitTileToCanvas(tile, null);
    }
    /// <summary>
    /// Same zoom filter as OnTileLoadedRedraw, but it redraws through CopyTileToCanvas2.
    /// </summary>
    private void OnTileReadyRedraw(MapTile2 tile) {
        if (tile.Zoom == PendingView.ZoomLevel) CopyTileToCanvas2(tile, null);
    }
    /// <summary>
    /// Performs the same steps as GetWrappedBoundsMercator, including the whole-world case.
    /// </summary>
    public void GetWrappedBoundsGlobe(out double _nw_lng, out double _nw_lat, out double _se_lng, out double _se_lat) {
        int countX = PendingView.Width / 256;
        int countY = PendingView.Height / 256;

        Map.projection.CoordinatesToTile(PendingView.Longitude, PendingView.Latitude, PendingView.ZoomLevel, out _nw_lng, out _nw_lat);
        float scale = PendingView.ZoomScale;

        _se_lng = _nw_lng + countX / 2f * scale;
        _se_lat = _nw_lat + countY / 2f * scale;

        _nw_lng = _nw_lng - countX / 2f * scale;
        _nw_lat = _nw_lat - countY / 2f * scale;

        Map.GetProjection().TileToCoordinates(_nw_lng, _nw_lat, PendingView.ZoomLevel, out _nw_lng, out _nw_lat);
        Map.projection.TileToCoordinates(_se_lng, _se_lat, PendingView.ZoomLevel, out _se_lng, out _se_lat);

        if ((1L << PendingView.ZoomLevel) * 256L == PendingView.Width && Math.Abs(scale - 1) < float.Epsilon) {
            double centerLng = PendingView.Longitude + 180;
            _nw_lng = centerLng + 0.001;
            if (_nw_lng > 180) _nw_lng -= 360;
            _se_lng = centerLng - 0.001;
            if (_se_lng > 180) _se_lng -= 360;
        }
    }
    /// <summary>
    /// Mirrors CopyTileToCanvas2. It uses BlitTileToCanvas for the one-world-wide case,
    /// BlitTileLocked for the ancestor fallback, and GetFallbackPixels as the source.
    /// </summary>
    private Rect CopyTileToCanvasCached(MapTile tile, int? offsetX = null) {
        if (!Map.GetControl().resultIsTexture) return new Rect();
        int sourceIndex = 0;

        int px = tile.X - OriginTile.x;
        int py = tile.Y - OriginTile.y;

        int maxX = 1 << (tile.Zoom % 31);
        if (px < 0) px += maxX;
        else if (px >= maxX) px -= maxX;

        if (PendingView.Width == maxX * 256 && px < 256 && !offsetX.HasValue) BlitTileToCanvas(tile, maxX);
        if (offsetX != null) px += offsetX.Value;

        px *= 256;
        py *= 256;

        if (px + 256 < 0 || py + 256 < 0 || px > Width || py > Height) return new Rect(0, 0, 1, 1);

        if (!tile.IsAttached || tile.State != LoadState2.loaded) {
            int sx = tile.X % 2 * 128;
            int sy = tile.Y % 2 * 128;
            if (BlitTileLocked(tile, px, py, 256, sx, sy))
                return new Rect(px, py, 256, 256);
        }

        var colors = (tile as MapTile2).GetFallbackPixels();

        lock (colors) {
            var total = Width * Height;
            for (int y = py + 256 - 1; y >= py; y--) {
                int targetIndex = y * Width + px;
                if (targetIndex + 256 >= 0 && targetIndex < total) {
                    int length = 256;
                    if (targetIndex < 0) {
                        length = length + targetIndex;
                        targetIndex = 0;
                    } else if (targetIndex + 256 > total) {
                        length = length - (total - (targetIndex + 256));
                        targetIndex = total - 256 - 1;
                    }
                    try {
                        Array.Copy(colors, sourceIndex, CanvasPixels, targetIndex, length);
                    } catch { }
                    sourceIndex += 256;
                }
            }
            return new Rect(px, py, 256, 256);
        }
    }
    /// <summary>
    /// Alpha-blends one colour into OutputPixels at position plus (x, y), measuring y from the
    /// bottom row.
    /// </summary>
    public void BlendPixel3(Color color, OnlineMapsVector2i position, int y, int x) {
        // Pixels with alpha below 0.001 leave the output untouched.
        if (Math.Abs(color.a) < 0.001f) return;
        // Example: Height 512, position.y 10 and y 2 address output row 500.
        int index = (PendingView.Height - position.y - y) * PendingView.Width + position.x + x;
        // Partially transparent colours are mixed over the existing pixel. Example: alpha 0.25,
        // background red 0.8 and colour red 0 give 0.6. Colours with alpha of 0.999 or more simply
        // overwrite the pixel.
        if (color.a < 0.999f) {
            float alpha = color.a;
            Color background = OutputPixels[index];
            color.a = 1;
            color.r = Mathf.Lerp(background.r, color.r, alpha);
            color.g = Mathf.Lerp(background.g, color.g, alpha);
            color.b = Mathf.Lerp(background.b, color.b, alpha);
        }
        OutputPixels[index] = color;
    }
    /// <summary>
    /// Lazily creates the queue and adds the tile under a lock on the list. EnqueueTileSynced does
    /// the same.
    /// </summary>
    public void EnqueueTile(MapTile tile) {
        if (pendingTiles == null) pendingTiles = new List<MapTile>();
        lock (pendingTiles) pendingTiles.Add(tile);
    }
    public void EnqueueTileSynced(MapTile tile) {
        if (pendingTiles == null) pendingTiles = new List<MapTile>();
        lock (pendingTiles) pendingTiles.Add(tile);
    }
    /// <summary>
    /// Raises completion for every queued tile that is not scheduled, then clears the queue while
    /// still holding the lock.
    /// </summary>
    private void FlushPendingTiles() {
        if (pendingTiles == null || pendingTiles.Count == 0) return;

        lock (pendingTiles) {
            foreach (var pendingTile in pendingTiles) {
                // On abort the method returns before Clear, so every entry, including those
                // already raised, stays queued.
                if (abortRequested) return;
                if (pendingTile.State != LoadState2.scheduled) {
                    var tile = pendingTile as MapTile2;
                    // Waits through up to 539 SleepThread(1) calls while the tile's fallback pixel
                    // array has fewer than 4 entries.
                    for (int i = 540; tile.GetFallbackPixels().Length < 4 && i > 1; i--) MapGeometry.SleepThread(1);
                    tile.RaiseCompleted();
                }
            }
            if (pendingTiles.Count > 0) pendingTiles.Clear();
        }
    }
    /// <summary>
    /// Uses the same wrapped grid walk as GatherTileRegionWrappedForward, also through
    /// AddVisibleTileAt.
    /// </summary>
    private void GatherTileRegionWrappedAll(int zoom, int countX, OnlineMapsVector2i origin, int countY, int maxY, List<MapTile> tiles) {
        var maxX = 1 << (PendingView.ZoomLevel % 31);

        for (int x = 0; x < countX; x++) {
            int tileX = x + origin.x;
            if (tileX < 0) {
                tileX = tileX + maxX;
            } else if (tileX >= maxX) {
                tileX = tileX - maxX;
            }
            for (int y = 0; y < countY; y++) {
                AddVisibleTileAt(zoom, origin, maxY, tiles, y, tileX);
            }
        }
    }
    /// <summary>
    /// Finds or creates the parent of a tile at the given zoom, records it in parentTiles, marks it
    /// visible and links it.
    /// </summary>
    private void ResolveParentTile(int zoom, MapTile tile, List<MapTile> parentTiles) {
        // Example: tile (5, 3) has parent (2, 1).
        int parentX = tile.X / 2;
        int parentY = tile.Y / 2;

        MapTile parent;
        if (!Map.tileManager.GetTile(zoom, parentX, parentY, out parent)) {
            parent = Map.control.CreateTile(parentX, parentY, zoom, true);
            // Only a newly created parent gets the UpdateTileRect load callback.
            if (parent as MapTile2 != null) (parent as MapTile2).LoadCompleted = UpdateTileRect;
        }
        parentTiles.Add(parent);
        parent.IsVisible = true;

        tile.SetParent(parent);
    }
    /// <summary>
    /// Looks up or creates the tile at (tileX, origin.y + y) and adds it to tiles as visible. Rows
    /// outside 0..maxY-1 are skipped, since there is no vertical wrap.
    /// </summary>
    private void RequestTileAt(int zoom, OnlineMapsVector2i origin, int maxY, List<MapTile> tiles, int y, int tileX) {
        int tileY = y + origin.y;
        if (tileY < 0 || tileY >= maxY) return;

        MapTile tile;
        if (!Map.tileManager.GetTile(zoom, tileX, tileY, out tile)) {
            MapTile parent = null;
            // When the tile lies more than countParentLevels below the view zoom, an existing
            // parent one level up is hidden and used as the new tile's parent. Otherwise the
            // parent stays null.
            if (PendingView.ZoomLevel - zoom > Map.countParentLevels) {
                int parentX = tileX / 2;
                int parentY = tileY / 2;

                if (Map.tileManager.GetTile(zoom - 1, parentX, parentY, out parent)) parent.IsVisible = false;
            }

            // Only newly created tiles get a parent and the redraw callback, so existing tiles
            // keep theirs.
            tile = Map.GetControl().CreateTile(tileX, tileY, zoom, false);
            tile.Parent = parent;
            if (tile as MapTile2 != null) (tile as MapTile2).LoadCompleted = OnTileLoadedRedraw;
        }

        tiles.Add(tile);
        tile.IsVisible = true;
    }
    /// <summary>
    /// Returns one parent per input tile, in the same order. Siblings that share a found parent add
    /// the same object more than once.
    /// </summary>
    private List<MapTile> ResolveHalfResTiles(List<MapTile> tiles, int zoom) {
        List<MapTile> parentTiles = new List<MapTile>(tiles.Count);
        for (int i = 0; i < tiles.Count; i++) {
            var tile = tiles[i];
            if (tile.Parent == null) ResolveParentTile(zoom, tile, parentTiles);
            else parentTiles.Add(tile.Parent);
            tile.IsVisible = true;
            tile.Parent.IsVisible = true;
        }
        return parentTiles;
    }
    /// <summary>
    /// Works like ResolveHalfResTiles, but missing parents go through AddCoarseTile.
    /// </summary>
    private List<MapTile> ResolveTileParents(List<MapTile> tiles, int zoom) {
        List<MapTile> parentTiles = new List<MapTile>(tiles.Count);
        for (int i = 0; i < tiles.Count; i++) {
            var tile = tiles[i];
            if (tile.Parent == null) AddCoarseTile(zoom, tile, parentTiles);
            else parentTiles.Add(tile.Parent);
            tile.IsVisible = true;
            tile.Parent.IsVisible = true;
        }
        return parentTiles;
    }
    /// <summary>
    /// Performs the same steps as GetWrappedBoundsMercator, including the whole-world case.
    /// </summary>
    public void GetWrappedBoundsSphere(out double _nw_lng, out double _nw_lat, out double _se_lng, out double _se_lat) {
        int countX = PendingView.Width / 256;
        int countY = PendingView.Height / 256;

        Map.GetActiveProjection().CoordinatesToTile(PendingView.Longitude, PendingView.Latitude, PendingView.ZoomLevel, out _nw_lng, out _nw_lat);
        float scale = PendingView.ZoomScale;

        _se_lng = _nw_lng + countX / 2f * scale;
        _se_lat = _nw_lat + countY / 2f * scale;

        _nw_lng = _nw_lng - countX / 2f * scale;
        _nw_lat = _nw_lat - countY / 2f * scale;

        Map.GetActiveProjection().TileToCoordinates(_nw_lng, _nw_lat, PendingView.ZoomLevel, out _nw_lng, out _nw_lat);
        Map.projection.TileToCoordinates(_se_lng, _se_lat, PendingView.ZoomLevel, out _se_lng, out _se_lat);

        if ((1L << PendingView.ZoomLevel) * 256L == PendingView.Width && Math.Abs(scale - 1) < float.Epsilon) {
            double centerLng = PendingView.Longitude + 180;
            _nw_lng = centerLng + 0.001;
            if (_nw_lng > 180) _nw_lng -= 360;
            _se_lng = centerLng - 0.001;
            if (_se_lng > 180) _se_lng -= 360;
        }
    }
    /// <summary>
    /// Nearest-neighbour resamples CanvasPixels into OutputPixels, starting at PixelOffset and
    /// stepping ZoomScale canvas pixels per output pixel, and writes output rows bottom-up.
    /// </summary>
    private void ResampleOutputPixels() {
        float scale = PendingView.ZoomScale;
        int viewWidth = PendingView.Width;
        int viewHeight = PendingView.Height;
        int total = Height * Width;

        for (int i = 0; i < viewHeight; i++) {
            // Example: scale 0.5 and PixelOffset.y 20 make output row 4 read canvas row 22.
            int sourceRow = (int) (i * scale + PixelOffset.y) * Width;
            // Source rows at or past Height - 1 are skipped, which leaves that output row
            // unchanged.
            if (sourceRow + Width + 1 >= total) continue;
            int targetIndex = (viewHeight - i - 1) * viewWidth;
            // sourceX stays fractional and is truncated per pixel, so scale 0.5 from x 10 reads
            // columns 10, 10, 11, 11.
            float sourceX = PixelOffset.x;
            for (int j = 0; j < viewWidth; j++) {
                OutputPixels[targetIndex++] = CanvasPixels[sourceRow + (int) sourceX];
                sourceX += scale;
            }
        }
    }
    /// <summary>
    /// Works like FlushPendingTiles, but acts only on loaded tiles and waits on GetPixels.
    /// </summary>
    private void ProcessPendingTiles() {
        if (pendingTiles == null || pendingTiles.Count == 0) return;
        lock (pendingTiles) {
            foreach (var pendingTile in pendingTiles) {
                if (abortRequested) return;
                if (pendingTile.State == LoadState2.loaded) {
                    var tile = pendingTile as MapTile2;
                    // Makes at most 48 SleepThread(0) calls while the pixel array has fewer than
                    // 50 entries.
                    for (int i = 49; tile.GetPixels().Length < 50 && i > 1; i--) MapGeometry.SleepThread(0);
                    tile.RaiseCompleted();
                }
            }
            if (pendingTiles.Count > 0) pendingTiles.Clear();
        }
    }
}
