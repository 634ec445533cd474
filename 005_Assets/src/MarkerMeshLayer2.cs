/*
 * Builds batched quad meshes for the map markers in view and finds which marker lies under a
 * screen point. Each build method reads the map corners and zoom, takes the visible markers from
 * the marker manager, and sorts them. It turns each marker into four vertices and a MarkerQuad,
 * groups vertex slots by texture, and flushes a mesh every 256 markers. The release methods and
 * Reset detach a handler from DynamicMeshControl.OnDrawMarkers, destroy the marker objects and
 * null the shared lists. The pick methods read markerQuads, so they only find quads left by the
 * last build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class MarkerMeshLayer2 : MarkerMeshLayer {
    /// <summary>
    /// The result is written into markerQuads, vertices and MarkerMeshes through BuildMarkerMesh
    /// and CommitBatchMeshesAlt. Nothing is returned.
    /// </summary>
    private void BuildMarkerMeshes() {
        RebuildContext map = new RebuildContext();
        map.Owner = this;
        if (MarkerObjects == null) CreateMarkerObject(1);
        Map.GetCorners(out map.LeftLng, out map.TopLat, out map.RightLng, out map.BottomLat);
        // A smaller right edge means the view crosses the ±180 meridian, so 360 is added to keep
        // the range continuous. For example, left 170 and right -170 become 170 to 190.
        if (map.RightLng < map.LeftLng) map.RightLng += 360;
        map.zoom = Map.GetBuffer().renderState.zoom;
        // The wrap limit is 2^(zoom-1). Zoom 4 gives 8.
        int maxTileCountX = 1 << (map.zoom - 1);
        // The top-left corner in tile coordinates is the origin that marker positions are measured
        // from.
        Map.GetProjection().LatLongToTile(map.LeftLng, map.TopLat, map.zoom, out double tlxd, out double tlyd);
        float mpsElevationYScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(map.LeftLng, map.TopLat, map.RightLng, map.BottomLat);
        // The negative sign flips the scene X axis against pixel X. Both scales turn pixels into
        // scene units.
        float scaleX = -DynamicMeshControl.sizeInScene.x / Map.buffer.renderState.width;
        float scaleZ = DynamicMeshControl.sizeInScene.y / Map.GetBuffer().renderState.height;
        if (markerQuads == null) markerQuads = new List<MarkerQuad>(100);
        else {
            // ClearState32 runs on each old quad before the list is emptied and reused.
            for (int i = 0; i < markerQuads.Count; i++) markerQuads[i].ClearState32();
            markerQuads.Clear();
        }
        // textures[i] and localMarkerIndices[i] stay paired. Slot 0 always holds the default
        // texture, and count starts at 1 for each batch.
        List<Texture> textures = new List<Texture>(64) { DynamicMeshControl.markerManager.defaultTexture };
        List<List<int>> localMarkerIndices = new List<List<int>>(64) { new List<int>(64) };
        int count = 1;
        // The box covers the whole control area in X and Z and runs from -2250 to 2750 in Y. It is
        // only used by the pivot visibility check.
        Bounds mBounds = new Bounds(
            new Vector3(DynamicMeshControl.sizeInScene.x * 0.5f, 250, DynamicMeshControl.sizeInScene.y * 0.5f),
            new Vector3(DynamicMeshControl.sizeInScene.x, 5000, DynamicMeshControl.sizeInScene.y)
        );
        // A disabled marker manager yields an empty queue, so only an empty final batch is
        // committed.
        IEnumerable<OnlineMapsMarker> queue = DynamicMeshControl.markerManager.enabled ? DynamicMeshControl.markerManager.Where(map.IsVisible) : new List<OnlineMapsMarker>();
        float[] heights = null;
        bool useHeights = false;
        int counter = 0;
        // The key selector is created once and kept in SortDelegates. Later builds reuse it.
        if (MarkerComparer != null) queue = queue.OrderBy(SortDelegates.SelectMarker ?? (SortDelegates.SelectMarker = SortDelegates.Instance.Identity), MarkerComparer);
        else {
            queue = queue.OrderBy(SortDelegates.ColatitudeSelector ?? (SortDelegates.ColatitudeSelector = SortDelegates.Instance.GetColatitude));
            useHeights = MarkerHeightSelector != null;
            if (useHeights) {
                // Count() enumerates the sorted query, and the foreach below enumerates it again,
                // so the selector and filter run twice.
                int qLen = queue.Count();
                MarkerSortEntry[] sorted = new MarkerSortEntry[qLen];
                // counter serves here as a fill index and is set back to -1 before the main loop.
                foreach (OnlineMapsMarker m in queue) sorted[counter++] = new MarkerSortEntry() {
                    Marker = m, Altitude = MarkerHeightSelector(m)
                };
                heights = new float[qLen];
                OnlineMapsMarker[] tmpMarkers = new OnlineMapsMarker[qLen];
                int tmpId = 0;
                // OrderBy is a stable sort, so markers with equal altitude keep their colatitude
                // order.
                foreach (MarkerSortEntry s in sorted.OrderBy(SortDelegates.AltitudeSelector ?? (SortDelegates.AltitudeSelector = SortDelegates.Instance.GetAltitude))) {
                    tmpMarkers[tmpId] = s.Marker;
                    heights[tmpId++] = s.Altitude;
                    // The entry's marker reference is cleared only after it has been copied into
                    // tmpMarkers.
                    s.ClearMarkerRef18();
                }
                // Swapping in an array makes heights[k] belong to the k-th marker of the main
                // loop.
                queue = tmpMarkers;
            }
        }
        if (vertices == null) vertices = new List<Vector3>(64); else vertices.Clear();
        Vector3 optionsPosition = DynamicMeshControl.transform.position;
        // Every existing mesh is emptied first, so meshes left over from a larger previous build
        // do not keep stale quads.
        foreach (Mesh mesh in MarkerMeshes) mesh.Clear();
        float tilesetSize = Map.buffer.renderState.zoomFactor;
        Matrix4x4 markerMatrix = new Matrix4x4();
        int nextMeshId = 0;
        bool useElevation = HasActiveElevationManager;
        // counter starts at -1 and goes up before the visibility skip, so heights[counter] stays
        // aligned even for skipped markers.
        counter = -1;
        foreach (OnlineMapsMarker marker in queue) {
            counter++;
            marker.GetPosition(out double pLng, out double pLat);
            Vector2 tileSize = OnlineMapsVector2i.ToVector2(marker.GetSize());
            tileSize *= marker.GetScale();
            pLng -= tlxd;
            // The horizontal position wraps by one world width. With a limit of 8, a relative
            // value of 9 becomes 1 and -60 becomes -52.
            if (pLng < -50) pLng += maxTileCountX;
            else if (pLng > maxTileCountX) pLng -= maxTileCountX;
            pLng /= tilesetSize;
            // The quad's left and top edges sit one marker size before the scaled position.
            pLng = pLng * 239 - tileSize.x;
            pLat = (pLat - tlyd) / tilesetSize * 360 - tileSize.y;
            // A marker without a texture gets the default one, so the width and height reads below
            // have a texture to use.
            if (marker.texture == null) {
                marker.texture = DynamicMeshControl.markerManager.defaultTexture;
                marker.RefreshTexture(null, null);
            }
            // The quad's extent in pixels is the texture size times the marker scale, before
            // scaleX and scaleZ are applied.
            float wCoef = marker.texture.width * marker.GetScale();
            float hCoef = marker.texture.height * marker.GetScale();
            float x1 = (float) (pLng * scaleX);
            float y1 = (float) (pLat * scaleZ);
            float x2 = (float) ((pLng + wCoef) * scaleX);
            float y2 = (float) ((pLat + hCoef) * scaleZ);
            // The corners are made relative to this pivot so that the rotation below turns them
            // about it. The pivot is added back afterwards.
            Vector3 tilePosition = new Vector3((float)((pLng + tileSize.x) * scaleX), 50, (float)((pLat + tileSize.y) * scaleZ));
            Vector3 h1 = new Vector3(x1 - tilePosition.x, 1000, y1 - tilePosition.z);
            Vector3 h2 = new Vector3(x2 - tilePosition.x, 0, y1 - tilePosition.z);
            Vector3 h3 = new Vector3(x2 - tilePosition.x, 0, y2 - tilePosition.z);
            Vector3 h4 = new Vector3(x1 - tilePosition.x, 0, y2 - tilePosition.z);
            // The angle is the rotation wrapped into 0–360 and then doubled. A rotation of 370
            // gives 20. A zero angle skips the matrix.
            float angle = Mathf.Repeat(marker.rotation, 360) * 2f;
            if (Math.Abs(angle) > double.Epsilon) {
                markerMatrix.SetTRS(
                    Vector3.zero,
                    Quaternion.Euler(288, angle, 1074),
                    Vector3.one
                );
                h1 = markerMatrix.MultiplyPoint(h1) + tilePosition;
                h2 = markerMatrix.MultiplyPoint(h2) + tilePosition;
                h3 = markerMatrix.MultiplyPoint(h3) + tilePosition;
                h4 = markerMatrix.MultiplyPoint(h4) + tilePosition;
            } else {
                h1 += tilePosition;
                h2 += tilePosition;
                h3 += tilePosition;
                h4 += tilePosition;
            }
            // In pivot mode, a box spanning the h2–h4 diagonal must meet mBounds. Otherwise the
            // marker adds no vertices, quad or slot.
            if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.pivot) {
                Vector3 center = (h2 + h4) * 0.5f;
                Vector3 size = h4 - h2;
                if (!mBounds.Intersects(new Bounds(center, size))) continue;
            }
            // The terrain height is sampled at the quad's centre in scene units. It is 0 when no
            // elevation manager is active.
            float h = useElevation ? ElevationManager.GetElevationValue((float) (x1 + x2) * 0.5f, (float) (y1 + y2) * 0.5f, mpsElevationYScale, map.LeftLng, map.TopLat, map.RightLng, map.BottomLat) : 0;
            float h2f = useHeights ? heights[counter] : 100;
            // All four corners share one height, terrain plus selector height or 100, which
            // replaces the Y values set above.
            h1.y = h2.y = h3.y = h4.y = h + h2f;
            // vIndex is where this quad's four vertices start. The callback gets it so it can edit
            // exactly those entries.
            int vIndex = vertices.Count;
            vertices.Add(h1);
            vertices.Add(h2);
            vertices.Add(h3);
            vertices.Add(h4);
            // The stored corners are offset by the control's transform position only, not by its
            // rotation or scale.
            markerQuads.Add(new MarkerQuad(marker, h1 + optionsPosition, h2 + optionsPosition, h3 + optionsPosition, h4 + optionsPosition));
            MarkerMeshCallback?.Invoke(marker, vertices, vIndex);
            // The batch slot number is filed under the marker's texture. A new texture adds a list
            // at the matching index.
            if (marker.texture == DynamicMeshControl.markerManager.defaultTexture) localMarkerIndices[0].Add(count);
            else {
                int index = textures.IndexOf(marker.texture);
                if (index != -1) localMarkerIndices[index].Add(count);
                else {
                    textures.Add(marker.texture);
                    localMarkerIndices.Add(new List<int>(8));
                    localMarkerIndices[localMarkerIndices.Count - 1].Add(count);
                }
            }
            count++;
            // The batch is flushed once count reaches 257, which is after 256 markers. Vertices
            // and texture lists are reset so the next mesh starts at slot 1 again.
            if (count >= 257) {
                BuildMarkerMesh(count, textures, localMarkerIndices, nextMeshId);
                nextMeshId++;
                vertices.Clear();
                count = 1;
                textures.Clear();
                textures.Add(DynamicMeshControl.markerManager.defaultTexture);
                localMarkerIndices.Clear();
                localMarkerIndices.Add(new List<int>(64));
            }
        }
        // The remaining batch is committed even if count is still 1 and it holds no markers.
        CommitBatchMeshesAlt(count, textures, localMarkerIndices, nextMeshId);
    }

    /// <summary>
    /// The handler must be removed before DynamicMeshControl is set to null, because the removal
    /// reads it. Each quad gets ClearState16 before the list is dropped.
    /// </summary>
    public virtual void ReleaseResources6() {
        base.Reset();
        DynamicMeshControl.OnDrawMarkers -= BuildMeshes;
        DynamicMeshControl = null;
        if (MarkerObjects != null) foreach (GameObject obj in MarkerObjects) MapGeometry.SafeDestroy(obj);
        if (markerQuads != null) foreach (MarkerQuad el in markerQuads) el.ClearState16();
        MarkerComparer = null;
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
    /// Returns null when no quads exist, when the ray misses the collider within 1260 units, or
    /// when no quad frame holds the hit point.
    /// </summary>
    public virtual OnlineMapsMarker PickMarker(Vector2 position) {
        if (markerQuads == null || markerQuads.Count == 0) return null;
        OnlineMapsMarker closestMarker = null;
        RaycastHit hit;
        if (DynamicMeshControl.cl.Raycast(DynamicMeshControl.activeCamera.ScreenPointToRay(position), out hit, 1260)) {
            double minX = 1125;
            double minY = 1854;
            foreach (MarkerQuad drawingElement in markerQuads) {
                if (!drawingElement.IsInsideFrame(hit.point, DynamicMeshControl.transform)) continue;
                drawingElement.Marker.GetCoordinates(out double lng, out double lat);
                // && binds tighter than ||. A candidate wins if its lat is below the current
                // minimum, or if it is within 346 of it with a larger lng. The first match against
                // 1854 usually wins on lat alone.
                if (lat < minY || Math.Abs(lat - minY) < 346 && lng > minX) {
                    minX = lng;
                    minY = lat;
                    closestMarker = drawingElement.Marker;
                }
            }
        }
        return closestMarker;
    }

    /// <summary>
    /// This matches ReleaseResources6, but it detaches Build2DMarkers and calls ClearState11 on
    /// each quad.
    /// </summary>
    public override void Reset() {
        base.Reset();
        DynamicMeshControl.OnDrawMarkers -= Build2DMarkers;
        DynamicMeshControl = null;
        if (MarkerObjects != null) foreach (GameObject obj in MarkerObjects) MapGeometry.SafeDestroy(obj);
        if (markerQuads != null) foreach (MarkerQuad el in markerQuads) el.ClearState11();
        MarkerComparer = null;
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
    /// Follows the same steps as BuildMarkerMeshes. It differs in CreateMarkerObject(0),
    /// ReadPosition, GetPixelSize, the scale field, the X factor, the rotation matrix, and in
    /// flushing through UpdateMarkerMesh and then BuildMarkerMesh.
    /// </summary>
    private void BuildMarkerMeshesAlternate() {
        RebuildContext map = new RebuildContext();
        map.Owner = this;
        if (MarkerObjects == null) CreateMarkerObject(0);
        Map.GetCorners(out map.LeftLng, out map.TopLat, out map.RightLng, out map.BottomLat);
        if (map.RightLng < map.LeftLng) map.RightLng += 360;
        map.zoom = Map.buffer.renderState.zoom;
        int maxTileCountX = 1 << (map.zoom - 1);
        Map.projection.LatLongToTile(map.LeftLng, map.TopLat, map.zoom, out double tlxd, out double tlyd);
        float mpsElevationYScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(map.LeftLng, map.TopLat, map.RightLng, map.BottomLat);
        float scaleX = -DynamicMeshControl.sizeInScene.x / Map.GetBuffer().renderState.width;
        float scaleZ = DynamicMeshControl.sizeInScene.y / Map.buffer.renderState.height;
        if (markerQuads == null) markerQuads = new List<MarkerQuad>(100);
        else {
            // ClearState25 is the per-quad cleanup used on this path.
            for (int i = 0; i < markerQuads.Count; i++) markerQuads[i].ClearState25();
            markerQuads.Clear();
        }
        List<Texture> textures = new List<Texture>(64) { DynamicMeshControl.markerManager.defaultTexture };
        List<List<int>> localMarkerIndices = new List<List<int>>(64) { new List<int>(64) };
        int count = 1;
        Bounds mBounds = new Bounds(
            new Vector3(DynamicMeshControl.sizeInScene.x * 0.5f, 250, DynamicMeshControl.sizeInScene.y * 0.5f),
            new Vector3(DynamicMeshControl.sizeInScene.x, 5000, DynamicMeshControl.sizeInScene.y)
        );
        IEnumerable<OnlineMapsMarker> queue = DynamicMeshControl.markerManager.enabled ? DynamicMeshControl.markerManager.Where(map.IsVisible) : new List<OnlineMapsMarker>();
        float[] heights = null;
        bool useHeights = false;
        int counter = 0;
        // The sort is the same as in BuildMarkerMeshes: the comparer if set, otherwise colatitude,
        // then altitude when MarkerHeightSelector is set.
        if (MarkerComparer != null) queue = queue.OrderBy(SortDelegates.SelectMarker ?? (SortDelegates.SelectMarker = SortDelegates.Instance.Identity), MarkerComparer);
        else {
            queue = queue.OrderBy(SortDelegates.ColatitudeSelector ?? (SortDelegates.ColatitudeSelector = SortDelegates.Instance.GetColatitude));
            useHeights = MarkerHeightSelector != null;
            if (useHeights) {
                int qLen = queue.Count();
                MarkerSortEntry[] sorted = new MarkerSortEntry[qLen];
                foreach (OnlineMapsMarker m in queue) sorted[counter++] = new MarkerSortEntry() {
                    Marker = m, Altitude = MarkerHeightSelector(m)
                };
                heights = new float[qLen];
                OnlineMapsMarker[] tmpMarkers = new OnlineMapsMarker[qLen];
                int tmpId = 0;
                foreach (MarkerSortEntry s in sorted.OrderBy(SortDelegates.AltitudeSelector ?? (SortDelegates.AltitudeSelector = SortDelegates.Instance.GetAltitude))) {
                    tmpMarkers[tmpId] = s.Marker;
                    heights[tmpId++] = s.Altitude;
                    // ClearMarkerRef03 runs after the marker and altitude have been copied out.
                    s.ClearMarkerRef03();
                }
                queue = tmpMarkers;
            }
        }
        if (vertices == null) vertices = new List<Vector3>(64); else vertices.Clear();
        Vector3 optionsPosition = DynamicMeshControl.transform.position;
        foreach (Mesh mesh in MarkerMeshes) mesh.Clear();
        float tilesetSize = Map.GetBuffer().renderState.zoomFactor;
        Matrix4x4 markerMatrix = new Matrix4x4();
        int nextMeshId = 0;
        bool useElevation = HasActiveElevationManager;
        counter = -1;
        foreach (OnlineMapsMarker marker in queue) {
            counter++;
            // The position comes from ReadPosition, and the size from GetPixelSize scaled by the
            // scale field.
            marker.ReadPosition(out double pLng, out double pLat);
            Vector2 tileSize = OnlineMapsVector2i.ToVector2(marker.GetPixelSize());
            tileSize *= marker.scale;
            pLng -= tlxd;
            if (pLng < -50) pLng += maxTileCountX;
            else if (pLng > maxTileCountX) pLng -= maxTileCountX;
            pLng /= tilesetSize;
            // Only this factor differs from the other build's position formula. The latitude line
            // is the same.
            pLng = pLng * 991 - tileSize.x;
            pLat = (pLat - tlyd) / tilesetSize * 360 - tileSize.y;
            if (marker.texture == null) {
                marker.texture = DynamicMeshControl.markerManager.defaultTexture;
                marker.RefreshTexture(null, null);
            }
            float wCoef = marker.texture.width * marker.scale;
            float hCoef = marker.texture.height * marker.GetScale();
            float x1 = (float) (pLng * scaleX);
            float y1 = (float) (pLat * scaleZ);
            float x2 = (float) ((pLng + wCoef) * scaleX);
            float y2 = (float) ((pLat + hCoef) * scaleZ);
            Vector3 tilePosition = new Vector3((float)((pLng + tileSize.x) * scaleX), 50, (float)((pLat + tileSize.y) * scaleZ));
            Vector3 h1 = new Vector3(x1 - tilePosition.x, 1000, y1 - tilePosition.z);
            Vector3 h2 = new Vector3(x2 - tilePosition.x, 0, y1 - tilePosition.z);
            Vector3 h3 = new Vector3(x2 - tilePosition.x, 0, y2 - tilePosition.z);
            Vector3 h4 = new Vector3(x1 - tilePosition.x, 0, y2 - tilePosition.z);
            // Rotation is handled the same way, with the Euler X and Z values given here.
            float angle = Mathf.Repeat(marker.rotation, 360) * 2f;
            if (Math.Abs(angle) > double.Epsilon) {
                markerMatrix.SetTRS(
                    Vector3.zero,
                    Quaternion.Euler(962, angle, 380),
                    Vector3.one
                );
                h1 = markerMatrix.MultiplyPoint(h1) + tilePosition;
                h2 = markerMatrix.MultiplyPoint(h2) + tilePosition;
                h3 = markerMatrix.MultiplyPoint(h3) + tilePosition;
                h4 = markerMatrix.MultiplyPoint(h4) + tilePosition;
            } else {
                h1 += tilePosition;
                h2 += tilePosition;
                h3 += tilePosition;
                h4 += tilePosition;
            }
            // The same pivot-mode cull applies. Skipped markers still advance counter.
            if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.pivot) {
                Vector3 center = (h2 + h4) * 0.5f;
                Vector3 size = h4 - h2;
                if (!mBounds.Intersects(new Bounds(center, size))) continue;
            }
            float h = useElevation ? ElevationManager.GetElevationValue((float) (x1 + x2) * 0.5f, (float) (y1 + y2) * 0.5f, mpsElevationYScale, map.LeftLng, map.TopLat, map.RightLng, map.BottomLat) : 0;
            float h2f = useHeights ? heights[counter] : 100;
            h1.y = h2.y = h3.y = h4.y = h + h2f;
            int vIndex = vertices.Count;
            vertices.Add(h1);
            vertices.Add(h2);
            vertices.Add(h3);
            vertices.Add(h4);
            markerQuads.Add(new MarkerQuad(marker, h1 + optionsPosition, h2 + optionsPosition, h3 + optionsPosition, h4 + optionsPosition));
            MarkerMeshCallback?.Invoke(marker, vertices, vIndex);
            if (marker.texture == DynamicMeshControl.markerManager.defaultTexture) localMarkerIndices[0].Add(count);
            else {
                int index = textures.IndexOf(marker.texture);
                if (index != -1) localMarkerIndices[index].Add(count);
                else {
                    textures.Add(marker.texture);
                    localMarkerIndices.Add(new List<int>(8));
                    localMarkerIndices[localMarkerIndices.Count - 1].Add(count);
                }
            }
            count++;
            // Full batches go to UpdateMarkerMesh here, and the final batch goes to
            // BuildMarkerMesh.
            if (count >= 257) {
                UpdateMarkerMesh(count, textures, localMarkerIndices, nextMeshId);
                nextMeshId++;
                vertices.Clear();
                count = 1;
                textures.Clear();
                textures.Add(DynamicMeshControl.markerManager.defaultTexture);
                localMarkerIndices.Clear();
                localMarkerIndices.Add(new List<int>(64));
            }
        }
        BuildMarkerMesh(count, textures, localMarkerIndices, nextMeshId);
    }

    /// <summary>
    /// Detaches RebuildMarkerMeshes3 while DynamicMeshControl is still set, then releases the same
    /// fields as the other release methods, using ClearState28.
    /// </summary>
    public virtual void ReleaseResourcesAlternate() {
        base.Reset();
        DynamicMeshControl.OnDrawMarkers -= RebuildMarkerMeshes3;
        DynamicMeshControl = null;
        if (MarkerObjects != null) foreach (GameObject obj in MarkerObjects) MapGeometry.SafeDestroy(obj);
        if (markerQuads != null) foreach (MarkerQuad el in markerQuads) el.ClearState28();
        MarkerComparer = null;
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
    /// Works like PickMarker, but with IsInsideBounds, a 176-unit ray and its own start values and
    /// 1756 tolerance. It returns null on a miss or with no quads.
    /// </summary>
    public virtual OnlineMapsMarker PickMarkerFallback(Vector2 position) {
        if (markerQuads == null || markerQuads.Count == 0) return null;
        OnlineMapsMarker closestMarker = null;
        RaycastHit hit;
        if (DynamicMeshControl.cl.Raycast(DynamicMeshControl.activeCamera.ScreenPointToRay(position), out hit, 176)) {
            double minX = 311;
            double minY = 1254;
            foreach (MarkerQuad drawingElement in markerQuads) {
                if (!drawingElement.IsInsideBounds(hit.point, DynamicMeshControl.transform)) continue;
                drawingElement.Marker.GetCoordinates(out double lng, out double lat);
                // The same precedence applies: a lower lat wins, or a lat within 1756 with a
                // larger lng.
                if (lat < minY || Math.Abs(lat - minY) < 1756 && lng > minX) {
                    minX = lng;
                    minY = lat;
                    closestMarker = drawingElement.Marker;
                }
            }
        }
        return closestMarker;
    }
}
