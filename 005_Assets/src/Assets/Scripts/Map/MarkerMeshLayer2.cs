/*
 * Rebuilds the marker display as flat textured quads, one quad per visible map marker, packed into
 * a series of meshes. Both rebuild methods follow the same path. They filter markers with
 * RebuildContext.IsVisible and order them by the custom comparer, or else by colatitude and
 * optionally by altitude. Each marker is projected into scene space, rotated about its anchor,
 * tested against the control's bounds and lifted by elevation. Its four vertices and a MarkerQuad
 * are appended, its index is grouped by texture, and a mesh is flushed every maxMarkersPerMesh
 * markers. The vertices list, markerQuads, MarkerObjects and MarkerMeshes are kept between
 * rebuilds and reused. ReleaseResources5 unsubscribes, destroys the marker objects and nulls them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Class of Unity3D plugin that allows to display markers as mesh.
/// </summary>
public partial class MarkerMeshLayer2 : MarkerMeshLayer 
{
    /// <summary>
    /// Rebuilds every marker mesh from scratch on each call, reusing the shared lists rather than
    /// reallocating them.
    /// </summary>
    private void BuildMeshes()
    {
        // Marker objects are created lazily on the first rebuild, here with argument 0;
        // BuildScaledMeshes passes 1.
        if (MarkerObjects == null) CreateMarkerObject(0);

        Map.GetCorners(out double tlx, out double tly, out double brx, out double bry);
        // When the right edge is smaller than the left, the view crosses the wrap line, so brx is
        // pushed forward to keep the range increasing for the visibility and elevation calls.
        if (brx < tlx) brx += 2 * OnlineMapsUtils.TileSize;
        int zoom = Map.buffer.PendingView.ZoomLevel;
        // Number of tiles across the world at this zoom, e.g. zoom 3 gives 8; used below to wrap
        // marker x positions.
        int maxTile = 1 << zoom;
        RebuildContext context = new RebuildContext {Owner = this, LeftLng = tlx, TopLat = tly, RightLng = brx, BottomLat = bry, Zoom = zoom};
        // Tile coordinates of the view's top-left corner; every marker position is measured from
        // this origin.
        Map.projection.CoordinatesToTile(tlx, tly, zoom, out double cx, out double cy);
        float bestElevationYScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(tlx, tly, brx, bry);
        // Scene units per view pixel. The x factor is negated, so growing pixel x maps to
        // decreasing scene x; e.g. sizeInScene.x 1024 and view width 512 give -2.
        float cWidth  = -DynamicMeshControl.sizeInScene.x / Map.buffer.PendingView.Width;
        float cHeight = DynamicMeshControl.sizeInScene.y / Map.buffer.PendingView.Height;

        if (markerQuads == null) markerQuads = new List<MarkerQuad>(arrayCapacityScopes);
        else
        {
            // Quads from the previous rebuild get ClearState38 before the list is emptied for
            // reuse.
            for (int i = 0; i < markerQuads.Count; i++) markerQuads[i].ClearState38();
            markerQuads.Clear();
        }

        // textures and markerIndices are parallel lists: markerIndices[k] holds the in-mesh
        // indices of markers drawn with textures[k]. Slot 0 is always the default texture.
        List<Texture> textures = new List<Texture>(arrayCapacityScopes) {DynamicMeshControl.markerManager.defaultTexture};
        List<List<int>> markerIndices = new List<List<int>>(arrayCapacityScopes) {new List<int>(arrayCapacityScopes)};

        int markerCount = 0;

        // Box covering the control's area, centred at half its size, with a height of 2 * ElevMax
        // so elevated quads still intersect it.
        Bounds bounds                 = new Bounds(new Vector3(DynamicMeshControl.sizeInScene.x / 2, 0f, DynamicMeshControl.sizeInScene.y / 2), new Vector3(DynamicMeshControl.sizeInScene.x, 2 * ElevMax, DynamicMeshControl.sizeInScene.y));
        // A disabled marker manager yields an empty sequence, so the meshes are cleared and
        // nothing is drawn.
        IEnumerable<OnlineMapsMarker> enumerable = DynamicMeshControl.markerManager.enabled ? DynamicMeshControl.markerManager.Where((Func<OnlineMapsMarker, bool>) context.IsVisible) : new List<OnlineMapsMarker>();

        float[] heights = null;
        bool    heighted =    false;

        int index = 0;

        // A custom comparer takes precedence: colatitude and height ordering are skipped, and
        // heights stays null.
        if (    MarkerComparer != null) enumerable = enumerable.OrderBy(SortDelegates.Instance.Identity, MarkerComparer);                              // Order by specified order, if used own comparer.
        else
        {
            enumerable = enumerable.OrderBy(SortDelegates.Instance.GetColatitude);                                                              // Order markers by distance to the observer.
            heighted   = MarkerHeightSelector != null;
            if (heighted)
            {
                // Count runs the lazy filtered and sorted query once, and the foreach below runs
                // it again.
                int count = enumerable.Count();
                MarkerSortEntry[] merObjects = new MarkerSortEntry[count];
                foreach (OnlineMapsMarker marker in enumerable) merObjects[index++] = new MarkerSortEntry {Marker = marker, Altitude = MarkerHeightSelector(marker)};

                heights = new float[count];
                OnlineMapsMarker[] corr = new OnlineMapsMarker[count];
                int                ii   = 0;
                // OrderBy is stable, so markers of equal altitude keep their colatitude order;
                // heights[i] belongs to corr[i].
                foreach (MarkerSortEntry obj in merObjects.OrderBy(SortDelegates.Instance.GetAltitude))
                {
                    corr[ii] = obj.Marker;
                    heights[ii] = obj.Altitude;
                    ii++;
                    obj.ClearMarkerRef11();
                }
                enumerable = corr;
            }
        }

        if (vertices == null) vertices = new List<Vector3>(arrayCapacityScopes);
        else vertices.Clear();

        Vector3 mPos = DynamicMeshControl.transform.position;
        foreach (Mesh mesh in MarkerMeshes) mesh.Clear();
        double buffx = Map.buffer.PendingView.ZoomScale;
        Matrix4x4 m = new Matrix4x4();
        int mIndex = 0;
        bool elevated = HasActiveElevationManager;
        // index starts at -1 and is advanced at the top of the loop, before any continue, so it
        // always matches the position in enumerable and heights[index] stays aligned even when a
        // marker is skipped.
        index = -1;

        // Process each marker.
        foreach (OnlineMapsMarker marker in enumerable)
        {
            index++;

            marker.GetPosition(out double px, out double py);

            // Get the offset uv.
            Vector2 offsetPos = OnlineMapsVector2i.GetAlignVector(     marker.align);
            // Alignment offset in pixels, scaled with the marker.
            offsetPos *= marker.scale;

            // Shift position to fit to the cWidth.
            px -= cx;
            // Wraps x around the world width, e.g. at zoom 3 (maxTile 8) a px of 9 becomes 1; y is
            // not wrapped.
            if      (px < -OnlineMapsUtils.TileSize) px += maxTile;
            else if (px > maxTile)   px -= maxTile;
            // Dividing by the zoom scale and multiplying by TileSize turns the tile offset into
            // view pixels, then the alignment offset is removed.
            px /= buffx;

            px = px * OnlineMapsUtils.TileSize - offsetPos.x;
            py = (py - cy) / buffx * OnlineMapsUtils.TileSize - offsetPos.y;

            // A marker without a texture is permanently given the default texture and
            // re-initialised, so this changes the marker itself.
            if(marker.texture == null)
            {
                marker.texture = DynamicMeshControl.markerManager.defaultTexture;
                marker.Init();
            }
            float w = marker.texture.width  * marker.scale;
            float h = marker.texture.height * marker.scale;

            // Pixel corners converted to scene units: (mx1, mz1) is the aligned corner and (mx2,
            // mz2) the opposite corner, texture size times scale away.
            float mx1 = (float) px            * cWidth;
            float mz1 = (float) py            * cHeight;
            float mx2 = (float)(px + w)       * cWidth;
            float mz2 = (float)(py + h)       * cHeight;

            // The anchor point, with the alignment offset added back; corners are expressed
            // relative to it so rotation pivots on the anchor.
            Vector3 center = new Vector3((float)((px + offsetPos.x) * cWidth), 0f, (float)((py + offsetPos.y) * cHeight));

            Vector3 tl     = new Vector3(mx1 - center.x, 0f, mz1 - center.z);
            Vector3 tr     = new Vector3(mx2 - center.x, 0f, mz1 - center.z);
            Vector3 br     = new Vector3(mx2 - center.x, 0f, mz2 - center.z);
            Vector3 bl     = new Vector3(mx1 - center.x, 0f, mz2 - center.z);

            float rot = Mathf.Repeat(marker.rotation, 360) * Mathf.Rad2Deg;
            // A zero rotation skips the matrix and only translates the corners back.
            if (Math.Abs(rot) > float.Epsilon)
            {
                m.SetTRS(Vector3.zero, Quaternion.Euler(0f, rot, 0f), Vector3.one);
                tl = m.MultiplyPoint(tl) + center;
                tr = m.MultiplyPoint(tr) + center;
                br = m.MultiplyPoint(br) + center;
                bl = m.MultiplyPoint(bl) + center;
            }
            else
            {
                tl += center;
                tr += center;
                br += center;
                bl += center;
            }

            if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.bounds)
            {
                Vector3 centerMarker    = (tr + bl) / 2f;

                // Here we calculate the approximate boundaries of the marker and check intersection with the boundaries of the sector.
                // Calculation is approximate because the center may differ from the calculated centroid shape without marker rotation.
                // But for this purpose, it fits.
                Vector3 sizeMarker = bl - tr;

                // A skipped marker adds no vertices, quad or mesh index, but index has already
                // advanced.
                if (!bounds.Intersects(new Bounds(centerMarker, sizeMarker))) continue;
            }

            // Elevation is sampled once at the unrotated quad centre and shared by all four
            // corners, so the quad stays flat.
            float yOffset = elevated ? OnlineMapsElevationManagerBase.GetElevation((mx1 + mx2) / 2, (mz1 + mz2) / 2, bestElevationYScale, tlx, tly, brx, bry) : 0;
            // Without a height selector the quad sits 0.001 above the elevation.
            float addY = heighted ? heights[index] : 0.001f;

            tl.y = tr.y = br.y = bl.y = yOffset + addY;

            // Index of the quad's first vertex; the callback gets it so it can edit the four
            // entries tl, tr, br and bl in place.
            int offset = vertices.Count;
            vertices.Add(tl);
            vertices.Add(tr);
            vertices.Add(br);
            vertices.Add(bl);

            // Stored corners are moved to world space by adding only the control's position, with
            // no rotation or scale applied.
            markerQuads.Add(new MarkerQuad(marker, tl + mPos, tr + mPos, br + mPos, bl + mPos));

            if (MarkerMeshCallback != null) MarkerMeshCallback(marker, vertices, offset);

            // markerCount is the marker's index within the current mesh, not across all markers.
            if (marker.texture == DynamicMeshControl.markerManager.defaultTexture) markerIndices[0].Add(markerCount);
            else
            {
                // Linear search for the texture slot. E.g. textures default, A, default, A give
                // textures [default, A] and markerIndices [[0,2],[1,3]].
                int index1 = textures.IndexOf(marker.texture);
                if (index1 != -1) markerIndices[index1].Add(markerCount);
                else
                {
                    textures.Add(marker.texture);
                    markerIndices.Add(new List<int>(arrayCapacityScopes));
                    markerIndices[markerIndices.Count - 1].Add(markerCount);
                }
            }
            markerCount++;

            // A full batch is uploaded to mesh mIndex. The batch state is then reset with the
            // default texture reseeded at slot 0, so the slot-0 rule holds for the next mesh.
            if (markerCount == maxMarkersPerMesh)
            {
                UploadMarkerMeshesThree(markerCount, textures, markerIndices, mIndex);
                mIndex++;

                vertices.Clear();
                markerCount = 0;
                textures.Clear();
                textures.Add(DynamicMeshControl.markerManager.defaultTexture);
                markerIndices.Clear();
                markerIndices.Add(new List<int>(arrayCapacityScopes));
            }
        }

        // Builds the last partial batch; if the count was an exact multiple of maxMarkersPerMesh,
        // this runs with zero markers at the next mesh index.
        BuildMarkerMesh(markerCount, textures, markerIndices, mIndex);
    }

    /// <summary>
    /// Expects DynamicMeshControl to be set. The handler is removed before the control reference is
    /// nulled, and a second call would dereference the null control.
    /// </summary>
    public virtual void ReleaseResources5()
    {
        base.Reset();

        DynamicMeshControl.OnDrawMarkers -= RebuildMarkerMeshes;

        DynamicMeshControl          = null;
        // Destroys the marker objects and runs ClearState02 on each quad before the lists are
        // dropped.
        if (MarkerObjects != null)  foreach (GameObject obj in MarkerObjects) MapGeometry.SafeDestroy(obj);
        if (markerQuads != null) foreach (MarkerQuad quad in markerQuads) quad.ClearState02();
        // Nulling the comparer, filter and delegates drops the references to caller-supplied code.
        MarkerComparer        = null;
        MarkerObjects       = null;
        MarkerMeshes        = null;
        MarkerRenderers = null;
        vertices      = null;
        markerQuads      = null;
        MarkerFilter       = null;
        MarkerMeshCallback       = null;
        MarkerHeightSelector      = null;
        MeshUpdated       = null;
    }

    /// <summary>
    /// Updates the mesh.
    /// </summary>
    private void BuildScaledMeshes()
    {
        // Follows the same pipeline and rules as BuildMeshes, but uses CreateMarkerObject(1),
        // ClearState12 and ClearMarkerRef33, and flushes through CommitBatchMeshesAlt and
        // BuildMarkerSubMeshesShifted.
        if (MarkerObjects == null) CreateMarkerObject(1);

        Map.GetCorners(out double tlx, out double tly, out double brx, out double bry);
        // Keeps the longitude range increasing across the wrap line, as in BuildMeshes.
        if (brx   < tlx) brx += 2 * OnlineMapsUtils.TileSize;
        int zoom = Map.buffer.PendingView.ZoomLevel;
        int maxTile = 1 << zoom;
        RebuildContext context = new RebuildContext {Owner = this, LeftLng = tlx, TopLat = tly, RightLng = brx, BottomLat = bry, Zoom = zoom};
        Map.projection.CoordinatesToTile(tlx, tly, zoom, out double cx, out double cy);
        float bestElevationYScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(tlx, tly, brx, bry);
        float cWidth  = -DynamicMeshControl.sizeInScene.x / Map.buffer.PendingView.Width;
        float cHeight = DynamicMeshControl.sizeInScene.y / Map.buffer.PendingView.Height;

        if (markerQuads == null) markerQuads = new List<MarkerQuad>(arrayCapacityScopes);
        else
        {
            // Previous quads are released with ClearState12 before the list is reused.
            for (int i = 0; i < markerQuads.Count; i++) markerQuads[i].ClearState12();
            markerQuads.Clear();
        }

        List<Texture> textures = new List<Texture>(arrayCapacityScopes) {DynamicMeshControl.markerManager.defaultTexture};
        List<List<int>> markerIndices = new List<List<int>>(arrayCapacityScopes) {new List<int>(arrayCapacityScopes)};

        int markerCount = 0;

        Bounds bounds                 = new Bounds(new Vector3(DynamicMeshControl.sizeInScene.x / 2, 0f, DynamicMeshControl.sizeInScene.y / 2), new Vector3(DynamicMeshControl.sizeInScene.x, 2 * ElevMax, DynamicMeshControl.sizeInScene.y));
        // Only markers passing IsVisible are processed, and none at all while the marker manager
        // is disabled.
        IEnumerable<OnlineMapsMarker> enumerable = DynamicMeshControl.markerManager.enabled ? DynamicMeshControl.markerManager.Where((Func<OnlineMapsMarker, bool>) context.IsVisible) : new List<OnlineMapsMarker>();

        float[] heights = null;
        bool    heighted;
        heighted = false;

        int index = 0;

        if (MarkerComparer != null) enumerable = enumerable.OrderBy(SortDelegates.Instance.Identity, MarkerComparer); // Order by specified order, if used own comparer.
        else
        {
            enumerable = enumerable.OrderBy(SortDelegates.Instance.GetColatitude);                                                              // Order markers by distance to the observer.
            // Height ordering applies only when no comparer is set; otherwise heights stays null
            // and every quad gets the 0.001 lift.
            heighted   = MarkerHeightSelector != null;
            if (heighted)
            {
                int count = enumerable.Count();
                MarkerSortEntry[] merObjects = new MarkerSortEntry[count];
                foreach (OnlineMapsMarker marker in enumerable) merObjects[index++] = new MarkerSortEntry {Marker = marker, Altitude = MarkerHeightSelector(marker)};

                heights = new float[count];
                OnlineMapsMarker[] corr = new OnlineMapsMarker[count];
                int                ii   = 0;
                // Stable ordering keeps corr and heights aligned index by index.
                foreach (MarkerSortEntry obj in merObjects.OrderBy(SortDelegates.Instance.GetAltitude))
                {
                    corr[ii] = obj.Marker;
                    heights[ii] = obj.Altitude;
                    ii++;
                    obj.ClearMarkerRef33();
                }
                enumerable = corr;
            }
        }

        if (vertices == null) vertices = new List<Vector3>(arrayCapacityScopes);
        else vertices.Clear();

        Vector3 mPos = DynamicMeshControl.transform.position;
        foreach (Mesh mesh in MarkerMeshes) mesh.Clear();
        double buffx = Map.buffer.PendingView.ZoomScale;
        Matrix4x4 m = new Matrix4x4();
        int mIndex = 0;
        bool elevated = HasActiveElevationManager;
        // Starts at -1 so the first increment yields 0, keeping heights[index] aligned with the
        // enumeration even across skipped markers.
        index = -1;

        // Process each marker.
        foreach (OnlineMapsMarker marker in enumerable)
        {
            index++;

            marker.GetPosition(out double px, out double py);

            // Get the offset uv.
            Vector2 offsetPos = OnlineMapsVector2i.GetAlignVector(     marker.align);
            offsetPos *= marker.scale;

            // Shift position to fit to the cWidth.
            px -= cx;
            // Same wrap across the world width; e.g. with maxTile 8 a px of 9 becomes 1.
            if      (px < -OnlineMapsUtils.TileSize) px += maxTile;
            else if (px > maxTile)   px -= maxTile;
            px /= buffx;

            px = px * OnlineMapsUtils.TileSize - offsetPos.x;
            py = (py - cy) / buffx * OnlineMapsUtils.TileSize - offsetPos.y;

            // Missing textures are replaced by the default texture on the marker itself.
            if(marker.texture == null)
            {
                marker.texture = DynamicMeshControl.markerManager.defaultTexture;
                marker.Init();
            }
            float w = marker.texture.width * marker.scale;
            float h = marker.texture.height * marker.scale;

            float mx1 = (float)px * cWidth;
            float mz1 = (float)py * cHeight;
            float mx2 = (float)(px + w) * cWidth;
            float mz2 = (float)(py + h) * cHeight;

            // The anchor is the pivot for rotation; corners are offsets from it.
            Vector3 center = new Vector3((float)((px + offsetPos.x) * cWidth), 0f, (float)((py + offsetPos.y) * cHeight));

            Vector3 tl     = new Vector3(mx1 - center.x, 0f, mz1 - center.z);
            Vector3 tr     = new Vector3(mx2 - center.x, 0f, mz1 - center.z);
            Vector3 br     = new Vector3(mx2 - center.x, 0f, mz2 - center.z);
            Vector3 bl     = new Vector3(mx1 - center.x, 0f, mz2 - center.z);

            float rot = Mathf.Repeat(marker.rotation, 360) * Mathf.Rad2Deg;
            if (Math.Abs(rot) > float.Epsilon)
            {
                m.SetTRS(Vector3.zero, Quaternion.Euler(0f, rot, 0f), Vector3.one);
                tl = m.MultiplyPoint(tl) + center;
                tr = m.MultiplyPoint(tr) + center;
                br = m.MultiplyPoint(br) + center;
                bl = m.MultiplyPoint(bl) + center;
            }
            else
            {
                tl += center;
                tr += center;
                br += center;
                bl += center;
            }

            if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.bounds)
            {
                Vector3 centerMarker    = (tr + bl) / 2f;

                // Here we calculate the approximate boundaries of the marker and check intersection with the boundaries of the sector.
                // Calculation is approximate because the center may differ from the calculated centroid shape without marker rotation.
                // But for this purpose, it fits.
                Vector3 sizeMarker = bl - tr;

                if (!bounds.Intersects(new Bounds(centerMarker, sizeMarker))) continue;
            }

            // Elevation is sampled at the quad centre, so all four corners share one height.
            float yOffset = elevated ? OnlineMapsElevationManagerBase.GetElevation((mx1 + mx2) / 2, (mz1 + mz2) / 2, bestElevationYScale, tlx, tly, brx, bry) : 0;
            float addY = heighted ? heights[index] : 0.001f;

            tl.y = tr.y = br.y = bl.y = yOffset + addY;

            // The first vertex index of this quad is handed to MarkerMeshCallback.
            int offset = vertices.Count;
            vertices.Add(tl);
            vertices.Add(tr);
            vertices.Add(br);
            vertices.Add(bl);

            markerQuads.Add(new MarkerQuad(marker, tl + mPos, tr + mPos, br + mPos, bl + mPos));

            if (MarkerMeshCallback != null) MarkerMeshCallback(marker, vertices, offset);

            // Default-texture markers go straight to slot 0; other textures are found or appended
            // with a new index list.
            if (marker.texture == DynamicMeshControl.markerManager.defaultTexture) markerIndices[0].Add(markerCount);
            else
            {
                int index1 = textures.IndexOf(marker.texture);
                if (index1 != -1) markerIndices[index1].Add(markerCount);
                else
                {
                    textures.Add(marker.texture);
                    markerIndices.Add(new List<int>(arrayCapacityScopes));
                    markerIndices[markerIndices.Count - 1].Add(markerCount);
                }
            }
            markerCount++;

            // At maxMarkersPerMesh the batch goes to CommitBatchMeshesAlt for mesh mIndex, and the
            // batch state is reset with the default texture at slot 0.
            if (markerCount == maxMarkersPerMesh)
            {
                CommitBatchMeshesAlt(markerCount, textures, markerIndices, mIndex);
                mIndex++;

                vertices.Clear();
                markerCount = 0;
                textures.Clear();
                textures.Add(DynamicMeshControl.markerManager.defaultTexture);
                markerIndices.Clear();
                markerIndices.Add(new List<int>(arrayCapacityScopes));
            }
        }

        // The remaining batch, possibly empty, is built through BuildMarkerSubMeshesShifted.
        BuildMarkerSubMeshesShifted(markerCount, textures, markerIndices, mIndex);
    }
}
