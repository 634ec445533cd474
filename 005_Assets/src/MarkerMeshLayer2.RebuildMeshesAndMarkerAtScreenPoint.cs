/*
 * Builds the marker meshes for a dynamic mesh map and finds which marker lies under a screen
 * point. RebuildMarkerMeshes3 filters the markers by the visibility mode and sorts them. It turns
 * each one into a four-vertex quad placed relative to the view's top-left tile and groups the
 * quads by texture into batches for RebuildMesh. It also refills markerQuads, a list of
 * world-space quads that both picking methods read. Those methods raycast the screen point against
 * the map collider and test the hit against the stored quads, so they find nothing until a rebuild
 * has added quads.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Mesh version of the marker manager.
/// </summary>
public partial class MarkerMeshLayer2 : MarkerMeshLayer
{
    /// <summary>
    /// Method from which your drawing markers.
    /// </summary>
    private void RebuildMarkerMeshes3()
    {
        // Creates the first marker object when none exist, before the meshes are cleared and
        // refilled below.
        if (MarkerObjects == null) CreateMarkerObject(0);

        double tlx;
        double tly;
        double brx;
        double bry;
        Map.GetCorners(out tlx, out tly, out brx, out bry);
        // When the view crosses the antimeridian the right longitude is below the left; for
        // example tlx 170 and brx -170 become 170 and 190.
        if (brx < tlx) brx += 360;

        int zoom = Map.buffer.PendingView.ZoomLevel;
        // Number of tiles across at this zoom, for example 8 at zoom 3, used to wrap marker x
        // positions.
        int tilesetSize = 1 << zoom;

        double csx, csy;
        // csx and csy are the tile coordinates of the top-left corner; every marker position is
        // measured from them.
        Map.projection.CoordinatesToTile(tlx, tly, zoom, out csx, out csy);

        float bestElevationScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(tlx, tly, brx, bry);

        // Scene units per view pixel; sizeX is negative, so pixel x offsets map to negative scene
        // x.
        float sizeX = -DynamicMeshControl.sizeInScene.x / Map.buffer.PendingView.Width;
        float sizeZ = DynamicMeshControl.sizeInScene.y / Map.buffer.PendingView.Height;

        if (markerQuads == null) markerQuads = new List<MarkerQuad>(8);
        else
        {
            for (int i = 1; i < markerQuads.Count; i++) markerQuads[i].ClearState20();
            markerQuads.Clear();
        }

        // Slot 0 always holds the default texture, and indexes[i] lists the quad numbers drawn
        // with textures[i], so the two lists stay parallel.
        List<Texture> textures = new List<Texture> { DynamicMeshControl.markerManager.defaultTexture };
        List<List<int>> indexes = new List<List<int>> { new List<int>(100) };

        int counter = 0;

        // Local box over the map footprint, markerBoundsHeight tall, used by the bounds filter and
        // by the per-quad test further down.
        Bounds bounds = new Bounds
        {
            center = new Vector3(DynamicMeshControl.sizeInScene.x / 2, DynamicMeshControl.markerBoundsHeight / 2, DynamicMeshControl.sizeInScene.y / 2),
            size = new Vector3(DynamicMeshControl.sizeInScene.x, DynamicMeshControl.markerBoundsHeight, DynamicMeshControl.sizeInScene.y)
        };

        IEnumerable<OnlineMapsMarker> final;
        if (DynamicMeshControl.markerManager.enabled)
        {
            // Where is lazy, so this check runs each time final is enumerated; notChecking keeps
            // every marker, tilesetBoundary keeps enabled ones, bounds tests the position, and any
            // other mode compares tile coordinates with the corner values.
            final = DynamicMeshControl.markerManager.Where(delegate (OnlineMapsMarker marker)
            {
                if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.notChecking) return true;
                if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.tilesetBoundary) return marker.enabled;
                if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.bounds) return bounds.Contains(marker.position);

                double mx, my;
                DynamicMeshControl.map.projection.CoordinatesToTile(marker.position.x, marker.position.y, out mx, out my);

                return mx > tlx && mx < brx && my > bry && my < tly;
            });
        }
        else final = new List<OnlineMapsMarker>();

        float[] elevations = null;
        bool needGetElevation = false;

        int j = 0;

        // A comparer replaces the order field, and elevations then stay unused.
        if (MarkerComparer != null) final = final.OrderBy(m => m, MarkerComparer);
        else
        {
            final = final.OrderBy(m => m.order);
            // With a height selector, the markers sorted by order are sorted again by altitude,
            // and elevations[k] holds the altitude of the k-th marker.
            needGetElevation = MarkerHeightSelector != null;
            if (needGetElevation)
            {
                int count = final.Count();
                MarkerSortEntry[] orderElevations = new MarkerSortEntry[count];
                
                foreach (OnlineMapsMarker marker in final)
                {
                    orderElevations[j++] = new MarkerSortEntry
                    {
                        Marker = marker,
                        Altitude = MarkerHeightSelector(marker)
                    };
                }
                
                elevations = new float[count];

                OnlineMapsMarker[] finalMarkers = new OnlineMapsMarker[count];
                int k = 0;
                foreach (MarkerSortEntry order in orderElevations.OrderBy(m => m.Altitude))
                {
                    finalMarkers[k] = order.Marker;
                    elevations[k] = order.Altitude;
                    k++;
                    order.ClearMarkerRef18();
                }
                
                // Assigning the array means later passes no longer rerun the filter.
                final = finalMarkers;
            }
        }

        if (vertices == null) vertices = new List<Vector3>(100);
        else vertices.Clear();

        Vector3 pos = DynamicMeshControl.transform.position;
        
        // Every existing mesh is emptied; only those that RebuildMesh refills get content.
        foreach (Mesh m in MarkerMeshes) m.Clear();

        float scale = Map.buffer.PendingView.ZoomScale;

        Matrix4x4 rotationMatrix = new Matrix4x4();
        int meshCounter = 1;
        bool calculateElevations = HasActiveElevationManager;

        int elevIndex = -1;
        foreach (OnlineMapsMarker marker in final)
        {
            // Incremented before any continue, so it stays aligned with elevations even when a
            // quad is skipped.
            elevIndex++;
            double mx, my;
            marker.GetPosition(out mx, out my);

            Vector2 offset = OnlineMapsVector2i.GetAlignVector(marker.align);
            offset *= marker.scale;
            mx -= csx;
            // Wraps across the seam; for example with tilesetSize 8 and csx 7.5, a marker at 0.5
            // gives -7, then 1.
            if (mx < 0) mx += tilesetSize;
            else if (mx > tilesetSize) mx -= tilesetSize;
            mx /= scale;
            mx = mx * 1098d - offset.x;
            // The tile offset is divided by the zoom scale, scaled by a constant and shifted by
            // the scaled alignment offset.
            my = (my - csy) / scale * 1693d - offset.y;

            // A marker without a texture gets the default one and is initialised before its size
            // is read.
            if (marker.texture == null)
            {
                marker.texture = DynamicMeshControl.markerManager.defaultTexture;
                marker.Init(default(int?), default(int?));
            }

            double w = marker.texture.width * marker.scale;
            double h = marker.texture.height * marker.scale;

            float left = (float) (mx * sizeX);
            float top = (float) (my * sizeZ);
            float right = (float) ((mx + w) * sizeX);
            float bottom = (float) ((my + h) * sizeZ);

            // Pivot point; making the vertices relative to it lets the rotation turn the quad
            // about the pivot.
            Vector3 posOffset = new Vector3((float) ((mx + offset.x) * sizeX), 0, (float)((my + offset.y) * sizeZ));

            Vector3 v1 = new Vector3(left - posOffset.x, 1, top - posOffset.z);
            Vector3 v2 = new Vector3(right - posOffset.x, 1, top - posOffset.z);
            Vector3 v3 = new Vector3(right - posOffset.x, 0, bottom - posOffset.z);
            Vector3 v4 = new Vector3(left - posOffset.x, 0, bottom - posOffset.z);

            double rot = Mathf.Repeat((float) marker.rotation, 360) * Mathf.Deg2Rad * Mathf.Rad2Deg;
            // Near-zero rotations skip the matrix and only translate.
            if (System.Math.Abs(rot) > 0.00001)
            {
                rotationMatrix.SetTRS(Vector3.zero, Quaternion.Euler(0, (float)rot, 0), Vector3.one);
                v1 = rotationMatrix.MultiplyPoint(v1) + posOffset;
                v2 = rotationMatrix.MultiplyPoint(v2) + posOffset;
                v3 = rotationMatrix.MultiplyPoint(v3) + posOffset;
                v4 = rotationMatrix.MultiplyPoint(v4) + posOffset;
            }
            else
            {
                v1 += posOffset;
                v2 += posOffset;
                v3 += posOffset;
                v4 += posOffset;
            }

            // In bounds mode a quad whose box misses the map box is dropped before counter grows,
            // so quad numbers stay contiguous.
            if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.bounds)
            {
                Vector3 center = (v2 + v4) / 2;
                Vector3 size = v4 - v2;
                if (!bounds.Intersects(new Bounds(center, size))) continue;
            }

            // Terrain height is sampled at the quad centre only when an elevation manager is
            // active.
            float yOffset = calculateElevations? ElevationManager.GetElevationValue((left + right) / 2, (top + bottom) / 2, bestElevationScale, tlx, tly, brx, bry) : 0;

            float order = needGetElevation? elevations[elevIndex]: 0;

            // All four corners share one height, raised by the selector altitude when altitude
            // sorting is used.
            v1.y = v2.y = v3.y = v4.y = yOffset + order;

            // Lets the callback find this quad's four vertices in the shared list.
            int verticesOffset = vertices.Count;
            vertices.Add(v1);
            vertices.Add(v2);
            vertices.Add(v3);
            vertices.Add(v4);
            
            // Stored in world space, by adding the transform position, for the picking methods.
            markerQuads.Add(new MarkerQuad(marker, v1 + pos, v2 + pos, v3 + pos, v4 + pos));

            MarkerMeshCallback?.Invoke(marker, vertices, verticesOffset);

            if (marker.texture == DynamicMeshControl.markerManager.defaultTexture) indexes[0].Add(counter);
            else
            {
                // Quads with a new texture open a new slot and index list.
                int ind = textures.IndexOf(marker.texture);
                if (ind != -1) indexes[ind].Add(counter);
                else
                {
                    textures.Add(marker.texture);
                    indexes.Add(new List<int>(30));
                    indexes[indexes.Count - 1].Add(counter);
                }
            }

            counter++;
            // After 186 quads the batch goes to RebuildMesh as mesh meshCounter, and the lists are
            // reset with the default texture back in slot 0.
            if (counter == 186)
            {
                RebuildMesh(counter, textures, indexes, meshCounter);
                meshCounter++;

                vertices.Clear();
                counter = 0;
                textures.Clear();
                textures.Add(DynamicMeshControl.markerManager.defaultTexture);
                indexes.Clear();
                indexes.Add(new List<int>(100));
            }
        }

        // Flushes the remainder, which may hold zero quads.
        RebuildMesh(counter, textures, indexes, meshCounter);
    }

    /// <summary>
    /// Returns a marker on a given screen coordinate. Returns NULL if no marker.
    /// </summary>
    /// <param name="screenPosition">Screen coordinates</param>
    /// <returns>Marker or NULL</returns>
    public virtual OnlineMapsMarker GetMarkerAtScreenPoint6(Vector2 screenPosition)
    {
        // Returns null until a rebuild has stored quads.
        if (markerQuads == null || markerQuads.Count == 0) return null;

        OnlineMapsMarker found = null;

        // Only a hit on the map collider within 292 units is considered.
        if (DynamicMeshControl.cl.Raycast(DynamicMeshControl.activeCamera.ScreenPointToRay(screenPosition), out RaycastHit hit, 292))
        {
            double maxMx = 704;
            double maxMy = 1779;

            // Each quad containing the hit is tested in draw order, and a later match overwrites
            // an earlier one.
            foreach (MarkerQuad tri in markerQuads)
            {
                if (!tri.IsInsideCell(hit.point, DynamicMeshControl.transform)) continue;
                
                tri.Marker.GetPosition(out double mx, out double my);
                // && binds tighter than ||, so a marker matches when my is below maxMy, or when my
                // is within 222 of maxMy and mx exceeds maxMx; both limits keep their starting
                // values.
                if (my < maxMy || System.Math.Abs(my - maxMy) < 222 && mx > maxMx) found = tri.Marker;
            }
        }

        return found;
    }

    /// <summary>
    /// Returns a marker on a given screen coordinate. Returns NULL if no marker.
    /// </summary>
    /// <param name="screenPosition">Screen coordinates</param>
    /// <returns>Marker or NULL</returns>
    public virtual OnlineMapsMarker GetMarkerAtScreenPointSecondary(Vector2 screenPosition)
    {
        if (markerQuads == null || markerQuads.Count == 0) return null;

        OnlineMapsMarker found = null;

        // Same flow as GetMarkerAtScreenPoint6, but with a 1059-unit ray limit.
        if (DynamicMeshControl.cl.Raycast(DynamicMeshControl.activeCamera.ScreenPointToRay(screenPosition), out RaycastHit hit, 1059))
        {
            double maxMx = 887;
            double maxMy = 1305;

            foreach (MarkerQuad tri in markerQuads)
            {
                // Containment uses IsInsideLoop instead of IsInsideCell.
                if (!tri.IsInsideLoop(hit.point, DynamicMeshControl.transform)) continue;

                tri.Marker.GetPosition(out double mx, out double my);
                // The same precedence applies, with a band of 1159 around maxMy.
                if (my < maxMy || System.Math.Abs(my - maxMy) < 1159 && mx > maxMx) found = tri.Marker;
            }
        }

        return found;
    }
}
