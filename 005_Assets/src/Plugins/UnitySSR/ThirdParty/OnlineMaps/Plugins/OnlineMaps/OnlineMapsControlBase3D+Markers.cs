/*
 * Builds batched quad meshes for map markers on a 3D map control and picks markers from screen
 * positions. Build3DMarkers and Build2DMarkers run the same pipeline. They filter the marker
 * manager's visible markers, order them, turn each into a rotated quad lifted by elevation in the
 * control's local space, and group the quads by texture into batches of at most 16250, handing
 * each full or final batch to a mesh-building method. Every quad is also kept in markerQuads with
 * its corners shifted by the control's transform position, and FindMarkerUnderCursor and
 * FindMarkerUnderCursorLoose raycast against the control's collider and search that list.
 * ReleaseResources2 detaches the legacy draw handler and nulls the shared state, so the build
 * methods need DynamicMeshControl set again before they can run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class MarkerMeshLayer2 : MarkerMeshLayer
{
    /// <summary>
    /// Draw markers.
    /// </summary>
    private void Build3DMarkers()
    {
        // The context holds the view corners and zoom filled in below, and its IsVisible method is
        // the filter applied to the marker manager.
        RebuildContext context = new RebuildContext();
        context.Owner = this;
        // Marker objects are created lazily on the first build.
        if (MarkerObjects == null) CreateMarkerObject(0);

        Map.GetCorners(out context.LeftLng, out context.TopLat, out context.RightLng, out context.BottomLat);
        // When the view crosses the antimeridian the right edge is pushed past 180, e.g. left 170
        // and right -170 become 170 and 190.
        if (context.RightLng < context.LeftLng) context.RightLng += 360;
        context.Zoom = Map.buffer.renderState.zoom;
        // Number of tiles across the world at this zoom, e.g. zoom 3 gives 8; used to wrap marker
        // X positions.
        int zoomn = 1 << context.Zoom;

        double dtlx, dtly;
        // Tile coordinates of the view's top-left corner, subtracted from each marker's tile
        // position to get view-relative tiles.
        Map.projection.CoordinatesToTile(context.LeftLng, context.TopLat, context.Zoom, out dtlx, out dtly);

        float yScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(context.LeftLng, context.TopLat, context.RightLng, context.BottomLat);

        // Pixel-to-scene factors; tokenX is negative, so pixel X grows toward negative scene X,
        // e.g. a 1024-unit-wide control rendered at 1024 pixels gives tokenX = -1.
        float tokenX = -DynamicMeshControl.sizeInScene.x / Map.buffer.renderState.width, tokenZ = DynamicMeshControl.sizeInScene.y / Map.buffer.renderState.height;

        // Create list of markers
        if (markerQuads == null) markerQuads = new List<MarkerQuad>(32);
        else
        {
            for (int i = 0; i < markerQuads.Count; i++) markerQuads[i].ClearState14();
            markerQuads.Clear();
        }

        // textures and markerTypes are parallel: markerTypes[i] lists the batch-local quad indices
        // drawn with textures[i], and slot 0 is always the default texture.
        List<Texture> textures = new List<Texture> { DynamicMeshControl.markerManager.defaultTexture };
        List<List<int>> markerTypes = new List<List<int>> { new List<int>() };
        // Both the quad count of the current batch and the local index of the next quad.
        int markersPerMesh = 0;

        // The control's rectangle in local space, from X 0 to -sizeInScene.x and Z 0 to
        // sizeInScene.y, matching the negative tokenX.
        Bounds viewBounds = new Bounds(new Vector3(DynamicMeshControl.sizeInScene.x / -2, 0, DynamicMeshControl.sizeInScene.y / 2), new Vector3(DynamicMeshControl.sizeInScene.x, 0, DynamicMeshControl.sizeInScene.y));

        IEnumerable<OnlineMapsMarker> markers;

        // With the manager disabled the sequence is empty, so the meshes are still cleared and
        // rebuilt with no quads.
        if (DynamicMeshControl.markerManager.enabled) markers = DynamicMeshControl.markerManager.Where(context.IsVisible);
        else markers = new List<OnlineMapsMarker>();

        float[] markerYOffsets = null;
        bool useAltitudeForMarkers = false;
        int altitudeMarkerIndex = 0;

        // A custom comparer replaces the default ordering and also turns off the per-marker height
        // offsets.
        if (MarkerComparer != null) markers = markers.OrderBy(x => x, MarkerComparer);
        else
        {
            markers = markers.OrderBy<OnlineMapsMarker, double>(SortDelegates.Instance.GetColatitude);

            // With a height selector the colatitude order is replaced by an order on the selected
            // altitude; Enumerable.OrderBy is stable, so equal altitudes keep their colatitude
            // order.
            useAltitudeForMarkers = MarkerHeightSelector != null;
            if (useAltitudeForMarkers)
            {
                // Count() enumerates the filtered, sorted query once to size the arrays; the
                // foreach below enumerates it again.
                int markerCount = markers.Count();
                MarkerSortEntry[] altitudeData = new MarkerSortEntry[markerCount];
                foreach (OnlineMapsMarker marker in markers)
                    altitudeData[altitudeMarkerIndex++] = new MarkerSortEntry
                    {
                        Marker = marker,
                        Altitude = MarkerHeightSelector(marker)
                    };

                markerYOffsets = new float[markerCount];
                OnlineMapsMarker[] sorted = new OnlineMapsMarker[markerCount];
                int index = 0;
                foreach (MarkerSortEntry wrapper in altitudeData.OrderBy(x => x.Altitude))
                {
                    sorted[index] = wrapper.Marker;
                    markerYOffsets[index] = wrapper.Altitude;
                    index++;
                    wrapper.ClearMarkerRef24();
                }
                // markers now has the same order as markerYOffsets, so position i in the loop
                // reads offset i.
                markers = sorted;
            }
        }

        if (vertices == null) vertices = new List<Vector3>(64);
        else vertices.Clear();
        Vector3 currentPosition = DynamicMeshControl.transform.position;
        // Existing meshes are emptied so only the batches written in this pass hold geometry.
        foreach (Mesh mesh in MarkerMeshes) mesh.Clear();

        float scale = Map.buffer.renderState.zoomScale;
        Matrix4x4 m = new Matrix4x4();

        int meshIndex = 0;
        bool useAltitude = HasActiveElevationManager;

        // Starts at -1 and is incremented at the top of the loop, before any continue, so it stays
        // equal to the marker's position in the sorted sequence even when a marker is skipped.
        altitudeMarkerIndex = -1;
        foreach (OnlineMapsMarker marker in markers)
        {
            altitudeMarkerIndex++;

            double px, py;
            marker.GetTilePosition(out px, out py);

            // The alignment offset is in texture pixels, so it is scaled with the marker.
            Vector2 offset = OnlineMapsVector2i.ToVector2(marker.GetAlignOffset());
            offset *= marker.scale;

            px -= dtlx;

            // Wraps X into one world width, e.g. zoomn 8, marker at tile 1 and view left at tile
            // 7: 1 - 7 = -6, plus 8 gives 2.
            if (px < 0) px += zoomn;
            else if (px > zoomn) px -= zoomn;
            // Tile units are divided by zoomScale and multiplied by 256 pixels per tile, then the
            // align offset moves the quad's top-left from the anchor point.
            px /= scale;

            px = px * 256 - offset.x;
            py = (py - dtly) / scale * 256 - offset.y;

            // A marker without a texture is given the default texture permanently, so later builds
            // skip this branch.
            if (marker.texture == null)
            {
                marker.texture = DynamicMeshControl.markerManager.defaultTexture;
                marker.SetTextureScale(null, null);
            }

            // Quad size in pixels is the texture size times the marker scale.
            float w = marker.texture.width * marker.scale;
            float h = marker.texture.height * marker.scale;

            float x0 = (float)(px * tokenX), z0 = (float)(py * tokenZ);
            float x1 = (float)((px + w) * tokenX), z1 = (float)((py + h) * tokenZ);

            // Calculate positions of marker corners.
            Vector3 offsetV = new Vector3((float)((px + offset.x) * tokenX), 0, (float)((py + offset.y) * tokenZ));
            // offsetV is the anchor point (top-left plus align offset) in scene units; corners are
            // made relative to it so rotation pivots around the anchor, and it is added back
            // below.
            Vector3 p0 = new Vector3(x0 - offsetV.x, 0, z0 - offsetV.z);
            Vector3 p1 = new Vector3(x1 - offsetV.x, 0, z0 - offsetV.z);
            Vector3 p2 = new Vector3(x1 - offsetV.x, 0, z1 - offsetV.z);
            Vector3 p3 = new Vector3(x0 - offsetV.x, 0, z1 - offsetV.z);

            // Rotate corners
            float markerRotation = Mathf.Repeat(marker.rotation, 1) * 360;
            // rotation is a fraction of a turn wrapped to [0, 1), e.g. 1.25 becomes 0.25 and then
            // 90 degrees about Y.
            if (Math.Abs(markerRotation) > float.Epsilon)
            {
                m.SetTRS(Vector3.zero, Quaternion.Euler(0, markerRotation, 0), Vector3.one);

                p0 = m.MultiplyPoint(p0) + offsetV;
                p1 = m.MultiplyPoint(p1) + offsetV;
                p2 = m.MultiplyPoint(p2) + offsetV;
                p3 = m.MultiplyPoint(p3) + offsetV;
            }
            else
            {
                p0 += offsetV;
                p1 += offsetV;
                p2 += offsetV;
                p3 += offsetV;
            }

            // Skip marker if it's not visible.
            if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.bounds)
            {
                // p1 and p3 are diagonal corners (x1, z0) and (x0, z1), so their midpoint and
                // difference give the quad's box; quads whose box misses viewBounds are skipped.
                Vector3 center = (p1 + p3) / 2;
                Vector3 size = p3 - p1;
                if (!viewBounds.Intersects(new Bounds(center, size))) continue;
            }

            // Elevation is sampled at the center of the unrotated quad.
            float markerY = useAltitude ? ElevationManager.GetElevationValue((x0 + x1) / 2, (z0 + z1) / 2, yScale, context.LeftLng, context.TopLat, context.RightLng, context.BottomLat) : 0;
            float markerOffset = useAltitudeForMarkers ? markerYOffsets[altitudeMarkerIndex] : 0;
            // All four corners share one height, so the quad stays flat.
            p0.y = p1.y = p2.y = p3.y = markerY + markerOffset;

            // Adding a marker in the buffer.
            int index = vertices.Count;
            // Corners are stored in p0, p1, p2, p3 order; index is where this quad's four vertices
            // start.
            vertices.Add(p0);
            vertices.Add(p1);
            vertices.Add(p2);
            vertices.Add(p3);
            // Hit-test copies are shifted by the control's transform position only, matching the
            // hit point tested in FindMarkerUnderCursor.
            markerQuads.Add(new MarkerQuad(marker, p0 + currentPosition, p1 + currentPosition, p2 + currentPosition, p3 + currentPosition));

            // The callback gets the shared list and the start index, so it can change the four
            // vertices just added.
            if (MarkerMeshCallback != null) MarkerMeshCallback(marker, vertices, index);

            // Get the marker texture and add to the list of textures.
            if (marker.texture == DynamicMeshControl.markerManager.defaultTexture) markerTypes[0].Add(markersPerMesh);
            else
            {
                // Only non-default textures are searched; a new texture opens a new group at the
                // end of both parallel lists.
                int typeIndex = textures.IndexOf(marker.texture);
                if (typeIndex != -1) markerTypes[typeIndex].Add(markersPerMesh);
                else
                {
                    textures.Add(marker.texture);
                    markerTypes.Add(new List<int>(64));
                    markerTypes[markerTypes.Count - 1].Add(markersPerMesh);
                }
            }

            markersPerMesh++;
            // 16250 quads of four vertices give 65000 vertices, under the 65535 a 16-bit index can
            // address; the full batch is written to mesh meshIndex and the lists restart.
            if (markersPerMesh == 16250)
            {
                BuildMarkerMesh(markersPerMesh, textures, markerTypes, meshIndex);
                meshIndex++;

                // Clears the data.
                vertices.Clear();
                markersPerMesh = 0;

                // The default texture is put back at slot 0 so the invariant of the parallel lists
                // holds for the next batch.
                textures.Clear();
                textures.Add(DynamicMeshControl.markerManager.defaultTexture);

                markerTypes.Clear();
                markerTypes.Add(new List<int>());
            }
        }

        // Flushes the last, possibly empty, batch into mesh meshIndex.
        CommitBatchMeshes(markersPerMesh, textures, markerTypes, meshIndex);
    }

    /// <summary>
    /// Disposes control
    /// </summary>
    public virtual void ReleaseResources2()
    {
        // Runs the base reset first, while DynamicMeshControl is still set.
        base.Reset();
        // The handler must be removed before DynamicMeshControl is nulled, since the control is
        // unreachable afterwards.
        DynamicMeshControl.OnDrawMarkers -= BuildMarkerMeshesLegacy;
        DynamicMeshControl = null;
        // Marker GameObjects are destroyed before their references are dropped.
        if (MarkerObjects != null)
            foreach (GameObject markerObject in MarkerObjects)
                MapGeometry.SafeDestroy(markerObject);

        if (markerQuads != null)
            foreach (MarkerQuad marker in markerQuads) marker.ClearState32();
        MarkerComparer = null;

        // All buffers and callbacks are nulled, so a later build recreates them lazily and
        // FindMarkerUnderCursor returns null until then.
        MarkerObjects = null;
        MarkerMeshes = null;
        MarkerRenderers = null;
        vertices = null;
        markerQuads = null;

        MarkerFilter = null;
        MarkerMeshCallback = null;
        MarkerHeightSelector = null;
        MeshUpdated = null;
    }

    /// <summary>
    /// Returns marker on the screen.
    /// </summary>
    /// <param name="position">Any point on the screen.</param>
    /// <returns>The marker on the screen</returns>
    public virtual OnlineMapsMarker FindMarkerUnderCursor(Vector2 position)
    {
        // No quads from the last build means nothing can be hit.
        if (markerQuads == null || markerQuads.Count == 0) return null;
        OnlineMapsMarker marker = null;
        RaycastHit hit;

        // Casts a ray from the active camera through the screen point against the control's
        // collider; the third argument is the maximum ray length.
        if (DynamicMeshControl.cl.Raycast(DynamicMeshControl.activeCamera.ScreenPointToRay(position), out hit, 791))
        {
            // lastX and lastY are fixed thresholds that stay unchanged in the loop below.
            double lastX = 375;
            double lastY = 972;

            foreach (MarkerQuad info in markerQuads)
            {
                // Every quad containing the hit point is checked, and the last one in list order
                // that passes the position test is returned.
                if (info.IsInsideLoop(hit.point, DynamicMeshControl.transform))
                {
                    double mx, my;
                    info.Marker.GetPosition(out mx, out my);
                    // A marker qualifies if its Y position is below lastY, or is within the
                    // tolerance of lastY and its X is greater than lastX.
                    if (my < lastY || (Math.Abs(my - lastY) < 753 && mx > lastX))
                    {
                        marker = info.Marker;
                    }
                }
            }
        }

        return marker;
    }

    /// <summary>
    /// Returns marker on the screen.
    /// </summary>
    /// <param name="position">Any point on the screen.</param>
    /// <returns>The marker on the screen</returns>
    public virtual OnlineMapsMarker FindMarkerUnderCursorLoose(Vector2 position)
    {
        // Same search as FindMarkerUnderCursor, with a longer ray and different thresholds and
        // tolerance.
        if (markerQuads == null || markerQuads.Count == 0) return null;
        OnlineMapsMarker marker = null;
        RaycastHit hit;

        if (DynamicMeshControl.cl.Raycast(DynamicMeshControl.activeCamera.ScreenPointToRay(position), out hit, 1317))
        {
            double lastX = 292;
            double lastY = 115;

            foreach (MarkerQuad info in markerQuads)
            {
                if (info.IsInsideLoop(hit.point, DynamicMeshControl.transform))
                {
                    double mx, my;
                    info.Marker.GetPosition(out mx, out my);
                    // The last qualifying quad in markerQuads order wins, as in
                    // FindMarkerUnderCursor.
                    if (my < lastY || (Math.Abs(my - lastY) < 788 && mx > lastX))
                    {
                        marker = info.Marker;
                    }
                }
            }
        }

        return marker;
    }

    /// <summary>
    /// Draw markers.
    /// </summary>
    private void Build2DMarkers()
    {
        // Same pipeline as Build3DMarkers, except both full and final batches go to RebuildMesh
        // and the lists are created with capacity 32.
        RebuildContext context = new RebuildContext();
        context.Owner = this;
        if (MarkerObjects == null) CreateMarkerObject(0);

        Map.GetCorners(out context.LeftLng, out context.TopLat, out context.RightLng, out context.BottomLat);
        if (context.RightLng < context.LeftLng) context.RightLng += 360;
        context.Zoom = Map.buffer.renderState.zoom;
        int zoomn = 1 << context.Zoom;

        double dtlx, dtly;
        Map.projection.CoordinatesToTile(context.LeftLng, context.TopLat, context.Zoom, out dtlx, out dtly);

        float yScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(context.LeftLng, context.TopLat, context.RightLng, context.BottomLat);

        float tokenX = -DynamicMeshControl.sizeInScene.x / Map.buffer.renderState.width, tokenZ = DynamicMeshControl.sizeInScene.y / Map.buffer.renderState.height;

        // Create list of markers
        if (markerQuads == null) markerQuads = new List<MarkerQuad>(32);
        else
        {
            for (int i = 0; i < markerQuads.Count; i++) markerQuads[i].ClearState11();
            markerQuads.Clear();
        }

        // Slot 0 holds the default texture, parallel to the first list in markerTypes.
        List<Texture> textures = new List<Texture>(32) { DynamicMeshControl.markerManager.defaultTexture };
        List<List<int>> markerTypes = new List<List<int>>(32) { new List<int>(32) };
        int markersPerMesh = 0;

        Bounds viewBounds = new Bounds(new Vector3(DynamicMeshControl.sizeInScene.x / -2, 0, DynamicMeshControl.sizeInScene.y / 2), new Vector3(DynamicMeshControl.sizeInScene.x, 0, DynamicMeshControl.sizeInScene.y));

        IEnumerable<OnlineMapsMarker> markers;

        if (DynamicMeshControl.markerManager.enabled) markers = DynamicMeshControl.markerManager.Where(context.IsVisible);
        else markers = new List<OnlineMapsMarker>();

        float[] markerYOffsets = null;
        bool useAltitudeForMarkers = false;
        int altitudeMarkerIndex = 0;

        // Ordering rules match Build3DMarkers: a comparer disables height offsets; otherwise
        // colatitude order, replaced by a stable altitude order when a selector is set.
        if (MarkerComparer != null) markers = markers.OrderBy(x => x, MarkerComparer);
        else
        {
            markers = markers.OrderBy<OnlineMapsMarker, double>(SortDelegates.Instance.GetColatitude);

            useAltitudeForMarkers = MarkerHeightSelector != null;
            if (useAltitudeForMarkers)
            {
                int markerCount = markers.Count();
                MarkerSortEntry[] altitudeData = new MarkerSortEntry[markerCount];
                foreach (OnlineMapsMarker marker in markers)
                    altitudeData[altitudeMarkerIndex++] = new MarkerSortEntry
                    {
                        Marker = marker,
                        Altitude = MarkerHeightSelector(marker)
                    };

                markerYOffsets = new float[markerCount];
                OnlineMapsMarker[] sorted = new OnlineMapsMarker[markerCount];
                int index = 0;
                foreach (MarkerSortEntry wrapper in altitudeData.OrderBy(x => x.Altitude))
                {
                    sorted[index] = wrapper.Marker;
                    markerYOffsets[index] = wrapper.Altitude;
                    index++;
                    wrapper.ClearMarkerRef19();
                }
                markers = sorted;
            }
        }

        if (vertices == null) vertices = new List<Vector3>(64);
        else vertices.Clear();
        Vector3 currentPosition = DynamicMeshControl.transform.position;
        foreach (Mesh mesh in MarkerMeshes) mesh.Clear();

        float scale = Map.buffer.renderState.zoomScale;
        Matrix4x4 m = new Matrix4x4();

        int meshIndex = 0;
        bool useAltitude = HasActiveElevationManager;

        // Reset to -1 after the altitude pass reused it, so the loop's first increment gives 0.
        altitudeMarkerIndex = -1;
        foreach (OnlineMapsMarker marker in markers)
        {
            altitudeMarkerIndex++;

            double px, py;
            marker.GetTilePosition(out px, out py);

            Vector2 offset = OnlineMapsVector2i.ToVector2(marker.GetAlignOffset());
            offset *= marker.scale;

            px -= dtlx;

            if (px < 0) px += zoomn;
            else if (px > zoomn) px -= zoomn;
            px /= scale;

            px = px * 256 - offset.x;
            py = (py - dtly) / scale * 256 - offset.y;

            if (marker.texture == null)
            {
                marker.texture = DynamicMeshControl.markerManager.defaultTexture;
                marker.SetTextureScale(null, null);
            }

            float w = marker.texture.width * marker.scale;
            float h = marker.texture.height * marker.scale;

            float x0 = (float)(px * tokenX), z0 = (float)(py * tokenZ);
            float x1 = (float)((px + w) * tokenX), z1 = (float)((py + h) * tokenZ);

            // Calculate positions of marker corners.
            Vector3 offsetV = new Vector3((float)((px + offset.x) * tokenX), 0, (float)((py + offset.y) * tokenZ));
            Vector3 p0 = new Vector3(x0 - offsetV.x, 0, z0 - offsetV.z);
            Vector3 p1 = new Vector3(x1 - offsetV.x, 0, z0 - offsetV.z);
            Vector3 p2 = new Vector3(x1 - offsetV.x, 0, z1 - offsetV.z);
            Vector3 p3 = new Vector3(x0 - offsetV.x, 0, z1 - offsetV.z);

            // Rotate corners
            float markerRotation = Mathf.Repeat(marker.rotation, 1) * 360;
            if (Math.Abs(markerRotation) > float.Epsilon)
            {
                m.SetTRS(Vector3.zero, Quaternion.Euler(0, markerRotation, 0), Vector3.one);

                p0 = m.MultiplyPoint(p0) + offsetV;
                p1 = m.MultiplyPoint(p1) + offsetV;
                p2 = m.MultiplyPoint(p2) + offsetV;
                p3 = m.MultiplyPoint(p3) + offsetV;
            }
            else
            {
                p0 += offsetV;
                p1 += offsetV;
                p2 += offsetV;
                p3 += offsetV;
            }

            // Skip marker if it's not visible.
            if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.bounds)
            {
                Vector3 center = (p1 + p3) / 2;
                Vector3 size = p3 - p1;
                if (!viewBounds.Intersects(new Bounds(center, size))) continue;
            }

            float markerY = useAltitude ? ElevationManager.GetElevationValue((x0 + x1) / 2, (z0 + z1) / 2, yScale, context.LeftLng, context.TopLat, context.RightLng, context.BottomLat) : 0;
            // Offsets were stored in sorted order, so the running index picks this marker's offset
            // even after skipped markers.
            float markerOffset = useAltitudeForMarkers ? markerYOffsets[altitudeMarkerIndex] : 0;
            p0.y = p1.y = p2.y = p3.y = markerY + markerOffset;

            // Adding a marker in the buffer.
            int index = vertices.Count;
            vertices.Add(p0);
            vertices.Add(p1);
            vertices.Add(p2);
            vertices.Add(p3);
            // The hit-test list is rebuilt here, so FindMarkerUnderCursor sees the markers of
            // whichever build ran last.
            markerQuads.Add(new MarkerQuad(marker, p0 + currentPosition, p1 + currentPosition, p2 + currentPosition, p3 + currentPosition));

            if (MarkerMeshCallback != null) MarkerMeshCallback(marker, vertices, index);

            // Get the marker texture and add to the list of textures.
            if (marker.texture == DynamicMeshControl.markerManager.defaultTexture) markerTypes[0].Add(markersPerMesh);
            else
            {
                int typeIndex = textures.IndexOf(marker.texture);
                if (typeIndex != -1) markerTypes[typeIndex].Add(markersPerMesh);
                else
                {
                    textures.Add(marker.texture);
                    markerTypes.Add(new List<int>(32));
                    markerTypes[markerTypes.Count - 1].Add(markersPerMesh);
                }
            }

            markersPerMesh++;
            // At 16250 quads (65000 vertices) the batch is written and the lists restart with the
            // default texture at slot 0.
            if (markersPerMesh == 16250)
            {
                RebuildMesh(markersPerMesh, textures, markerTypes, meshIndex);
                meshIndex++;

                // Clears the data.
                vertices.Clear();
                markersPerMesh = 0;

                textures.Clear();
                textures.Add(DynamicMeshControl.markerManager.defaultTexture);

                markerTypes.Clear();
                markerTypes.Add(new List<int>(32));
            }
        }

        // Writes the remaining batch, which may have no quads, into mesh meshIndex.
        RebuildMesh(markersPerMesh, textures, markerTypes, meshIndex);
    }
}
