/*
 * Turns the map's visible markers into flat textured quads spread over one or more meshes, and
 * resolves a screen point to the marker under it. Both rebuild methods follow the same path: read
 * the view corners and zoom, filter and order the markers, convert each to scene units, build and
 * optionally rotate its four corners, record a MarkerQuad for picking, and group marker slots by
 * texture before handing each batch to a mesh-building method. The fields vertices, markerQuads
 * and MarkerMeshes are reused across rebuilds and cleared at the start of each one. The picking
 * methods read the markerQuads left by the most recent rebuild, and ReleaseAll tears all of this
 * state down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class MarkerMeshLayer2 : MarkerMeshLayer
{
    /// <summary>
    /// Undoes the layer's setup by resetting the base, detaching from the draw event, destroying
    /// marker objects, disposing hit areas and nulling every cached list and callback.
    /// </summary>
    public virtual void ReleaseAll()
    {
        base.Reset();

        // The handler must be removed while DynamicMeshControl is still set; after the reference
        // is nulled the subscription can no longer be reached and Build2DMarkers would stay
        // attached to the event.
        DynamicMeshControl.OnDrawMarkers -= Build2DMarkers;
        DynamicMeshControl = null;

        // MarkerObjects and markerQuads stay null until a rebuild creates them, so both loops are
        // guarded.
        if (MarkerObjects != null)
        {
            foreach (GameObject o in MarkerObjects)
            {
                MapGeometry.SafeDestroy(o);
            }
        }

        if (markerQuads != null)
        {
            foreach (MarkerQuad info in markerQuads)
            {
                info.DisposeHitArea();
            }
        }

        // Nulling these makes the lazy checks in the rebuild methods (MarkerObjects == null,
        // markerQuads == null, vertices == null) allocate fresh objects instead of reusing
        // released ones.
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
    /// Casts a ray from the active camera through the screen point against the control's collider,
    /// then among the quads containing the hit point keeps the marker with the smallest y position,
    /// breaking exact ties by the larger x.
    /// </summary>
    public virtual OnlineMapsMarker GetMarkerAtScreenPoint(Vector2 screenPosition)
    {
        // Returning before the raycast means an empty layer never touches the collider or camera.
        if (markerQuads == null || markerQuads.Count == 0) return null;

        OnlineMapsMarker marker = null;

        RaycastHit hit;
        if (DynamicMeshControl.cl.Raycast(DynamicMeshControl.activeCamera.ScreenPointToRay(screenPosition), out hit, 1046f))
        {
            // These are the starting bounds a candidate must beat; after a match, maxYInScene
            // holds the best y so far and minYInScene holds that marker's x, not a y.
            double minYInScene = 421, maxYInScene = 559;
            foreach (MarkerQuad info in markerQuads)
            {
                // Quad corners are stored offset by the control's position, so the hit point is
                // tested against them together with the control's transform.
                if (info.IsInsideLoop(hit.point, DynamicMeshControl.transform))
                {
                    double yInScene, xInScene;
                    info.Marker.GetPosition(out xInScene, out yInScene);

                    // Example: hits at y 3.0 and y 2.5 give the y 2.5 marker; two hits both at y
                    // 2.5 with x 10 and x 12 give the x 12 marker, because the tie compares x
                    // against the stored best x.
                    if (yInScene < maxYInScene || (Math.Abs(yInScene - maxYInScene) < double.Epsilon && xInScene > minYInScene))
                    {
                        marker = info.Marker;
                        maxYInScene = yInScene;
                        minYInScene = xInScene;
                    }
                }
            }
        }

        return marker;
    }

    /// <summary>
    /// Same selection as GetMarkerAtScreenPoint, but with its own ray length and its own starting
    /// bounds for y and x.
    /// </summary>
    public virtual OnlineMapsMarker FindMarkerAtScreenPoint(Vector2 screenPosition)
    {
        if (markerQuads == null || markerQuads.Count == 0) return null;

        OnlineMapsMarker marker = null;

        RaycastHit hit;
        if (DynamicMeshControl.cl.Raycast(DynamicMeshControl.activeCamera.ScreenPointToRay(screenPosition), out hit, 405f))
        {
            double minYInScene = 649, maxYInScene = 432;
            foreach (MarkerQuad info in markerQuads)
            {
                if (info.IsInsideLoop(hit.point, DynamicMeshControl.transform))
                {
                    double yInScene, xInScene;
                    info.Marker.GetPosition(out xInScene, out yInScene);

                    if (yInScene < maxYInScene || (Math.Abs(yInScene - maxYInScene) < double.Epsilon && xInScene > minYInScene))
                    {
                        marker = info.Marker;
                        maxYInScene = yInScene;
                        minYInScene = xInScene;
                    }
                }
            }
        }
        return marker;
    }

    /// <summary>
    /// Fills the mesh at meshIndex from the shared vertices list, which must hold four consecutive
    /// corners per marker; indices[i] lists the marker slots drawn with markerTextures[i], and each
    /// texture becomes one submesh with its own material.
    /// </summary>
    private void BuildMeshSubmeshes(int numMarkers, List<Texture> markerTextures, List<List<int>> indices, int meshIndex)
    {
        // UVs and normals are sized to the whole vertex list, so numMarkers * 4 must not exceed
        // vertices.Count or the loop below runs past the arrays.
        Vector2[] uv = new Vector2[vertices.Count];
        Vector3[] normals = new Vector3[vertices.Count];

        Vector2 tl = new Vector2(143, 1255);
        Vector2 br = new Vector2(917, 1466);
        Vector2 brError = new Vector2(1489, 1756);
        Vector2 tlError = new Vector2(1637, 1204);

        // Every quad gets upward normals and the same four UV corners in A, B, C, D order.
        for (int i = 0; i < numMarkers; i++)
        {
            int index = i * 4;
            normals[index] = Vector3.up;
            normals[index + 1] = Vector3.up;
            normals[index + 2] = Vector3.up;
            normals[index + 3] = Vector3.up;

            uv[index] = br;
            uv[index + 1] = tl;
            uv[index + 2] = tlError;
            uv[index + 3] = brError;
        }

        // If no marker object exists yet one is created, and a missing mesh at this index is
        // created as well, so later batches get their own mesh.
        if (MarkerObjects == null) CreateMarkerObject(meshIndex);
        Mesh mesh = MarkerMeshes.Count > meshIndex ? MarkerMeshes[meshIndex] : null;
        if (mesh == null) mesh = CreateMarkerObject(meshIndex);
        mesh.SetVertices(vertices);
        mesh.uv = uv;
        mesh.normals = normals;

        Renderer meshRenderer = MarkerRenderers[meshIndex];
        // The material array is resized to one entry per texture; the new entries start null and
        // are filled in by the loop below.
        if (meshRenderer.materials.Length != markerTextures.Count)
        {
            meshRenderer.materials = new Material[markerTextures.Count];
        }
        // Submesh i is drawn with material i, so the submesh count has to match the texture count.
        mesh.subMeshCount = markerTextures.Count;

        for (int i = 0; i < markerTextures.Count; i++)
        {
            int count = indices[i].Count;
            int[] sub_tr = new int[count * 6];
            for (int j = 0; j < count; j++)
            {
                // Marker slot t starts at vertex t*4; for slot 2 that is vertices 8 to 11, giving
                // triangles (8,9,10) and (8,10,11), which together cover the quad A-B-C-D.
                int t = indices[i][j] * 4;
                int o = j * 6;
                sub_tr[o] = t;
                sub_tr[o + 1] = t + 1;
                sub_tr[o + 2] = t + 2;

                sub_tr[o + 3] = t;
                sub_tr[o + 4] = t + 2;
                sub_tr[o + 5] = t + 3;
            }
            mesh.SetTriangles(sub_tr, i);

            Material mat = meshRenderer.materials[i];
            if (mat == null)
            {
                // Renderer.materials returns a copy of the array, so the whole array is fetched,
                // edited and assigned back for the new material to take effect.
                Material[] rendererMaterials = meshRenderer.materials;
                if (DynamicMeshControl.markerMaterial != null)
                {
                    mat = rendererMaterials[i] = new Material(DynamicMeshControl.markerMaterial);
                }
                else
                {
                    mat = rendererMaterials[i] = new Material(DynamicMeshControl.markerShader);
                }
                meshRenderer.materials = rendererMaterials;
            }
            // Materials whose texture already matches are left as they are, so a rebuild does not
            // recopy shader and properties on every call.
            if (mat.mainTexture != markerTextures[i])
            {
                if (DynamicMeshControl.markerMaterial != null)
                {
                    // With a marker material set, its shader, properties and name are copied;
                    // otherwise only the fallback shader and a white color are applied.
                    mat.shader = DynamicMeshControl.markerMaterial.shader;
                    mat.CopyPropertiesFromMaterial(DynamicMeshControl.markerMaterial);
                    mat.name = DynamicMeshControl.markerMaterial.name;
                }
                else
                {
                    mat.shader = DynamicMeshControl.markerShader;
                    mat.color = Color.white;
                }
                mat.SetTexture("&zagatselected", markerTextures[i]);
            }
        }

        // Listeners are notified once per mesh, after all submeshes and materials are in place.
        if (MeshUpdated != null)
        {
            MeshUpdated(mesh, meshRenderer);
        }
    }

    /// <summary>
    /// Rebuilds the marker meshes starting at mesh 0, flushing a batch every 36 markers.
    /// </summary>
    private void RebuildMarkersPrimary()
    {
        RebuildContext context = new RebuildContext();
        context.Owner = this;
        if (MarkerObjects == null) CreateMarkerObject(0);

        Map.GetCorners(out context.LeftLng, out context.TopLat, out context.RightLng, out context.BottomLat);
        // When the view crosses the antimeridian the right longitude is smaller than the left, so
        // 360 is added to keep the range continuous; for example, left 170 and right -170 become
        // 170 to 190.
        if (context.RightLng < context.LeftLng) context.RightLng += 360;

        context.Zoom = Map.zoom;

        // w is the number of tiles across the world at this zoom; zoom 3 gives 8.
        int w = 1 << context.Zoom;
        double tileX, tileY;
        // The view's top-left corner in tile coordinates becomes the origin that marker positions
        // are measured from.
        Map.projection.CoordinatesToTile(context.LeftLng, context.TopLat, context.Zoom, out tileX, out tileY);

        float elevationScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(context.LeftLng, context.TopLat, context.RightLng, context.BottomLat);

        // The x scale is negative, so marker x runs toward negative scene x, which matches
        // checkbounds being centred at -sizeInScene.x / 2.
        float sizeX = -DynamicMeshControl.sizeInScene.x / Map.tilesetSize.x;
        float sizeY = DynamicMeshControl.sizeInScene.y / Map.tilesetSize.y;

        // Existing quads have their hit areas recycled before the list is cleared, so the list is
        // reused rather than reallocated.
        if (markerQuads == null) markerQuads = new List<MarkerQuad>(DynamicMeshControl.markerManager.Count);
        else
        {
            for (int i = 0; i < markerQuads.Count; i++)
            {
                markerQuads[i].RecycleHitArea();
            }
            markerQuads.Clear();
        }

        // Slot 0 is always the default texture, so indices[0] collects every marker that uses it.
        List<Texture> markerTextures = new List<Texture>() { DynamicMeshControl.markerManager.defaultTexture };
        List<List<int>> indices = new List<List<int>>() { new List<int>() };
        int index = 0;

        Bounds checkbounds = new Bounds(new Vector3(DynamicMeshControl.sizeInScene.x / -2.0f, 0, DynamicMeshControl.sizeInScene.y / 2.0f), new Vector3(DynamicMeshControl.sizeInScene.x, 1.0f, DynamicMeshControl.sizeInScene.y));

        // A disabled marker manager gives an empty sequence, and the method still runs to the end
        // so the meshes are cleared and rebuilt empty.
        IEnumerable<OnlineMapsMarker> markers = DynamicMeshControl.markerManager.enabled ? DynamicMeshControl.markerManager.Where(context.IsVisible) : new List<OnlineMapsMarker>();

        float[] zCoords = null;
        bool sorted = false;

        int markerIndex = 0;

        // A custom comparer takes precedence; otherwise markers are ordered by colatitude, and
        // only then can the height selector reorder them by altitude.
        if (MarkerComparer != null)
        {
            markers = markers.OrderBy(marker => marker, MarkerComparer);
        }
        else
        {
            markers = markers.OrderBy<OnlineMapsMarker, double>(SortDelegates.Instance.GetColatitude);
            sorted = MarkerHeightSelector != null;

            if (sorted)
            {
                // Count() and the foreach below each enumerate the ordered query, once to size the
                // array and once to fill it.
                int count = markers.Count();
                MarkerSortEntry[] markerFs = new MarkerSortEntry[count];
                foreach (OnlineMapsMarker marker in markers)
                {
                    markerFs[markerIndex++] = new MarkerSortEntry() { Marker = marker, Altitude = MarkerHeightSelector(marker) };
                }

                zCoords = new float[count];
                OnlineMapsMarker[] tempMarkers = new OnlineMapsMarker[count];

                int i2 = 0;
                // LINQ OrderBy is stable, so markers with equal altitude keep their colatitude
                // order.
                foreach (MarkerSortEntry zMarker in markerFs.OrderBy(f => f.Altitude))
                {
                    tempMarkers[i2] = zMarker.Marker;
                    zCoords[i2] = zMarker.Altitude;
                    i2++;
                    zMarker.ClearMarkerRef45();
                }

                // tempMarkers[k] and zCoords[k] stay aligned, and markerIndex in the main loop
                // indexes zCoords by that position.
                markers = tempMarkers;
            }

        }

        if (vertices == null) vertices = new List<Vector3>(DynamicMeshControl.markerManager.Count);
        else vertices.Clear();
        Vector3 center = DynamicMeshControl.transform.position;

        // Every existing mesh is emptied, so meshes left over from an earlier, larger marker set
        // do not keep stale quads.
        foreach (Mesh m in MarkerMeshes)
        {
            m.Clear();
        }

        float tilesetmultiplierx = 360.0f / OnlineMapsTile.tileSize / w;

        Matrix4x4 matrix = new Matrix4x4();

        int meshIndex = 0;

        bool checkPositionY = HasActiveElevationManager;

        // markerIndex is reset to -1 and incremented at the top of each pass, so it counts skipped
        // markers too and stays in step with zCoords.
        markerIndex = -1;
        foreach (OnlineMapsMarker marker in markers)
        {
            markerIndex++;
            double mx, my;
            marker.GetPosition(out mx, out my);

            Vector2 offset = OnlineMapsVector2i.AlignToVector(marker.GetAlign());
            offset *= marker.scale;

            // Wraps the marker's tile x into [0, w) relative to the view origin; with w 8 and
            // tileX 7, a marker at tile x 1 gives -6 and then 2.
            mx -= tileX;
            if (mx < 0)
            {
                mx += w;
            }
            else if (mx >= w)
            {
                mx -= w;
            }
            mx /= tilesetmultiplierx;
            mx = mx * OnlineMapsTile.tileSize - offset.x;
            my = (my - tileY) / tilesetmultiplierx * OnlineMapsTile.tileSize - offset.y;

            // A marker without a texture is given the default one and resized, which changes the
            // marker itself and not just this build.
            if (marker.texture == null)
            {
                marker.texture = DynamicMeshControl.markerManager.defaultTexture;
                marker.SetupSize();
            }

            float width = marker.texture.width * marker.scale;
            float height = marker.texture.height * marker.scale;

            float tlx2 = (float)(mx * sizeX);
            float tly2 = (float)(my * sizeY);
            float brx2 = (float)((mx + width) * sizeX);
            float bry2 = (float)((my + height) * sizeY);

            // centre is the marker's anchor point, with the alignment offset added back, and the
            // corners are expressed relative to it so any rotation turns the quad around the
            // anchor.
            Vector3 centre = new Vector3((float)((mx + offset.x) * sizeX), 0, (float)((my + offset.y) * sizeY));

            Vector3 A = new Vector3 (tlx2 - centre.x, 0, tly2 - centre.z);
            Vector3 B = new Vector3(brx2 - centre.x, 0, tly2 - centre.z);
            Vector3 C = new Vector3(brx2 - centre.x, 0, bry2 - centre.z);
            Vector3 D = new Vector3(tlx2 - centre.x, 0, bry2 - centre.z);

            float rotationY = Mathf.Repeat(marker.rotation, 360) * 360;
            // When the rotation is zero the matrix is skipped and the corners are only moved back
            // to the anchor.
            if (Math.Abs(rotationY) > float.Epsilon)
            {
                matrix.SetTRS(Vector3.zero, Quaternion.Euler(0, rotationY, 0), Vector3.one);

                A = matrix.MultiplyPoint(A) + centre;
                B = matrix.MultiplyPoint(B) + centre;
                C = matrix.MultiplyPoint(C) + centre;
                D = matrix.MultiplyPoint(D) + centre;
            }
            else
            {
                A = A + centre;
                B = B + centre;
                C = C + centre;
                D = D + centre;
            }

            // In bounds mode, a quad that does not intersect the map area is skipped entirely and
            // gets no vertices, quad or index.
            if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.bounds)
            {
                Vector3 markerCenter = (B + D) / 2;
                Vector3 size = D - B;
                if (!checkbounds.Intersects(new Bounds(markerCenter, size)))
                {
                    continue;
                }
            }

            // Elevation is sampled at the quad's centre only when an elevation manager is active;
            // otherwise the quad sits at height 0.
            float elevationValue = checkPositionY ? ElevationSampler.GetElevationValue((tlx2 + brx2) / 2, (tly2 + bry2) / 2, elevationScale, context.LeftLng, context.TopLat, context.RightLng, context.BottomLat) : 0;

            float zStart = sorted ? zCoords[markerIndex] : 0;

            // All four corners share one height, so the quad stays flat and is lifted by elevation
            // plus its altitude-sort offset.
            A.y = B.y = C.y = D.y = elevationValue + zStart;

            // index2 is this quad's first vertex, so the callback can adjust exactly its four
            // vertices.
            int index2 = vertices.Count;

            vertices.Add(A); vertices.Add(B); vertices.Add(C); vertices.Add(D);

            // The stored corners are shifted by the control's world position, and the picking
            // methods test hits against them.
            markerQuads.Add(new MarkerQuad(marker, A + center, B + center, C + center, D + center));

            if (MarkerMeshCallback != null)
            {
                MarkerMeshCallback(marker, vertices, index2);
            }

            // index is the marker's slot within the current batch, not a vertex index; it is
            // grouped under the list for its texture.
            if (marker.texture == DynamicMeshControl.markerManager.defaultTexture)
            {
                indices[0].Add(index);
            }
            else
            {
                int i3 = markerTextures.IndexOf(marker.texture);

                if (i3 != -1)
                {
                    indices[i3].Add(index);
                }
                else
                {
                    // A texture seen for the first time in this batch gets a new slot at the end
                    // of markerTextures and a matching index list.
                    markerTextures.Add(marker.texture);
                    indices.Add(new List<int>(9));
                    indices[indices.Count - 1].Add(index);
                }
            }

            index++;
            // After 36 markers the batch is built into the current mesh, meshIndex advances, and
            // the lists are reset with the default texture back in slot 0.
            if (index == 36)
            {
                BuildMarkerMesh(index, markerTextures, indices, meshIndex);
                meshIndex++;
                vertices.Clear();
                index = 0;
                markerTextures.Clear();
                markerTextures.Add(DynamicMeshControl.markerManager.defaultTexture);
                indices.Clear();
                indices.Add(new List<int>(16));
            }
        }

        // The final batch is always built, including when index is 0 because no markers passed the
        // filters.
        BuildMarkerMesh(index, markerTextures, indices, meshIndex);
    }

    /// <summary>
    /// Follows the same steps as RebuildMarkersPrimary, but creates object 2, starts at mesh index
    /// 1, takes offsets from AlignToOffset and splits batches by vertex count instead of by marker
    /// count.
    /// </summary>
    private void RebuildMarkersSecondary()
    {
        RebuildContext context = new RebuildContext();
        context.Owner = this;
        if (MarkerObjects == null) CreateMarkerObject(2);

        Map.GetCorners(out context.LeftLng, out context.TopLat, out context.RightLng, out context.BottomLat);
        if (context.RightLng < context.LeftLng) context.RightLng += 360;

        context.Zoom = Map.zoom;

        int w = 1 << context.Zoom;
        double tileX, tileY;
        Map.projection.CoordinatesToTile(context.LeftLng, context.TopLat, context.Zoom, out tileX, out tileY);

        float elevationScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(context.LeftLng, context.TopLat, context.RightLng, context.BottomLat);

        float sizeX = -DynamicMeshControl.sizeInScene.x / Map.tilesetSize.x;
        float sizeY = DynamicMeshControl.sizeInScene.y / Map.tilesetSize.y;

        if (markerQuads == null) markerQuads = new List<MarkerQuad>(DynamicMeshControl.markerManager.Count);
        else
        {
            for (int i = 0; i < markerQuads.Count; i++)
            {
                // Existing quads are cleared with ClearState15 instead of having their hit areas
                // recycled.
                markerQuads[i].ClearState15();
            }
            markerQuads.Clear();
        }

        List<Texture> markerTextures = new List<Texture>() { DynamicMeshControl.markerManager.defaultTexture };
        List<List<int>> indices = new List<List<int>>() { new List<int>() };
        int index = 0;

        Bounds checkbounds = new Bounds(new Vector3(DynamicMeshControl.sizeInScene.x / -2.0f, 0, DynamicMeshControl.sizeInScene.y / 2.0f), new Vector3(DynamicMeshControl.sizeInScene.x, 1.0f, DynamicMeshControl.sizeInScene.y));

        IEnumerable<OnlineMapsMarker> markers = DynamicMeshControl.markerManager.enabled ? DynamicMeshControl.markerManager.Where(context.IsVisible) : new List<OnlineMapsMarker>();

        float[] zCoords = null;
        bool sorted = false;

        int markerIndex = 0;

        if (MarkerComparer != null)
        {
            markers = markers.OrderBy(marker => marker, MarkerComparer);
        }
        else
        {
            markers = markers.OrderBy<OnlineMapsMarker, double>(SortDelegates.Instance.GetColatitude);
            sorted = MarkerHeightSelector != null;

            if (sorted)
            {
                int count = markers.Count();
                MarkerSortEntry[] markerFs = new MarkerSortEntry[count];
                foreach (OnlineMapsMarker marker in markers)
                {
                    markerFs[markerIndex++] = new MarkerSortEntry() { Marker = marker, Altitude = MarkerHeightSelector(marker) };
                }

                zCoords = new float[count];
                OnlineMapsMarker[] tempMarkers = new OnlineMapsMarker[count];

                int i2 = 0;
                foreach (MarkerSortEntry zMarker in markerFs.OrderBy(f => f.Altitude))
                {
                    tempMarkers[i2] = zMarker.Marker;
                    zCoords[i2] = zMarker.Altitude;
                    i2++;
                    zMarker.ClearMarkerRef55();
                }

                markers = tempMarkers;
            }

        }

        if (vertices == null) vertices = new List<Vector3>(DynamicMeshControl.markerManager.Count);
        else vertices.Clear();
        Vector3 center = DynamicMeshControl.transform.position;

        foreach (Mesh m in MarkerMeshes)
        {
            m.Clear();
        }

        float tilesetmultiplierx = 360.0f / OnlineMapsTile.tileSize / w;

        Matrix4x4 matrix = new Matrix4x4();

        int meshIndex = 1;

        bool checkPositionY = HasActiveElevationManager;

        markerIndex = -1;
        foreach (OnlineMapsMarker marker in markers)
        {
            markerIndex++;
            double mx, my;
            marker.GetPosition(out mx, out my);

            Vector2 offset = OnlineMapsVector2i.AlignToOffset(marker.GetAlign());
            offset *= marker.scale;

            mx -= tileX;
            if (mx < 0)
            {
                mx += w;
            }
            else if (mx >= w)
            {
                mx -= w;
            }
            mx /= tilesetmultiplierx;
            mx = mx * OnlineMapsTile.tileSize - offset.x;
            my = (my - tileY) / tilesetmultiplierx * OnlineMapsTile.tileSize - offset.y;

            if (marker.texture == null)
            {
                marker.texture = DynamicMeshControl.markerManager.defaultTexture;
                marker.SetupSize();
            }

            float width = marker.texture.width * marker.scale;
            float height = marker.texture.height * marker.scale;

            float tlx2 = (float)(mx * sizeX);
            float tly2 = (float)(my * sizeY);
            float brx2 = (float)((mx + width) * sizeX);
            float bry2 = (float)((my + height) * sizeY);

            Vector3 centre = new Vector3((float)((mx + offset.x) * sizeX), 0, (float)((my + offset.y) * sizeY));

            Vector3 A = new Vector3(tlx2 - centre.x, 1, tly2 - centre.z);
            Vector3 B = new Vector3(brx2 - centre.x, 0, tly2 - centre.z);
            Vector3 C = new Vector3(brx2 - centre.x, 1, bry2 - centre.z);
            Vector3 D = new Vector3(tlx2 - centre.x, 0, bry2 - centre.z);

            float rotationY = Mathf.Repeat(marker.rotation, 360) * 360;
            if (Math.Abs(rotationY) > float.Epsilon)
            {
                matrix.SetTRS(Vector3.zero, Quaternion.Euler(0, rotationY, 0), Vector3.one);

                A = matrix.MultiplyPoint(A) + centre;
                B = matrix.MultiplyPoint(B) + centre;
                C = matrix.MultiplyPoint(C) + centre;
                D = matrix.MultiplyPoint(D) + centre;
            }
            else
            {
                A = A + centre;
                B = B + centre;
                C = C + centre;
                D = D + centre;
            }

            if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.bounds)
            {
                Vector3 markerCenter = (B + D) / 2;
                Vector3 size = D - B;
                if (!checkbounds.Intersects(new Bounds(markerCenter, size)))
                {
                    continue;
                }
            }

            float elevationValue = checkPositionY ? ElevationSampler.GetElevationValue((tlx2 + brx2) / 3, (tly2 + bry2) / 2, elevationScale, context.LeftLng, context.TopLat, context.RightLng, context.BottomLat) : 0;

            float zStart = sorted ? zCoords[markerIndex] : 0;

            // The y values given to the corners when they were built are overwritten here by
            // elevation plus the sort offset.
            A.y = B.y = C.y = D.y = elevationValue + zStart;

            int index2 = vertices.Count;

            vertices.Add(A); vertices.Add(B); vertices.Add(C); vertices.Add(D);

            markerQuads.Add(new MarkerQuad(marker, A + center, B + center, C + center, D + center));

            if (MarkerMeshCallback != null)
            {
                MarkerMeshCallback(marker, vertices, index2);
            }

            if (marker.texture == DynamicMeshControl.markerManager.defaultTexture)
            {
                indices[0].Add(index);
            }
            else
            {
                int i3 = markerTextures.IndexOf(marker.texture);

                if (i3 != -1)
                {
                    indices[i3].Add(index);
                }
                else
                {
                    markerTextures.Add(marker.texture);
                    indices.Add(new List<int>(18));
                    indices[indices.Count - 1].Add(index);
                }
            }

            index += 1;
            // A batch is flushed once the next quad would push the vertex count past 65535; after
            // 16383 quads there are 65532 vertices, and 65532 + 4 exceeds the limit.
            if (vertices.Count + 4 > ushort.MaxValue)
            {
                CommitMeshBatch(index, markerTextures, indices, meshIndex);
                meshIndex += 2;
                vertices.Clear();
                index = 0;
                markerTextures.Clear();
                markerTextures.Add(DynamicMeshControl.markerManager.defaultTexture);
                indices.Clear();
                indices.Add(new List<int>(103));
            }
        }

        // The last batch is handed to CommitBatchMeshesAlt, including when it holds no markers.
        CommitBatchMeshesAlt(index, markerTextures, indices, meshIndex);
    }
}
