using System;
using UnityEngine;

public class MarkerRefresher3D
    : ElevationManagerBinding
{
    private OnlineMapsControlBase3D control;

    /// <summary>
    /// Subscribes UpdateMarkers to the control's 3D marker update event, so Reset must run to
    /// detach it.
    /// </summary>
    public MarkerRefresher3D(OnlineMapsControlBase3D control)
    {
        this.control = control;
        Map = control.map;
        control.OnUpdate3DMarkers += UpdateMarkers;
    }

    /// <summary>
    /// Unsubscribing before clearing control stops the event from calling UpdateMarkers on a null
    /// control.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        control.OnUpdate3DMarkers -= UpdateMarkers;
        control = null;
    }

    private void UpdateMarkers()
    {
        OnlineMapsMarker3DManager manager = control.marker3DManager;
        if (manager == null || !manager.enabled)
        {
            return;
        }

        if (control.cl == null)
        {
            return;
        }

        int zoom = Map.zoom;

        // The corners are converted to tile coordinates at the current zoom, so both corners share
        // one coordinate space.
        Map.GetCorners(out var topLeftLng, out var topLeftLat, out var bottomRightLng, out var bottomRightLat);
        Map.projection.CoordinatesToTile(topLeftLng, topLeftLat, zoom, out double topLeftX, out double topLeftY);
        Map.projection.CoordinatesToTile(bottomRightLng, bottomRightLat, zoom, out double bottomRightX, out double bottomRightY);

        // Tiles per axis at this zoom; for example, zoom 3 gives 8.
        long maxTile = 1 << zoom;
        // When the pending view is exactly one world wide (8 × 256 = 2048 at zoom 3) and the
        // corners lie under 180 degrees apart, one corner moves a full turn, 360 degrees and
        // maxTile tiles together.
        if (Map.buffer.PendingView.Width == maxTile * 256 && Math.Abs(topLeftLng - bottomRightLng) < 180)
        {
            if (topLeftLng < 0)
            {
                bottomRightLng += 360;
                bottomRightX += maxTile;
            }
            else
            {
                topLeftLng -= 360;
                topLeftX -= maxTile;
            }
        }

        UnityEngine.Bounds bounds = control.meshFilter.sharedMesh.bounds;
        float bestYScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(topLeftLng, topLeftLat, bottomRightLng, bottomRightLat);

        for (int l = manager.Count - 1; l >= 0; l--)
        {
            OnlineMapsMarker3D marker = manager[l];
            // Markers without a manager are given this one before drawing.
            if (marker.manager == null)
            {
                marker.manager = manager;
            }

            marker.DrawInSceneOfMap(bounds, topLeftLng, topLeftLat, bottomRightLng, bottomRightLat, zoom, topLeftX, topLeftY, bottomRightX, bottomRightY, bestYScale);
        }
    }
}
