// The renderer's and its render state's members under the names their callers use.
using System.Collections.Generic;
using UnityEngine;

public partial class MapTileRenderer
{
    /// <summary>
    /// Returns PendingView, the state the pass in progress is filling. It is not currentState,
    /// which holds the last finished pass.
    /// </summary>
    public RenderState renderState { get { return PendingView; } }
    public int zoom { get { return PendingView.ZoomLevel; } }
    /// <summary>
    /// These give the canvas size, which RenderTiles sets from the tile grid. The view size is
    /// PendingView.Width and PendingView.Height.
    /// </summary>
    public int width { get { return Width; } }
    public int height { get { return Height; } }
    public float tileSize { get { return PendingView.TileSize; } }
    /// <summary>
    /// Always anchored at zero and sized to the canvas.
    /// </summary>
    public Rect rect { get { return new Rect(0, 0, Width, Height); } }

    // The renderer's steps under the names its other fragments call them.
    private Rect CopyTileToCanvasFromControl(MapTile tile, int? offsetX) { return CopyTileToCanvas2(tile, offsetX); }
    private Rect CopyControlTile(MapTile tile, int? offsetX) { return CopyTileToCanvas2(tile, offsetX); }
    private Rect DrawTileToCanvas(MapTile tile, int? offsetX) { return CopyTileToCanvas2(tile, offsetX); }
    private Rect CopyMapTile(MapTile tile, int? offsetX) { return CopyTileToCanvas2(tile, offsetX); }
    private Rect CopyCoarseTile(MapTile tile) { return CopyTileToCanvas2(tile); }
    private bool CopyTilePixelsFallback(MapTile tile, int x, int y, int size, int sx, int sy) { return CopyTilePixelsFromAncestor(tile, x, y, size, sx, sy); }
    private bool CopyParentPixels(MapTile tile, int x, int y, int size, int sx, int sy) { return TryCopyFromAncestor(tile, x, y, size, sx, sy); }
    private bool CopyParentPixelsLocked(MapTile tile, int x, int y, int size, int sx, int sy) { return TryCopyFromAncestor(tile, x, y, size, sx, sy); }
    private void AddVisibleTileAt(int zoom, OnlineMapsVector2i origin, int maxY, List<MapTile> tiles, int y, int tileX) { RequestTileAtLevel(zoom, origin, maxY, tiles, y, tileX); }
    private void OnChildTileReady(MapTile2 tile) { OnTileReady(tile); }
    private void RefreshView() { ComputeViewOffset(); }
    private void UpdateOffset() { UpdatePixelOffset(); }
    private void RecalculateOffsetDirect() { UpdatePixelOffset(); }
    private void UpdateOutputPixels() { CopyPixelsToOutput(); }
    private void CopyCanvasToOutput() { CopyPixelsToOutput(); }
    private void RebuildMapTiles() { RenderTiles(); }
    private void RebuildMapTilesLocked() { RenderTiles(); }

    public void ApplyTile(MapTile tile) { EnqueueTile(tile); }
    public void ApplyTexture(MapTile tile) { EnqueueTile(tile); }
    /// <summary>
    /// Low and Alt share BlendPixel3. Only Mid and High reach BlendPixel4 and BlendPixel5.
    /// </summary>
    public void BlendPixelAlt(Color color, OnlineMapsVector2i position, int y, int x) { BlendPixel3(color, position, y, x); }
    public void BlendPixelAlphaLow(Color color, OnlineMapsVector2i position, int y, int x) { BlendPixel3(color, position, y, x); }
    public void BlendPixelAlphaMid(Color color, OnlineMapsVector2i position, int y, int x) { BlendPixel4(color, position, y, x); }
    public void BlendPixelAlphaHigh(Color color, OnlineMapsVector2i position, int y, int x) { BlendPixel5(color, position, y, x); }

    public partial struct RenderState
    {
        public int width { get { return Width; } }
        public int height { get { return Height; } }
        public int zoom { get { return ZoomLevel; } }
        public int IntZoom { get { return ZoomLevel; } }
        public float zoomFactor { get { return ZoomScale; } }
        public float ZoomFactor { get { return ZoomScale; } }
        public Rect rect { get { return new Rect(0, 0, Width, Height); } }

        public int Zoom { get { return ZoomLevel; } }
        /// <summary>
        /// TileX and TileY return Longitude and Latitude unchanged.
        /// </summary>
        public double TileX { get { return Longitude; } }
        public double TileY { get { return Latitude; } }
        /// <summary>
        /// Scaled by ZoomScale. With SetZoomLevel, a fraction of 0.5 gives 0.75 of
        /// GeoUtils.TileSize.
        /// </summary>
        public float TileSize { get { return GeoUtils.TileSize * ZoomScale; } }
        public float zoomScale { get { return ZoomScale; } }
        /// <summary>
        /// Every zoom setter here goes through SetZoomLevel, which keeps ZoomLevel, ZoomFraction
        /// and ZoomScale in step. Assigning those fields directly would not.
        /// </summary>
        public float FloatZoom { get { return GetZoom(); } set { SetZoomLevel(value); } }

        public float GetFloatZoom() { return GetZoom(); }
        public float ReadFloatZoom() { return GetZoom(); }
        public float GetZoomFactor() { return ZoomScale; }
        public void SetFloatZoom(float value) { SetZoomLevel(value); }
        public void UpdateFloatZoom(float value) { SetZoomLevel(value); }
        public void SetZoom(float value) { SetZoomLevel(value); }
        public void ApplyZoom(float value) { SetZoomLevel(value); }
        public void ApplyZoomAlt(float value) { SetZoomLevel(value); }
        public void ApplyFloatZoom(float value) { SetZoomLevel(value); }
    }
}
