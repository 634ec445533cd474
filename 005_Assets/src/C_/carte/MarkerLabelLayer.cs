/*
 * Unhooks the layer from its map control, and draws the map control's markers after filtering them
 * through a visibility check on a per-call context. Their draw order comes from MarkerFilter when
 * set, otherwise a descending sort using MarkerDepthComparer.
 */
using System.Linq;
using UnityEngine;

public partial class MarkerLabelLayer : NearestMarkerSelector
{
    public virtual void Detach()
    {
        base.Reset();
        // Unsubscribing before clearing mapControl stops the event from calling into a detached
        // layer.
        mapControl.OnDrawMarkers -= DrawMarkersVertical;
        mapControl = null;
        MarkerFilter = null;
    }
    void DrawVisibleMarkersTiled()
    {
        DrawContext context = new DrawContext();
        if (mapControl.markerManager == null) return;
        float tileSize = 256;
        OnlineMapsVector2i bufferPosition = Map.buffer.OriginTile;
        OnlineMapsVector2i frontBufferPosition = Map.buffer.PixelOffset;
        context.bufferZoom = Map.buffer.PendingView.ZoomLevel;
        double startLng, startLat;
        // Pixel offsets divided by the 256-pixel tile size become fractional tile coordinates,
        // e.g. an offset of 128 adds half a tile.
        Map.projection.TileToCoordinates(bufferPosition.x + frontBufferPosition.x / tileSize, bufferPosition.y + frontBufferPosition.y / tileSize, context.bufferZoom, out startLng, out startLat);
        double endLng, endLat;
        Map.projection.TileToCoordinates(bufferPosition.x + (frontBufferPosition.x + Map.buffer.PendingView.Width) / tileSize, bufferPosition.y + (frontBufferPosition.y + Map.height) / tileSize, context.bufferZoom, out endLng, out endLat);
        // Across the antimeridian the end longitude falls below the start; adding 360 keeps the
        // range increasing, e.g. 170..-170 becomes 170..190.
        if (endLng < startLng) endLng += 360;
        var visibleMarkers = mapControl.markerManager.Where(context.IsVisibleAtZoom);
        var orderedMarkers = MarkerFilter == null ? visibleMarkers.OrderByDescending(MarkerSortHelper.SharedInstance.ToMarkerBase, new MarkerDepthComparer()) : MarkerFilter(visibleMarkers);
        foreach (var marker in orderedMarkers) DrawMarkerLayerColors(marker, bufferPosition, context.bufferZoom, frontBufferPosition, startLng, startLat, endLng, endLat);
    }
}
