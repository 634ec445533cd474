/*
 * Builds textured quad meshes for the map's markers and finds the marker under a screen point.
 * Both rebuild methods filter and order the markers, turn each marker's tile position into four
 * scene-space corners, and can cull a marker against the tileset area. Each surviving marker's
 * corners go into the shared vertices list and into markerQuads. Markers are grouped by texture
 * and flushed into numbered meshes every 16250 markers. The two picking methods read markerQuads,
 * so they find nothing until a rebuild has filled it. ReleaseResources7 unsubscribes from the draw
 * event and drops all of this state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class MarkerMeshLayer2 : MarkerMeshLayer
{
    /// <summary>
    /// Markers for which this returns false are left out of every rebuild; when it is null, every
    /// marker the manager yields is included.
    /// </summary>
    public Predicate<OnlineMapsMarker> MarkerFilter;

    /// <summary>
    /// Called once for each drawn marker with the shared vertex list and the index of that marker's
    /// first corner, so it can read or change those four vertices before the batch is flushed.
    /// </summary>
    public Action<OnlineMapsMarker, List<Vector3>, int> MarkerMeshCallback;

    /// <summary>
    /// Consulted only when MarkerComparer is null; the value orders markers a second time and is
    /// added to the height of each corner.
    /// </summary>
    public Func<OnlineMapsMarker, float> MarkerHeightSelector;

    public Action<Mesh, Renderer> MeshUpdated;

    /// <summary>
    /// When set, this replaces the default ordering by position.y and turns off the altitude sort
    /// and the altitude height offset.
    /// </summary>
    public IComparer<OnlineMapsMarker> MarkerComparer;

    /// <summary>
    /// Reused across rebuilds; it holds only the current batch, because it is cleared whenever a
    /// batch of 16250 markers is flushed.
    /// </summary>
    private List<Vector3> vertices;

    /// <summary>
    /// One entry for each marker that survived culling in the last rebuild, across all batches; the
    /// picking methods scan it.
    /// </summary>
    private List<MarkerQuad> markerQuads;

    /// <summary>
    /// Casts a ray from the active camera through the screen point and, among the quads that
    /// contain the hit point, returns the marker with the smallest y. Returns null when nothing is
    /// hit or no quad contains the point.
    /// </summary>
    public virtual OnlineMapsMarker PickMarkerAtScreenPoint(Vector2 position)
    {
        // With no quads built there is nothing to match, so the raycast is skipped.
        if (markerQuads == null || markerQuads.Count == 0) return null;

        OnlineMapsMarker marker = null;
        RaycastHit hit;
        if (DynamicMeshControl.cl.Raycast(DynamicMeshControl.activeCamera.ScreenPointToRay(position), out hit, 793f))
        {
            // Starting thresholds; a candidate replaces the current best only by beating them
            // under the rule below.
            double maxZ = 1226;
            double maxX = 1494;

            foreach (MarkerQuad info in markerQuads)
            {
                if (info.IsInsideLoop(hit.point, DynamicMeshControl.transform))
                {
                    double x, y;
                    info.Marker.GetPosition(out x, out y);

                    // A lower y wins outright; when y is within the tolerance of the best so far,
                    // a larger x wins. For example, a best of y=10, x=5 gives way to a candidate
                    // at y=10, x=8.
                    if (y < maxZ || (Math.Abs(y - maxZ) < 1906 && x > maxX))
                    {
                        marker = info.Marker;
                        maxZ = y;
                        maxX = x;
                    }
                }
            }
        }
        return marker;
    }

    /// <summary>
    /// Generates the marker meshes, culling markers by their bounds.
    /// </summary>
    private void RebuildBoundsMeshes()
    {
        // The marker objects are created lazily on the first rebuild.
        if (MarkerObjects == null) CreateMarkerObject(1);

        double tlx, tly, brx, bry;
        Map.GetCorners(out tlx, out tly, out brx, out bry);
        // A right edge west of the left edge means the view crosses the antimeridian. For example,
        // tlx 170 and brx -170 become 170 and 190, so the range stays increasing.
        if (brx < tlx) brx += 360;

        int zoom = Map.buffer.PendingView.ZoomLevel;
        // The number of tiles across the world at this zoom; zoom 3 gives 8. It is used to wrap
        // marker x positions.
        int count = 1 << zoom;
        double sx, sy;
        // The tile coordinates of the view's top-left corner, which every marker offset is
        // measured from.
        Map.projection.CoordinatesToTile(tlx, tly, zoom, out sx, out sy);

        float scaleY = OnlineMapsElevationManagerBase.GetBestElevationYScale(tlx, tly, brx, bry);

        // These factors convert view pixels into scene units. The negative X factor mirrors the
        // horizontal axis, so pixel 0 maps to scene x 0 and larger pixels map to negative x.
        float sizeX = -DynamicMeshControl.sizeInScene.x / Map.buffer.PendingView.Width;
        float sizeY = DynamicMeshControl.sizeInScene.y / Map.buffer.PendingView.Height;

        if (markerQuads == null) markerQuads = new List<MarkerQuad>();
        else
        {
            // ClearState13 is called on each old quad before the list is emptied.
            for (int i = 0; i < markerQuads.Count; i++) markerQuads[i].ClearState13();
            markerQuads.Clear();
        }

        // inUseTextures and markersPerTexture are parallel lists. Slot 0 always holds the default
        // texture, and each inner list holds the batch-local indices of the markers that use that
        // slot's texture.
        List<Texture> inUseTextures = new List<Texture> { DynamicMeshControl.markerManager.defaultTexture };
        List<List<int>> markersPerTexture = new List<List<int>> { new List<int>() };
        int markersCount = 0;

        // The box covers the tileset's x/z area from 0 to sizeInScene, with a fixed height.
        // Markers are culled against it below.
        Bounds bigbounds = new Bounds(new Vector3(DynamicMeshControl.sizeInScene.x / 2, 0, DynamicMeshControl.sizeInScene.y / 2), new Vector3(DynamicMeshControl.sizeInScene.x, 1024, DynamicMeshControl.sizeInScene.y));

        IEnumerable<OnlineMapsMarker> markersToProcess;
        // The query is lazy, so the filter runs when the markers are enumerated. A disabled
        // manager yields nothing, which leaves every mesh empty after the clear below.
        if (DynamicMeshControl.markerManager.enabled) markersToProcess = DynamicMeshControl.markerManager.Where(marker => MarkerFilter == null || MarkerFilter(marker));
        else markersToProcess = new List<OnlineMapsMarker>(); // if marker manager disabled, returns an empty list

        // The array from below is only valid if we want to sort the markers by their depth
        float[] markerDepths = null; 
        bool shouldSortByDepth = false;
        int sortedMarkerIndex = 0;

        if (MarkerComparer != null)
        {
            // Using the comparer path leaves shouldSortByDepth false, so markerDepths stays null
            // and every marker gets a height offset of 0.
            markersToProcess = markersToProcess.OrderBy((marker) => marker, MarkerComparer);
        }
        else
        {
            // Markers are ordered by position.y by default; when an altitude selector exists, this
            // order is then re-sorted by altitude.
            markersToProcess = markersToProcess.OrderBy((marker) => marker.position.y);

            shouldSortByDepth = MarkerHeightSelector != null;
            if (shouldSortByDepth)
            {
                // Count the markers so we know how big to make the array
                int nbMarkersToProcess = markersToProcess.Count();

                MarkerSortEntry[] markerDepthEntries = new MarkerSortEntry[nbMarkersToProcess];
                foreach (var marker in markersToProcess)
                {
                    markerDepthEntries[sortedMarkerIndex++] = new MarkerSortEntry()
                    {
                        Marker = marker,
                        Altitude = MarkerHeightSelector(marker)
                    };
                }
                
                // Now that we have all the data, we can proceed with the sorting
                markerDepths = new float[nbMarkersToProcess]; // careful: this array will be used later on
                OnlineMapsMarker[] sortedOnlineMaps = new OnlineMapsMarker[nbMarkersToProcess];
                int i = 0;
                // OrderBy is stable, so markers with equal altitude keep their position.y order;
                // markerDepths[i] always pairs with sortedOnlineMaps[i].
                foreach (var indexed in markerDepthEntries.OrderBy(entry => entry.Altitude))
                {
                    sortedOnlineMaps[i] = indexed.Marker;
                    markerDepths[i]     = indexed.Altitude;
                    i++;

                    // Each entry's marker reference is released once it has been copied into the
                    // sorted array.
                    indexed.ClearMarkerRef26();
                }
                
                markersToProcess = sortedOnlineMaps;
            }
        }

        if (vertices == null) vertices = new List<Vector3>();
        else vertices.Clear();

        Vector3 currentPosition = DynamicMeshControl.transform.position;

        // Every existing mesh is cleared first, so a mesh that receives no batch in this pass is
        // left empty.
        foreach (Mesh m in MarkerMeshes) m.Clear();

        float ri = Map.buffer.PendingView.ZoomScale;

        Matrix4x4 matrix = new Matrix4x4();

        int meshIndex = 0;

        bool useElevation = HasActiveElevationManager;

        // Starting at -1 and incrementing at the top of the loop keeps the index in step with
        // markerDepths even when the culling below skips a marker with continue.
        sortedMarkerIndex = -1;
        foreach (OnlineMapsMarker marker in markersToProcess)
        {
            sortedMarkerIndex += 1;

            double mx, my;

            marker.GetPosition(out mx, out my);
            Vector2 a = OnlineMapsVector2i.GetAlignVector(marker.align);
            a *= marker.scale;

            // The x offset is wrapped into [0, count] tiles. For example, at count 8 a marker at
            // tile x 1 with sx 7 gives -6, which wraps to 2.
            mx -= sx;
            if (mx < 0)
            {
                mx += count;
            }
            else if (mx > count)
            {
                mx -= count;
            }
            // Tile units are divided by the zoom scale and multiplied by 256 to get view pixels,
            // then the alignment offset is subtracted so the quad's corner lands at the right
            // place.
            mx /= ri;
            mx = mx * 256 - a.x;
            // Y gets the same conversion without wrapping.
            my = (my - sy) / ri * 256 - a.y;

            // A marker without a texture gets the default texture assigned to it permanently and
            // is initialised, so the size below never reads a null texture.
            if (marker.texture == null)
            {
                marker.texture = DynamicMeshControl.markerManager.defaultTexture;
                marker.Init(null, null);
            }

            // The quad's size in pixels is the texture's pixel size times the marker's scale.
            float markerPinWidth = marker.texture.width * marker.scale;
            float markerPinHeight = marker.texture.height * marker.scale;

            float p1x = (float)(mx * sizeX);
            float p1y = (float)(my * sizeY);
            float p2x = (float)((mx + markerPinWidth) * sizeX);
            float p2y = (float)((my + markerPinHeight) * sizeY);

            // This is the pivot point of the marker in tileset's coordinates
            Vector3 pivotPoint = new Vector3((float)((mx + a.x) * sizeX), 0, (float)((my + a.y) * sizeY));

            // Now we need to move [bottom-left, bottom-right, top-right, top-left] points 
            // in the [marker]-centered scene-space coordinates to compute the marker's angle
            Vector3 pp1 = new Vector3(p1x - pivotPoint.x, 0, p1y - pivotPoint.z);
            Vector3 pp2 = new Vector3(p2x - pivotPoint.x, 0, p1y - pivotPoint.z);
            Vector3 pp3 = new Vector3(p2x - pivotPoint.x, 0, p2y - pivotPoint.z);
            Vector3 pp4 = new Vector3(p1x - pivotPoint.x, 0, p2y - pivotPoint.z);

            // The quad is rotated only when the computed angle is above 1 degree in absolute
            // value. A marker rotation of 0 gives 0 and takes the plain-offset branch.
            float rotation = Mathf.Repeat(marker.rotation, 360) * 360;
            if (Math.Abs(rotation) > 1)
            {
				// Corners are rotated about the origin of the pivot-centred space and then shifted
				// back by the pivot, so the marker turns around its pivot.
				matrix.SetTRS(Vector3.zero, Quaternion.Euler(0, rotation, 0), Vector3.one);
                pp1 = matrix.MultiplyPoint(pp1) + pivotPoint;
                pp2 = matrix.MultiplyPoint(pp2) + pivotPoint;
                pp3 = matrix.MultiplyPoint(pp3) + pivotPoint;
                pp4 = matrix.MultiplyPoint(pp4) + pivotPoint;
            }
            else
            {
                pp1 += pivotPoint;
                pp2 += pivotPoint;
                pp3 += pivotPoint;
                pp4 += pivotPoint;
            }

			// This method culls only in the bounds mode; in any other mode every marker is kept.
			if(DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.bounds)
			{
	            Vector3 mapSpaceCenter = (pp2 + pp4) / 2;
	            Vector3 mapSpaceSize = pp4 - pp2;
	            Bounds bounds = new Bounds(mapSpaceCenter, mapSpaceSize);
	            // A culled marker adds no vertices and no quad, does not reach the callback, and
	            // is not counted toward the batch.
	            if(!bigbounds.Intersects(bounds)) continue; // skip markers that are not visible
			}

            float elevation = 0;
            // The elevation is sampled once, at the quad's centre in scene coordinates.
            if (useElevation) elevation = (float)ElevationManager.GetElevationValue((p1x + p2x) / 2, (p1y + p2y) / 2, scaleY, tlx, tly, brx, bry);

            float yOffset = shouldSortByDepth ? markerDepths[sortedMarkerIndex] : 0;
            // All four corners share one height: terrain elevation plus the sorted altitude, or
            // plus 0 without the altitude sort.
            pp1.y = pp2.y = pp3.y = pp4.y = elevation + yOffset;

            // The index of this marker's first vertex within the current batch; it restarts at 0
            // after each flush.
            int idVertex = vertices.Count;
            vertices.Add(pp1);
            vertices.Add(pp2);
            vertices.Add(pp3);
            vertices.Add(pp4);
            
            // The corners are stored shifted by the control's position, so they can be compared
            // with the world-space raycast hit in the picking methods.
            markerQuads.Add(new MarkerQuad(marker, pp1 + currentPosition, pp2 + currentPosition, pp3 + currentPosition, pp4 + currentPosition));

            if (MarkerMeshCallback != null) MarkerMeshCallback(marker, vertices, idVertex);
            
            // Example: markers A (default), B (texture T) and C (T) leave inUseTextures as
            // [default, T] and markersPerTexture as [[0], [1, 2]].
            if (marker.texture == DynamicMeshControl.markerManager.defaultTexture)
            {
                markersPerTexture[0].Add(markersCount);
            }
            else
            {
                int i = inUseTextures.IndexOf(marker.texture);
                if (i != -1)
                {
                    List<int> list = markersPerTexture[i];
                    list.Add(markersCount);
                }
                else
                {
                    inUseTextures.Add(marker.texture);
                    markersPerTexture.Add(new List<int>());

                    List<int> list = markersPerTexture[markersPerTexture.Count - 1];
                    list.Add(markersCount);
                }
            }
            markersCount += 1;

            // When a batch is full it is handed over with its mesh index. The per-batch vertices,
            // counts and texture groups then restart, while markerQuads keeps growing across
            // batches.
            if (markersCount == 16250) // we reached the limit of a single mesh, beyond we will need to create a new one!
            {
                CommitMeshBatch(markersCount, inUseTextures, markersPerTexture, meshIndex);
                ++meshIndex;

                vertices.Clear();

                markersCount = 0;
                inUseTextures.Clear();
                inUseTextures.Add(DynamicMeshControl.markerManager.defaultTexture);
                markersPerTexture.Clear();
                markersPerTexture.Add(new List<int>());
            }
        }

        // The last, partial batch is always handed over, even with a count of 0 when nothing was
        // drawn or the loop ended exactly on a batch boundary.
        BuildMarkerMesh(markersCount, inUseTextures, markersPerTexture, meshIndex);
    }

    /// <summary>
    /// Generates the marker meshes, culling markers by their pivot.
    /// </summary>
    private void RebuildPivotMeshes()
    {
        // The same pipeline as the bounds rebuild, but marker objects are created with argument 0
        // and culling applies only in the pivot mode.
        if (MarkerObjects == null) CreateMarkerObject(0);

        double tlx, tly, brx, bry;
        Map.GetCorners(out tlx, out tly, out brx, out bry);
        if (brx < tlx) brx += 360;

        int zoom = Map.buffer.PendingView.ZoomLevel;
        int count = 1 << zoom;
        double sx, sy;
        Map.projection.CoordinatesToTile(tlx, tly, zoom, out sx, out sy);

        float scaleY = OnlineMapsElevationManagerBase.GetBestElevationYScale(tlx, tly, brx, bry);

        float sizeX = -DynamicMeshControl.sizeInScene.x / Map.buffer.PendingView.Width;
        float sizeY = DynamicMeshControl.sizeInScene.y / Map.buffer.PendingView.Height;

        if (markerQuads == null) markerQuads = new List<MarkerQuad>();
        else
        {
            // Old quads receive ClearState09 here rather than ClearState13.
            for (int i = 0; i < markerQuads.Count; i++) markerQuads[i].ClearState09();
            markerQuads.Clear();
        }

        List<Texture> inUseTextures = new List<Texture> { DynamicMeshControl.markerManager.defaultTexture };
        List<List<int>> markersPerTexture = new List<List<int>> { new List<int>() };
        int markersCount = 0;

        // The culling box matches the bounds rebuild except for its height.
        Bounds bigbounds = new Bounds(new Vector3(DynamicMeshControl.sizeInScene.x / 2, 0, DynamicMeshControl.sizeInScene.y / 2), new Vector3(DynamicMeshControl.sizeInScene.x, 1267, DynamicMeshControl.sizeInScene.y));

        IEnumerable<OnlineMapsMarker> markersToProcess;
        if (DynamicMeshControl.markerManager.enabled) markersToProcess = DynamicMeshControl.markerManager.Where(marker => MarkerFilter == null || MarkerFilter(marker));
        else markersToProcess = new List<OnlineMapsMarker>(); // if marker manager disabled, returns an empty list

        // The array from below is only valid if we want to sort the markers by their depth
        float[] markerDepths = null; 
        bool shouldSortByDepth = false;
        int sortedMarkerIndex = 0;

        if (MarkerComparer != null)
        {
            markersToProcess = markersToProcess.OrderBy((marker) => marker, MarkerComparer);
        }
        else
        {
            markersToProcess = markersToProcess.OrderBy((marker) => marker.position.y);

            shouldSortByDepth = MarkerHeightSelector != null;
            if (shouldSortByDepth)
            {
                // Count the markers so we know how big to make the array
                int nbMarkersToProcess = markersToProcess.Count();

                MarkerSortEntry[] markerDepthEntries = new MarkerSortEntry[nbMarkersToProcess];
                foreach (var marker in markersToProcess)
                {
                    markerDepthEntries[sortedMarkerIndex++] = new MarkerSortEntry()
                    {
                        Marker = marker,
                        Altitude = MarkerHeightSelector(marker)
                    };
                }
                
                // Now that we have all the data, we can proceed with the sorting
                markerDepths = new float[nbMarkersToProcess]; // careful: this array will be used later on
                OnlineMapsMarker[] sortedOnlineMaps = new OnlineMapsMarker[nbMarkersToProcess];
                int i = 0;
                foreach (var indexed in markerDepthEntries.OrderBy(entry => entry.Altitude))
                {
                    sortedOnlineMaps[i] = indexed.Marker;
                    markerDepths[i]     = indexed.Altitude;
                    i++;

                    // Each entry's marker reference is released after copying, through
                    // ClearMarkerRef37.
                    indexed.ClearMarkerRef37();
                }
                
                markersToProcess = sortedOnlineMaps;
            }
        }

        if (vertices == null) vertices = new List<Vector3>();
        else vertices.Clear();

        Vector3 currentPosition = DynamicMeshControl.transform.position;

        foreach (Mesh m in MarkerMeshes) m.Clear();

        float ri = Map.buffer.PendingView.ZoomScale;

        Matrix4x4 matrix = new Matrix4x4();

        int meshIndex = 0;

        bool useElevation = HasActiveElevationManager;

        sortedMarkerIndex = -1;
        foreach (OnlineMapsMarker marker in markersToProcess)
        {
            sortedMarkerIndex += 1;

            double mx, my;

            marker.GetPosition(out mx, out my);
            Vector2 a = OnlineMapsVector2i.GetAlignVector(marker.align);
            a *= marker.scale;

            mx -= sx;
            if (mx < 0)
            {
                mx += count;
            }
            else if (mx > count)
            {
                mx -= count;
            }
            mx /= ri;
            mx = mx * 256 - a.x;
            my = (my - sy) / ri * 256 - a.y;

            if (marker.texture == null)
            {
                marker.texture = DynamicMeshControl.markerManager.defaultTexture;
                marker.Init(null, null);
            }

            float markerPinWidth = marker.texture.width * marker.scale;
            float markerPinHeight = marker.texture.height * marker.scale;

            float p1x = (float)(mx * sizeX);
            float p1y = (float)(my * sizeY);
            float p2x = (float)((mx + markerPinWidth) * sizeX);
            float p2y = (float)((my + markerPinHeight) * sizeY);

            // This is the pivot point of the marker in tileset's coordinates
            Vector3 pivotPoint = new Vector3((float)((mx + a.x) * sizeX), 0, (float)((my + a.y) * sizeY));

            // Now we need to move [bottom-left, bottom-right, top-right, top-left] points 
            // in the [marker]-centered scene-space coordinates to compute the marker's angle
            Vector3 pp1 = new Vector3(p1x - pivotPoint.x, 0, p1y - pivotPoint.z);
            Vector3 pp2 = new Vector3(p2x - pivotPoint.x, 0, p1y - pivotPoint.z);
            Vector3 pp3 = new Vector3(p2x - pivotPoint.x, 0, p2y - pivotPoint.z);
            Vector3 pp4 = new Vector3(p1x - pivotPoint.x, 0, p2y - pivotPoint.z);

            float rotation = Mathf.Repeat(marker.rotation, 360) * 360;
            if (Math.Abs(rotation) > 1)
            {
				matrix.SetTRS(Vector3.zero, Quaternion.Euler(0, rotation, 0), Vector3.one);
                pp1 = matrix.MultiplyPoint(pp1) + pivotPoint;
                pp2 = matrix.MultiplyPoint(pp2) + pivotPoint;
                pp3 = matrix.MultiplyPoint(pp3) + pivotPoint;
                pp4 = matrix.MultiplyPoint(pp4) + pivotPoint;
            }
            else
            {
                pp1 += pivotPoint;
                pp2 += pivotPoint;
                pp3 += pivotPoint;
                pp4 += pivotPoint;
            }

			// Culling runs only when the visibility mode is pivot; in any other mode no marker is
			// skipped.
			if(DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.pivot)
			{
	            Vector3 mapSpaceCenter = (pp2 + pp4) / 2;
	            Vector3 mapSpaceSize = pp4 - pp2;
	            Bounds bounds = new Bounds(mapSpaceCenter, mapSpaceSize);
	            if(!bigbounds.Intersects(bounds)) continue; // skip markers that are not visible
			}

            float elevation = 0;
            if (useElevation) elevation = (float)ElevationManager.GetElevationValue((p1x + p2x) / 2, (p1y + p2y) / 2, scaleY, tlx, tly, brx, bry);

            float yOffset = shouldSortByDepth ? markerDepths[sortedMarkerIndex] : 0;
            pp1.y = pp2.y = pp3.y = pp4.y = elevation + yOffset;

            int idVertex = vertices.Count;
            vertices.Add(pp1);
            vertices.Add(pp2);
            vertices.Add(pp3);
            vertices.Add(pp4);
            
            markerQuads.Add(new MarkerQuad(marker, pp1 + currentPosition, pp2 + currentPosition, pp3 + currentPosition, pp4 + currentPosition));

            if (MarkerMeshCallback != null) MarkerMeshCallback(marker, vertices, idVertex);
            
            if (marker.texture == DynamicMeshControl.markerManager.defaultTexture)
            {
                markersPerTexture[0].Add(markersCount);
            }
            else
            {
                int i = inUseTextures.IndexOf(marker.texture);
                if (i != -1)
                {
                    List<int> list = markersPerTexture[i];
                    list.Add(markersCount);
                }
                else
                {
                    inUseTextures.Add(marker.texture);
                    markersPerTexture.Add(new List<int>());

                    List<int> list = markersPerTexture[markersPerTexture.Count - 1];
                    list.Add(markersCount);
                }
            }
            markersCount += 1;

            if (markersCount == 16250) // we reached the limit of a single mesh, beyond we will need to create a new one!
            {
                // Full batches are flushed through ApplyMarkerMesh here, with the same resets
                // afterwards as in the bounds rebuild.
                ApplyMarkerMesh(markersCount, inUseTextures, markersPerTexture, meshIndex);
                ++meshIndex;

                vertices.Clear();

                markersCount = 0;
                inUseTextures.Clear();
                inUseTextures.Add(DynamicMeshControl.markerManager.defaultTexture);
                markersPerTexture.Clear();
                markersPerTexture.Add(new List<int>());
            }
        }

        // The final batch goes to CommitBatchMeshes, including an empty batch when no markers
        // remain.
        CommitBatchMeshes(markersCount, inUseTextures, markersPerTexture, meshIndex);
    }

    /// <summary>
    /// The same selection as PickMarkerAtScreenPoint, with its own ray length, starting thresholds
    /// and y tolerance, scanning the same markerQuads.
    /// </summary>
    public virtual OnlineMapsMarker PickMarkerAtScreenPosition(Vector2 position)
    {
        if (markerQuads == null || markerQuads.Count == 0) return null;

        OnlineMapsMarker marker = null;
        RaycastHit hit;
        if (DynamicMeshControl.cl.Raycast(DynamicMeshControl.activeCamera.ScreenPointToRay(position), out hit, 1732f))
        {
            double maxZ = 483;
            double maxX = 1272;

            foreach (MarkerQuad info in markerQuads)
            {
                if (info.IsInsideLoop(hit.point, DynamicMeshControl.transform))
                {
                    double x, y;
                    info.Marker.GetPosition(out x, out y);

                    if (y < maxZ || (Math.Abs(y - maxZ) < 1515 && x > maxX))
                    {
                        marker = info.Marker;
                        maxZ = y;
                        maxX = x;
                    }
                }
            }
        }
        return marker;
    }

    /// <summary>
    /// Tears the layer down. DynamicMeshControl must still be set when this runs, because the
    /// unsubscribe reads it.
    /// </summary>
    public virtual void ReleaseResources7()
    {
        base.Reset();

        // The handler is removed before the reference is dropped; once it is null, the
        // subscription could no longer be reached.
        DynamicMeshControl.OnDrawMarkers -= RebuildMarkersSecondary;
        DynamicMeshControl = null;

        if (MarkerObjects != null)
        {
            foreach (GameObject go in MarkerObjects)
            {
                // Each marker GameObject is destroyed through MapGeometry.SafeDestroy before the
                // array reference is dropped.
                MapGeometry.SafeDestroy(go);
            }
        }

        if (markerQuads != null)
        {
            foreach (MarkerQuad info in markerQuads)
            {
                // Every quad gets ClearState36 before the list itself is dropped.
                info.ClearState36();
            }
        }

        // Nulling the collections means the next rebuild re-creates the marker objects and lists,
        // and picking returns null until it has run.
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
}
