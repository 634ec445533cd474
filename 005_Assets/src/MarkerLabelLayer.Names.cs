// The marker buffer drawer's members under the names its fragments use: the cache of its sort key selector (the
// compiler's lambda cache, which the fragments name MarkerSortHelper), and its drawing steps.
using System;

public partial class MarkerLabelLayer
{
    private sealed partial class MarkerSortHelper
    {
        /// <summary>
        /// Both fields are static, so one instance and one cached key selector are shared by every
        /// MarkerLabelLayer.
        /// </summary>
        public static readonly MarkerSortHelper SharedInstance = new MarkerSortHelper();
        public static Func<OnlineMapsMarker, OnlineMapsMarkerBase> CachedKeySelector;
    }

    /// <summary>
    /// All three drawing steps run DrawVisibleMarkers2.
    /// </summary>
    private void DrawVisibleMarkers3() { DrawVisibleMarkers2(); }
    private void DrawMarkersDefault() { DrawVisibleMarkers2(); }
    private void DrawMarkersAlternate() { DrawVisibleMarkers2(); }

    /// <summary>
    /// Each per-marker name forwards its arguments unchanged to RenderMarkerInBuffer.
    /// RenderMarkerOverlay, used by DrawMarkersSecondary, therefore draws through it as well.
    /// </summary>
    private void DrawMarkerColors(OnlineMapsMarker marker, OnlineMapsVector2i bufferPosition, int zoom, OnlineMapsVector2i frontPosition, double tlx, double tly, double brx, double bry) { RenderMarkerInBuffer(marker, bufferPosition, zoom, frontPosition, tlx, tly, brx, bry); }
    private void DrawMarkerShifted(OnlineMapsMarker marker, OnlineMapsVector2i bufferPosition, int zoom, OnlineMapsVector2i frontPosition, double tlx, double tly, double brx, double bry) { RenderMarkerInBuffer(marker, bufferPosition, zoom, frontPosition, tlx, tly, brx, bry); }
    private void RenderMarkerInverted(OnlineMapsMarker marker, OnlineMapsVector2i bufferPosition, int zoom, OnlineMapsVector2i frontPosition, double tlx, double tly, double brx, double bry) { RenderMarkerInBuffer(marker, bufferPosition, zoom, frontPosition, tlx, tly, brx, bry); }
    private void DrawMarkerLayerOutline(OnlineMapsMarker marker, OnlineMapsVector2i bufferPosition, int zoom, OnlineMapsVector2i frontPosition, double tlx, double tly, double brx, double bry) { RenderMarkerInBuffer(marker, bufferPosition, zoom, frontPosition, tlx, tly, brx, bry); }
    private void RenderMarkerOverlay(OnlineMapsMarker marker, OnlineMapsVector2i bufferPosition, int zoom, OnlineMapsVector2i frontPosition, double tlx, double tly, double brx, double bry) { RenderMarkerInBuffer(marker, bufferPosition, zoom, frontPosition, tlx, tly, brx, bry); }
    private void DrawMarkerDirect(OnlineMapsMarker marker, OnlineMapsVector2i bufferPosition, int zoom, OnlineMapsVector2i frontPosition, double tlx, double tly, double brx, double bry) { RenderMarkerInBuffer(marker, bufferPosition, zoom, frontPosition, tlx, tly, brx, bry); }
}
