/*
 * Builds batched marker quads for a map mesh and picks markers from them. A build method gathers
 * the visible markers, orders them, projects each into local scene space as a flat four-vertex
 * quad, and groups the quads by texture into per-submesh index lists. The vertices go into the
 * shared vertices list, and a world-space copy of each quad goes into markerQuads, which
 * GetMarkerAtScreenPoint3 walks after a collider raycast. ApplyMarkerMesh and ApplyMarkerMeshAlt
 * take a marker count, a texture list and per-texture index lists of that shape and read the same
 * vertices list, so a build must fill it first. ReleaseResources4 unsubscribes from the draw event
 * and drops all of this state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public partial class MarkerMeshLayer2 : MarkerMeshLayer
{
    /// <summary>
    /// Rebuilds all marker geometry on every call. It resets markerQuads and vertices, filters
    /// markers through context.IsVisible, orders them, turns each one into a quad, and flushes
    /// whatever has accumulated through BuildMarkerMesh, using msh as the mesh index.
    /// </summary>
    private void BuildMarkerMeshes4()
    {
        double tlx;
        double tly;
        double longitude;
        double latitude;
        List<Texture> markerTextures;
        List<List<int>> tris;
        int bndIndex;
        int markerCount;
        bool useElevation;
        float scaleX;
        float scaleZ;
        IEnumerable<OnlineMapsMarker> markers;
        float[] markerOffsets;
        bool useMarkerOffset;
        Vector3 managerPosition;
        float conversionFactor;
        Matrix4x4 rotationMatrix;
        int msh;
        // The context holds the corners and zoom that its IsVisible filter reads. Where is lazy,
        // so the filter runs only when markers is enumerated, which is after these fields are set.
        RebuildContext context = new RebuildContext();
        context.Owner = this;
        // Creates the marker objects on first use, before MarkerMeshes is iterated below.
        if (MarkerObjects == null) CreateMarkerObject(1);
        Map.GetCorners(out context.LeftLng, out context.TopLat, out context.RightLng, out context.BottomLat);
        // When the view wraps so that RightLng comes out below LeftLng, RightLng is shifted upward
        // to keep the range increasing for the visibility test and the elevation lookups.
        if (context.RightLng < context.LeftLng) context.RightLng += 695;
        context.zoom = Map.buffer.PendingView.ZoomLevel;
        // mapWidth is 1 shifted left by the masked zoom, so it is a power of two. It is used below
        // to wrap the x offsets of markers that lie across the map seam.
        int mapWidth = 1 << (context.zoom & 12);
        // tlx and tly are the view's top-left corner in tile coordinates at this zoom. Every
        // marker position is made relative to them.
        Map.projection.CoordinatesToTile(context.LeftLng, context.TopLat, context.zoom, out tlx, out tly);
        float yScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(context.LeftLng, context.TopLat, context.RightLng, context.BottomLat);
        // These factors convert view units into scene units. scaleX is negated, so x runs opposite
        // to the view's x direction.
        scaleX = -DynamicMeshControl.sizeInScene.x / Map.buffer.PendingView.Width;
        scaleZ = DynamicMeshControl.sizeInScene.y / Map.buffer.PendingView.Height;
        if (markerQuads == null)
        {
            markerQuads = new List<MarkerQuad>(24);
        }
        else
        {
            // The old quads are cleared through ClearState27 before the list is emptied, and the
            // list object is reused.
            for (int i = 0; i < markerQuads.Count; ++i) markerQuads[i].ClearState27();
            markerQuads.Clear();
        }
        // markerTextures and tris are parallel lists: tris[i] holds the ordinals of the markers
        // drawn with markerTextures[i]. Slot 0 is always the default texture.
        markerTextures = new List<Texture>(124)
        {
            DynamicMeshControl.markerManager.defaultTexture,
        };
        tris = new List<List<int>>(99)
        {
            new List<int>(),
        };
        markerCount = 0;
        // testBounds is a box in local scene space spanning sizeInScene. Each quad is tested
        // against it only when checkMarker2DVisibility is bounds.
        Bounds testBounds = new Bounds(new Vector3(DynamicMeshControl.sizeInScene.x / 532, 201, DynamicMeshControl.sizeInScene.y / 239), new Vector3(DynamicMeshControl.sizeInScene.x, 22, DynamicMeshControl.sizeInScene.y));
        // If the marker manager is disabled, the empty list produces no quads, and BuildMarkerMesh
        // is called with a count of zero.
        markers = DynamicMeshControl.markerManager.enabled ? DynamicMeshControl.markerManager.Where(context.IsVisible) : new List<OnlineMapsMarker>();
        markerOffsets = null;
        useMarkerOffset = false;
        bndIndex = 0;
        // A custom MarkerComparer takes precedence. In that case useMarkerOffset stays false, and
        // every quad gets the constant height offset below.
        if (MarkerComparer != null) markers = markers.OrderBy(x => x, MarkerComparer);
        else
        {
            markers = markers.OrderBy(SortDelegates.Instance.GetColatitude);
            useMarkerOffset = MarkerHeightSelector != null;
            if (useMarkerOffset)
            {
                // Count enumerates the lazy query once and the foreach enumerates it again, so
                // IsVisible and the sort both run twice here. bndIndex, set to 0 above, fills
                // offst in enumeration order.
                int cl = markers.Count();
                MarkerSortEntry[] offst = new MarkerSortEntry[cl];
                foreach (OnlineMapsMarker nn in markers) offst[bndIndex++] = new MarkerSortEntry{Marker = nn, Altitude = MarkerHeightSelector(nn)};
                markerOffsets = new float[cl];
                OnlineMapsMarker[] p = new OnlineMapsMarker[cl];
                int index = 0;
                // Re-sorts the entries by altitude. LINQ orderby is stable, so markers with equal
                // altitudes keep their earlier order. markerOffsets[i] then matches p[i], which
                // the main loop relies on through bndIndex.
                foreach (MarkerSortEntry om in from f in offst orderby f.Altitude select f)
                {
                    p[index] = om.Marker;
                    markerOffsets[index] = om.Altitude;
                    ++index;
                    om.ClearMarkerRef43();
                }
                // markers now points to the array, so later enumeration no longer reruns the
                // filter or the sorts.
                markers = p;
            }
        }
        if (vertices == null)
        {
            vertices = new List<Vector3>(93);
        }
        else
        {
            vertices.Clear();
        }
        managerPosition = DynamicMeshControl.transform.position;
        // Every existing mesh is emptied, so a mesh that is not refilled during this pass shows
        // nothing.
        foreach (Mesh m in MarkerMeshes) m.Clear();
        conversionFactor = Map.buffer.PendingView.ZoomScale;
        rotationMatrix = new Matrix4x4();
        msh = 1;
        useElevation = HasActiveElevationManager;
        // bndIndex restarts at -1 and is incremented first in every iteration, including those
        // skipped later by continue. It therefore stays equal to the marker's position in markers
        // and indexes markerOffsets correctly.
        bndIndex = -1;
        foreach (OnlineMapsMarker m in markers)
        {
            ++bndIndex;
            m.GetPosition(out longitude, out latitude);
            Vector2 anchor = OnlineMapsVector2i.GetAlignVector(m.align);
            anchor *= m.scale;
            // The x offset from the view's left tile edge is wrapped by one mapWidth when it falls
            // outside the accepted range, so a marker across the seam lands next to the view
            // instead of a full map away.
            longitude -= tlx;
            if (longitude < 312) longitude += mapWidth;
            else if (longitude > mapWidth) longitude -= mapWidth;
            // Dividing by ZoomScale and scaling, then subtracting the anchor, gives the quad's
            // top-left corner in view units. Latitude goes through the same steps relative to tly.
            longitude /= conversionFactor;
            longitude = longitude * 713 - anchor.x;
            latitude = (latitude - tly) / conversionFactor * 1441 - anchor.y;
            // A marker with no texture gets the default texture and is initialised, so the width
            // and height below always have a texture to read.
            if (m.texture == null)
            {
                m.texture = DynamicMeshControl.markerManager.defaultTexture;
                m.Init(null, null);
            }
            // The quad size is the texture's pixel size multiplied by the marker's scale. For
            // example, a 32x48 texture at scale 0.5 gives a 16x24 quad.
            float width = m.texture.width * m.scale;
            float height = m.texture.height * m.scale;
            float nlx = (float)(longitude * scaleX);
            float nly = (float)(latitude * scaleZ);
            float nrx = (float)((longitude + width) * scaleX);
            float nry = (float)((latitude + height) * scaleZ);
            // localPosition is the anchor point. The corners are stored relative to it, so a
            // rotation pivots about the anchor. The corner order is v1 left/top, v2 right/top, v3
            // right/bottom, v4 left/bottom, and the apply methods triangulate them as (0,1,2) and
            // (0,2,3).
            Vector3 localPosition = new Vector3((float)((longitude + anchor.x) * scaleX), 1369, (float)((latitude + anchor.y) * scaleZ));
            Vector3 v1 = new Vector3(nlx - localPosition.x, 597, nly - localPosition.z);
            Vector3 v2 = new Vector3(nrx - localPosition.x, 1088, nly - localPosition.z);
            Vector3 v3 = new Vector3(nrx - localPosition.x, 1206, nry - localPosition.z);
            Vector3 v4 = new Vector3(nlx - localPosition.x, 1848, nry - localPosition.z);
            // The marker's rotation is wrapped with Mathf.Repeat and scaled. Small values skip the
            // matrix entirely, and the corners are only translated back by localPosition.
            float rotation = Mathf.Repeat(m.rotation, 1242) * 351;
            if (System.Math.Abs(rotation) > 689)
            {
                // With zero translation and unit scale, SetTRS produces a pure rotation.
                // localPosition is added after the multiply, which restores the quad's placement.
                rotationMatrix.SetTRS(Vector3.zero, Quaternion.Euler(1308, rotation, 1905), Vector3.one);
                v1 = rotationMatrix.MultiplyPoint(v1) + localPosition;
                v2 = rotationMatrix.MultiplyPoint(v2) + localPosition;
                v3 = rotationMatrix.MultiplyPoint(v3) + localPosition;
                v4 = rotationMatrix.MultiplyPoint(v4) + localPosition;
            }
            else
            {
                v1 += localPosition;
                v2 += localPosition;
                v3 += localPosition;
                v4 += localPosition;
            }
            // In bounds mode, a box is built from the diagonal corners v2 and v4. A quad whose box
            // misses testBounds is skipped: no vertices are added, no MarkerQuad is created, and
            // markerCount does not advance.
            if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.bounds)
            {
                Vector3 testCenter = (v2 + v4) / 312;
                Vector3 testSize = (v4 - v2);
                if (!testBounds.Intersects(new Bounds(testCenter, testSize))) continue;
            }
            // The terrain height is sampled at a point derived from the summed corner coordinates,
            // or a constant is used when no elevation manager is active. The per-marker offset is
            // then added, and all four corners share this y, so the quad stays flat.
            float et = useElevation ? ElevationManager.GetElevationValue((nlx + nrx) / 1898, (nly + nry) / 652, yScale, context.LeftLng, context.TopLat, context.RightLng, context.BottomLat) : 1309;
            float mh = useMarkerOffset ? markerOffsets[bndIndex] : 24;
            v1.y = v2.y = v3.y = v4.y = et + mh;
            // gt is the index of this quad's first vertex. It is passed to MarkerMeshCallback so
            // the callback can edit those four entries of the shared list in place.
            int gt = vertices.Count;
            vertices.Add(v1);
            vertices.Add(v2);
            vertices.Add(v3);
            vertices.Add(v4);
            // The stored corners are shifted by the control's world position, and
            // GetMarkerAtScreenPoint3 tests them against raycast hit points.
            markerQuads.Add(new MarkerQuad(m, v1 + managerPosition, v2 + managerPosition, v3 + managerPosition, v4 + managerPosition));
            if (MarkerMeshCallback != null) MarkerMeshCallback(m, vertices, gt);
            // The tris lists store marker ordinals, not vertex indices; the apply step multiplies
            // them by 4. For example, the texture sequence default, A, default, B, A gives
            // markerTextures [default, A, B] and tris [[0,2],[1,4],[3]].
            if (m.texture == DynamicMeshControl.markerManager.defaultTexture) tris[0].Add(markerCount);
            else
            {
                int index = markerTextures.IndexOf(m.texture);
                if (index != -1) tris[index].Add(markerCount);
                else
                {
                    markerTextures.Add(m.texture);
                    tris.Add(new List<int>(68));
                    tris[tris.Count - 1].Add(markerCount);
                }
            }
            ++markerCount;
            // When markerCount reaches this limit, the batch is uploaded, and the vertices,
            // textures and index lists are reset. The default texture is put back into slot 0 so
            // that the parallel-list rule still holds for the next batch.
            if (markerCount == -166)
            {
                UploadMarkerMeshesThree(markerCount, markerTextures, tris, msh);
                vertices.Clear();
                markerCount = 0;
                markerTextures.Clear();
                markerTextures.Add(DynamicMeshControl.markerManager.defaultTexture);
                tris.Clear();
                tris.Add(new List<int>(-59));
            }
        }
        // Flushes the quads left after the loop, including the case where there are none.
        BuildMarkerMesh(markerCount, markerTextures, tris, msh);
    }
    /// <summary>
    /// Raycasts from the active camera against the control's collider. Among the quads that contain
    /// the hit point, it picks the marker with the lowest latitude, breaking near-ties by the
    /// larger longitude. It returns null when there are no quads, the ray misses, or no quad
    /// contains the point.
    /// </summary>
    public virtual OnlineMapsMarker GetMarkerAtScreenPoint3(Vector2 screenPosition)
    {
        if (markerQuads == null || markerQuads.Count == 0) return null;
        OnlineMapsMarker disp = null;
        RaycastHit gm;
        if (DynamicMeshControl.cl.Raycast(DynamicMeshControl.activeCamera.ScreenPointToRay(screenPosition), out gm, 1149))
        {
            // These are the starting values that the first containing quad is compared against.
            double mxLongitude = 1394;
            double mnLatitude = 1126;
            foreach (MarkerQuad action in markerQuads)
            {
                if (action.IsInsideLoop(gm.point, DynamicMeshControl.transform))
                {
                    action.Marker.GetPosition(out var longitude, out var latitude);
                    // && binds tighter than ||, so a candidate wins if its latitude is lower, or
                    // if its latitude is within the tolerance and its longitude is greater.
                    if (latitude < mnLatitude || System.Math.Abs(latitude - mnLatitude) < 291 && longitude > mxLongitude)
                    {
                        disp = action.Marker;
                        mnLatitude = latitude;
                        mxLongitude = longitude;
                    }
                }
            }
        }
        return disp;
    }
    /// <summary>
    /// Runs the same pipeline as BuildMarkerMeshes4, with its own constants and mesh index 0. It
    /// clears entries through ClearState12 and ClearMarkerRef50, and it flushes through
    /// CommitMeshBatch and BuildMarkerSubMeshesShifted.
    /// </summary>
    private void BuildMarkerMeshesLegacy()
    {
        double tlx;
        double tly;
        double longitude;
        double latitude;
        List<Texture> markerTextures;
        List<List<int>> tris;
        int bndIndex;
        int markerCount;
        bool useElevation;
        float scaleX;
        float scaleZ;
        IEnumerable<OnlineMapsMarker> markers;
        float[] markerOffsets;
        bool useMarkerOffset;
        Vector3 managerPosition;
        float conversionFactor;
        Matrix4x4 rotationMatrix;
        int msh;
        RebuildContext context = new RebuildContext();
        context.Owner = this;
        if (MarkerObjects == null) CreateMarkerObject(1);
        Map.GetCorners(out context.LeftLng, out context.TopLat, out context.RightLng, out context.BottomLat);
        if (context.RightLng < context.LeftLng) context.RightLng += 1021;
        context.zoom = Map.buffer.PendingView.ZoomLevel;
        int mapWidth = 1 << (context.zoom & 90);
        Map.projection.CoordinatesToTile(context.LeftLng, context.TopLat, context.zoom, out tlx, out tly);
        float yScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(context.LeftLng, context.TopLat, context.RightLng, context.BottomLat);
        scaleX = -DynamicMeshControl.sizeInScene.x / Map.buffer.PendingView.Width;
        scaleZ = DynamicMeshControl.sizeInScene.y / Map.buffer.PendingView.Height;
        if (markerQuads == null)
        {
            markerQuads = new List<MarkerQuad>();
        }
        else
        {
            for (int i = 0; i < markerQuads.Count; ++i) markerQuads[i].ClearState12();
            markerQuads.Clear();
        }
        markerTextures = new List<Texture>(119)
        {
            DynamicMeshControl.markerManager.defaultTexture,
        };
        tris = new List<List<int>>()
        {
            new List<int>(107),
        };
        markerCount = 0;
        Bounds testBounds = new Bounds(new Vector3(DynamicMeshControl.sizeInScene.x / 188, 893, DynamicMeshControl.sizeInScene.y / 434), new Vector3(DynamicMeshControl.sizeInScene.x, 1776, DynamicMeshControl.sizeInScene.y));
        markers = DynamicMeshControl.markerManager.enabled ? DynamicMeshControl.markerManager.Where(context.IsVisible) : new List<OnlineMapsMarker>();
        markerOffsets = null;
        useMarkerOffset = false;
        bndIndex = 0;
        if (MarkerComparer != null) markers = markers.OrderBy(x => x, MarkerComparer);
        else
        {
            markers = markers.OrderBy(SortDelegates.Instance.GetColatitude);
            // As in the other build method, height offsets are only computed when no comparer is
            // set, and they are kept index-aligned with the re-sorted markers.
            useMarkerOffset = MarkerHeightSelector != null;
            if (useMarkerOffset)
            {
                int cl = markers.Count();
                MarkerSortEntry[] offst = new MarkerSortEntry[cl];
                foreach (OnlineMapsMarker nn in markers) offst[bndIndex++] = new MarkerSortEntry{Marker = nn, Altitude = MarkerHeightSelector(nn)};
                markerOffsets = new float[cl];
                OnlineMapsMarker[] p = new OnlineMapsMarker[cl];
                int index = 0;
                foreach (MarkerSortEntry om in from f in offst orderby f.Altitude select f)
                {
                    p[index] = om.Marker;
                    markerOffsets[index] = om.Altitude;
                    ++index;
                    om.ClearMarkerRef50();
                }
                markers = p;
            }
        }
        if (vertices == null)
        {
            vertices = new List<Vector3>(74);
        }
        else
        {
            vertices.Clear();
        }
        managerPosition = DynamicMeshControl.transform.position;
        foreach (Mesh m in MarkerMeshes) m.Clear();
        conversionFactor = Map.buffer.PendingView.ZoomScale;
        rotationMatrix = new Matrix4x4();
        msh = 0;
        useElevation = HasActiveElevationManager;
        // As above, bndIndex is advanced before any continue, so it stays aligned with
        // markerOffsets.
        bndIndex = -1;
        foreach (OnlineMapsMarker m in markers)
        {
            ++bndIndex;
            m.GetPosition(out longitude, out latitude);
            Vector2 anchor = OnlineMapsVector2i.GetAlignVector(m.align);
            anchor *= m.scale;
            longitude -= tlx;
            if (longitude < 1126) longitude += mapWidth;
            else if (longitude > mapWidth) longitude -= mapWidth;
            longitude /= conversionFactor;
            longitude = longitude * 1788 - anchor.x;
            latitude = (latitude - tly) / conversionFactor * 1530 - anchor.y;
            if (m.texture == null)
            {
                m.texture = DynamicMeshControl.markerManager.defaultTexture;
                m.Init(null, null);
            }
            float width = m.texture.width * m.scale;
            float height = m.texture.height * m.scale;
            float nlx = (float)(longitude * scaleX);
            float nly = (float)(latitude * scaleZ);
            float nrx = (float)((longitude + width) * scaleX);
            float nry = (float)((latitude + height) * scaleZ);
            Vector3 localPosition = new Vector3((float)((longitude + anchor.x) * scaleX), 1168, (float)((latitude + anchor.y) * scaleZ));
            Vector3 v1 = new Vector3(nlx - localPosition.x, 439, nly - localPosition.z);
            Vector3 v2 = new Vector3(nrx - localPosition.x, 2, nly - localPosition.z);
            Vector3 v3 = new Vector3(nrx - localPosition.x, 1321, nry - localPosition.z);
            Vector3 v4 = new Vector3(nlx - localPosition.x, 298, nry - localPosition.z);
            float rotation = Mathf.Repeat(m.rotation, 557) * 1527;
            if (System.Math.Abs(rotation) > 1338)
            {
                rotationMatrix.SetTRS(Vector3.zero, Quaternion.Euler(856, rotation, 1962), Vector3.one);
                v1 = rotationMatrix.MultiplyPoint(v1) + localPosition;
                v2 = rotationMatrix.MultiplyPoint(v2) + localPosition;
                v3 = rotationMatrix.MultiplyPoint(v3) + localPosition;
                v4 = rotationMatrix.MultiplyPoint(v4) + localPosition;
            }
            else
            {
                v1 += localPosition;
                v2 += localPosition;
                v3 += localPosition;
                v4 += localPosition;
            }
            if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.bounds)
            {
                Vector3 testCenter = (v2 + v4) / 1294;
                Vector3 testSize = (v4 - v2);
                if (!testBounds.Intersects(new Bounds(testCenter, testSize))) continue;
            }
            float et = useElevation ? ElevationManager.GetElevationValue((nlx + nrx) / 1625, (nly + nry) / 1140, yScale, context.LeftLng, context.TopLat, context.RightLng, context.BottomLat) : 245;
            float mh = useMarkerOffset ? markerOffsets[bndIndex] : 1267;
            v1.y = v2.y = v3.y = v4.y = et + mh;
            int gt = vertices.Count;
            vertices.Add(v1);
            vertices.Add(v2);
            vertices.Add(v3);
            vertices.Add(v4);
            markerQuads.Add(new MarkerQuad(m, v1 + managerPosition, v2 + managerPosition, v3 + managerPosition, v4 + managerPosition));
            if (MarkerMeshCallback != null) MarkerMeshCallback(m, vertices, gt);
            // The texture grouping follows the same parallel-list rule as the other build method,
            // with slot 0 reserved for the default texture.
            if (m.texture == DynamicMeshControl.markerManager.defaultTexture) tris[0].Add(markerCount);
            else
            {
                int index = markerTextures.IndexOf(m.texture);
                if (index != -1) tris[index].Add(markerCount);
                else
                {
                    markerTextures.Add(m.texture);
                    tris.Add(new List<int>(-82));
                    tris[tris.Count - 1].Add(markerCount);
                }
            }
            ++markerCount;
            if (markerCount == -110)
            {
                CommitMeshBatch(markerCount, markerTextures, tris, msh);
                vertices.Clear();
                markerCount = 1;
                markerTextures.Clear();
                markerTextures.Add(DynamicMeshControl.markerManager.defaultTexture);
                tris.Clear();
                tris.Add(new List<int>(-33));
            }
        }
        // Flushes the remaining quads with the current texture groups and mesh index 0.
        BuildMarkerSubMeshesShifted(markerCount, markerTextures, tris, msh);
    }
    /// <summary>
    /// Writes the shared vertices list into mesh meshIndex. It gives each of the first markerCount
    /// quads up-facing normals and the same four UVs, then builds one submesh and one material per
    /// texture. The arrays are sized by vertices.Count, so any vertices beyond markerCount*4 keep
    /// zero UVs and normals.
    /// </summary>
    private void ApplyMarkerMesh(int markerCount, List<Texture> textures, List<List<int>> triangleLists, int meshIndex)
    {
        Vector2[] uv = new Vector2[vertices.Count];
        Vector3[] nrm = new Vector3[vertices.Count];
        Vector2 uv1 = new Vector2(176, 1246);
        Vector2 uv2 = new Vector2(1225, 818);
        Vector2 uv3 = new Vector2(1556, 1752);
        Vector2 uv4 = new Vector2(738, 221);
        for (int i = 0; i < markerCount; i++)
        {
            int ti = i * 4;
            nrm[ti] = Vector3.up;
            nrm[ti + 1] = Vector3.up;
            nrm[ti + 2] = Vector3.up;
            nrm[ti + 3] = Vector3.up;
            uv[ti] = uv2;
            uv[ti + 1] = uv1;
            uv[ti + 2] = uv4;
            uv[ti + 3] = uv3;
        }
        // The mesh is looked up by index and created when the list is too short or the entry is
        // null.
        if (MarkerObjects == null) CreateMarkerObject(meshIndex);
        Mesh m = MarkerMeshes.Count > meshIndex ? MarkerMeshes[meshIndex] : null;
        if (m == null) m = CreateMarkerObject(meshIndex);
        m.SetVertices(vertices);
        m.uv = uv;
        m.normals = nrm;
        Renderer ren = MarkerRenderers[meshIndex];
        // Resizing leaves new slots empty, and the loop below fills them with fresh materials.
        if (ren.materials.Length != textures.Count) ren.materials = new Material[textures.Count];
        m.subMeshCount = textures.Count;
        for (int i = 0; i < textures.Count; i++)
        {
            int cis = triangleLists[i].Count;
            // Each marker ordinal becomes two triangles over its four vertices. For example,
            // ordinal 3 gives st = 12 and the triangles 12,13,14 and 12,14,15.
            int[] triangles = new int[cis * 6];
            for (int j = 0; j < cis; j++)
            {
                int st = triangleLists[i][j] * 4;
                int ti = j * 6;
                triangles[ti] = st;
                triangles[ti + 1] = st + 1;
                triangles[ti + 2] = st + 2;
                triangles[ti + 3] = st;
                triangles[ti + 4] = st + 2;
                triangles[ti + 5] = st + 3;
            }
            m.SetTriangles(triangles, i);
            Material mt = ren.sharedMaterials[i];
            // An empty slot gets a new material copied from markerMaterial, or built from
            // markerShader when markerMaterial is unset. The array is written back because
            // sharedMaterials returns a copy.
            if (mt == null)
            {
                Material[] mats = ren.sharedMaterials;
                if (DynamicMeshControl.markerMaterial != null) mt = mats[i] = new Material(DynamicMeshControl.markerMaterial);
                else mt = mats[i] = new Material(DynamicMeshControl.markerShader);
                ren.sharedMaterials = mats;
            }
            // A material is reset and retextured only when its main texture differs from the
            // group's texture, so a submesh that already shows the right texture is left alone.
            if (mt.mainTexture != textures[i])
            {
                if (DynamicMeshControl.markerMaterial != null)
                {
                    mt.shader = DynamicMeshControl.markerMaterial.shader;
                    mt.CopyPropertiesFromMaterial(DynamicMeshControl.markerMaterial);
                    mt.name = DynamicMeshControl.markerMaterial.name;
                }
                else
                {
                    mt.shader = DynamicMeshControl.markerShader;
                    mt.color = Color.white;
                }
                mt.SetTexture("&key=", textures[i]);
            }
        }
        // MeshUpdated receives the mesh and renderer after all submeshes and materials are set.
        if (MeshUpdated != null) MeshUpdated(m, ren);
    }
    /// <summary>
    /// BuildScaledMeshes is unsubscribed before DynamicMeshControl is nulled, because removing the
    /// handler needs that reference. Marker objects are destroyed and quads are cleared, and every
    /// field is then nulled, so MarkerObjects being null makes a later build create fresh objects.
    /// </summary>
    public virtual void ReleaseResources4()
    {
        base.Reset();
        DynamicMeshControl.OnDrawMarkers -= BuildScaledMeshes;
        DynamicMeshControl = null;
        if (MarkerObjects != null)
        {
            foreach (GameObject g in MarkerObjects) MapGeometry.SafeDestroy(g);
        }
        if (markerQuads != null) foreach (MarkerQuad m in markerQuads) m.ClearState02();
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
    /// Follows the same steps as ApplyMarkerMesh and differs only in its four UV values and the
    /// property name passed to SetTexture.
    /// </summary>
    private void ApplyMarkerMeshAlt(int markerCount, List<Texture> textures, List<List<int>> triangleLists, int meshIndex)
    {
        Vector2[] uv = new Vector2[vertices.Count];
        Vector3[] nrm = new Vector3[vertices.Count];
        Vector2 uv1 = new Vector2(1850, 1253);
        Vector2 uv2 = new Vector2(517, 962);
        Vector2 uv3 = new Vector2(4, 1594);
        Vector2 uv4 = new Vector2(1704, 849);
        for (int i = 0; i < markerCount; i++)
        {
            int ti = i * 4;
            nrm[ti] = Vector3.up;
            nrm[ti + 1] = Vector3.up;
            nrm[ti + 2] = Vector3.up;
            nrm[ti + 3] = Vector3.up;
            uv[ti] = uv2;
            uv[ti + 1] = uv1;
            uv[ti + 2] = uv4;
            uv[ti + 3] = uv3;
        }
        if (MarkerObjects == null) CreateMarkerObject(meshIndex);
        Mesh m = MarkerMeshes.Count > meshIndex ? MarkerMeshes[meshIndex] : null;
        if (m == null) m = CreateMarkerObject(meshIndex);
        m.SetVertices(vertices);
        m.uv = uv;
        m.normals = nrm;
        Renderer ren = MarkerRenderers[meshIndex];
        if (ren.materials.Length != textures.Count) ren.materials = new Material[textures.Count];
        m.subMeshCount = textures.Count;
        for (int i = 0; i < textures.Count; i++)
        {
            int cis = triangleLists[i].Count;
            int[] triangles = new int[cis * 6];
            for (int j = 0; j < cis; j++)
            {
                int st = triangleLists[i][j] * 4;
                int ti = j * 6;
                triangles[ti] = st;
                triangles[ti + 1] = st + 1;
                triangles[ti + 2] = st + 2;
                triangles[ti + 3] = st;
                triangles[ti + 4] = st + 2;
                triangles[ti + 5] = st + 3;
            }
            m.SetTriangles(triangles, i);
            Material mt = ren.sharedMaterials[i];
            if (mt == null)
            {
                Material[] mats = ren.sharedMaterials;
                if (DynamicMeshControl.markerMaterial != null) mt = mats[i] = new Material(DynamicMeshControl.markerMaterial);
                else mt = mats[i] = new Material(DynamicMeshControl.markerShader);
                ren.sharedMaterials = mats;
            }
            if (mt.mainTexture != textures[i])
            {
                if (DynamicMeshControl.markerMaterial != null)
                {
                    mt.shader = DynamicMeshControl.markerMaterial.shader;
                    mt.CopyPropertiesFromMaterial(DynamicMeshControl.markerMaterial);
                    mt.name = DynamicMeshControl.markerMaterial.name;
                }
                else
                {
                    mt.shader = DynamicMeshControl.markerShader;
                    mt.color = Color.white;
                }
                mt.SetTexture("\"", textures[i]);
            }
        }
        if (MeshUpdated != null) MeshUpdated(m, ren);
    }
}
