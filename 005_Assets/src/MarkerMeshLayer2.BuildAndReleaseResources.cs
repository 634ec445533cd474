/*
 * Turns the marker manager's markers into batched quad meshes, finds the marker under a screen
 * point, and tears the layer down. A build pass filters and orders the markers and turns each one
 * into a four-vertex quad in the shared vertices list. It also records a MarkerQuad for hit
 * testing and groups quad indices by texture, so each texture becomes a submesh. Whenever the
 * vertex list reaches 65000, the batch is handed off with the next mesh index. RebuildMesh turns
 * one such batch into UVs, normals, triangles and per-submesh materials. GetMarkerAtScreenPoint4
 * reads the markerQuads left by the last build, and the three release methods each detach one
 * OnDrawMarkers handler before discarding the state the builds share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Class renders markers as meshes.
/// </summary>
public partial class MarkerMeshLayer2 : MarkerMeshLayer
{
    /// <summary>
    /// Fills the mesh at meshIndex from one batch. The first count quads in the vertices field get
    /// UVs and normals, and trianglesList[i] becomes submesh i, drawn with material i and
    /// textures[i]. textures and trianglesList must be the same length and parallel, as the build
    /// passes keep them. The UV and normal arrays are sized to the whole vertices list, so entries
    /// past count*4 keep zero values.
    /// </summary>
    private void RebuildMesh(int count, List<Texture> textures, List<List<int>> trianglesList, int meshIndex)
    {
        Vector2[] uv = new Vector2[vertices.Count];
        Vector3[] normals = new Vector3[vertices.Count];

        // In vertex order the four corners get (0,1), (1,1), (1,0) and (0,0), so each quad shows
        // its texture exactly once.
        Vector2 uvRT = new Vector2(1f, 1f), uvLT = new Vector2(0f, 1f), uvLB = new Vector2(0f, 0f), uvRB = new Vector2(1f, 0f);

        for (int i = 0; i < count; i++)
        {
            // Quad i owns vertices 4i to 4i+3; for example, quad 2 uses vertices 8 to 11. Normals
            // point up because the quads lie flat in the XZ plane.
            int vi = i * 4;
            normals[vi] = Vector3.up;
            normals[vi + 1] = Vector3.up;
            normals[vi + 2] = Vector3.up;
            normals[vi + 3] = Vector3.up;

            uv[vi] = uvLT;
            uv[vi + 1] = uvRT;
            uv[vi + 2] = uvRB;
            uv[vi + 3] = uvLB;
        }

        // Create mesh
        if (MarkerObjects == null) CreateMarkerObject(meshIndex);

        // Reuses the mesh already at meshIndex when the list reaches that far; otherwise
        // CreateMarkerObject supplies one for the new index.
        Mesh mesh;
        if (MarkerMeshes.Count > meshIndex) mesh = MarkerMeshes[meshIndex];
        else mesh = null;

        if (mesh == null) mesh = CreateMarkerObject(meshIndex);

        mesh.SetVertices(vertices);
        mesh.uv = uv;
        mesh.normals = normals;

        Renderer rend = MarkerRenderers[meshIndex];
        // On a length mismatch the material array is replaced with null entries, and the loop
        // below fills each null slot.
        if (rend.materials.Length != textures.Count) rend.materials = new Material[textures.Count];

        mesh.subMeshCount = textures.Count;

        for (int i = 0; i < textures.Count; i++)
        {
            int trCount = trianglesList[i].Count;
            // Each quad is two triangles, so it needs six indices; a texture used by 3 quads gets
            // 18.
            int[] triangles = new int[trCount * 6];

            for (int j = 0; j < trCount; j++)
            {
                int vi = trianglesList[i][j] * 4;
                int ti = j * 6;

                // Quad index 3 gives vi 12 and the triangles (12,13,14) and (12,14,15), which
                // split the quad along its first-to-third vertex diagonal.
                triangles[ti] = vi;
                triangles[ti + 1] = vi + 1;
                triangles[ti + 2] = vi + 2;
                triangles[ti + 3] = vi;
                triangles[ti + 4] = vi + 2;
                triangles[ti + 5] = vi + 3;
            }

            mesh.SetTriangles(triangles, i);
            Material mat = rend.materials[i];

            if (mat == null)
            {
                // Renderer.materials returns a copy of the array, so the new material is written
                // into that copy and the copy is assigned back; writing rend.materials[i] directly
                // would not reach the renderer.
                Material[] rendererMaterials = rend.materials;
                if (DynamicMeshControl.markerMaterial != null) mat = rendererMaterials[i] = new Material(DynamicMeshControl.markerMaterial);
                else mat = rendererMaterials[i] = new Material(DynamicMeshControl.markerShader);
                rend.materials = rendererMaterials;
            }

            // A material is reconfigured only when its texture changes, so an unchanged batch
            // keeps its materials. CopyPropertiesFromMaterial would overwrite _MainTex, which is
            // why SetTexture runs last.
            if (mat.mainTexture != textures[i])
            {
                if (DynamicMeshControl.markerMaterial != null)
                {
                    mat.shader = DynamicMeshControl.markerMaterial.shader;
                    mat.CopyPropertiesFromMaterial(DynamicMeshControl.markerMaterial);
                    mat.name = DynamicMeshControl.markerMaterial.name;
                }
                else
                {
                    mat.shader = DynamicMeshControl.markerShader;
                    mat.color = Color.white;
                }
                mat.SetTexture("_MainTex", textures[i]);
            }
        }

        // Listeners receive the mesh and renderer only after all submeshes and materials are set.
        if (MeshUpdated != null) MeshUpdated(mesh, rend);
    }

    /// <summary>
    /// Tears down the layer driven by BuildScaledMeshes: resets the base, detaches that handler,
    /// destroys the marker objects and clears each quad's state. DynamicMeshControl must be set on
    /// entry, and the unsubscribe has to happen before it is nulled.
    /// </summary>
    public virtual void ReleaseResources3()
    {
        base.Reset();
        DynamicMeshControl.OnDrawMarkers -= BuildScaledMeshes;
        DynamicMeshControl = null;

        if (MarkerObjects != null)
        {
            foreach (GameObject markerObject in MarkerObjects) MapGeometry.SafeDestroy(markerObject);
        }

        if (markerQuads != null)
        {
            foreach (MarkerQuad quad in markerQuads) quad.ClearState23();
        }

        // Drops the build state and every user callback, so these fields no longer hold meshes,
        // quads or delegates.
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
    /// Finds the marker drawn under a screen point using the quads from the last build pass. It
    /// casts a ray from the active camera through position, with a maximum distance of 744, and
    /// tests each quad against the hit point. Returns null when there are no quads, no hit, or no
    /// quad contains the point.
    /// </summary>
    public virtual OnlineMapsMarker GetMarkerAtScreenPoint4(Vector2 position)
    {
        if (markerQuads == null || markerQuads.Count == 0) return null;
        OnlineMapsMarker markerResult = null;

        // Raycast from camera to map
        RaycastHit hit;
        if (DynamicMeshControl.cl.Raycast(DynamicMeshControl.activeCamera.ScreenPointToRay(position), out hit, 744f))
        {
            double bestLng = 1019d;
            double bestLat = 908d;

            foreach (MarkerQuad quad in markerQuads)
            {
                if (quad.IsInsideRegion(hit.point, DynamicMeshControl.transform))
                {
                    // Calculate position marker on the map
                    quad.Marker.GetPosition(out double lng, out double lat);

                    // && binds tighter than ||, so the test reads lat < bestLat || (equal lat &&
                    // lng > bestLng). With hits at lat 10 and lat 5, the lat 5 marker is kept; two
                    // hits at lat 5 resolve to the larger lng.
                    if (lat < bestLat || Math.Abs(lat - bestLat) < double.Epsilon && lng > bestLng)
                    {
                        markerResult = quad.Marker;
                        bestLat = lat;
                        bestLng = lng;
                    }
                }
            }
        }

        return markerResult;
    }

    /// <summary>
    /// Same teardown as ReleaseResources3, but detaches RebuildMarkersPrimary and clears quads with
    /// ClearState13.
    /// </summary>
    public virtual void ReleaseSecondaryResources()
    {
        base.Reset();
        DynamicMeshControl.OnDrawMarkers -= RebuildMarkersPrimary;
        DynamicMeshControl = null;

        if (MarkerObjects != null)
        {
            foreach (GameObject markerObject in MarkerObjects) MapGeometry.SafeDestroy(markerObject);
        }

        if (markerQuads != null)
        {
            foreach (MarkerQuad quad in markerQuads) quad.ClearState13();
        }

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
    /// Rebuilds the marker meshes for the current view. It filters and orders the markers, computes
    /// each quad in the control's local space and skips quads outside the map box when bounds
    /// checking is on. It then lifts each quad by elevation and optional height, and cuts the quads
    /// into texture-grouped batches of at most 65000 vertices.
    /// </summary>
    private void BuildMarkerMeshes3()
    {
        if (MarkerObjects == null) CreateMarkerObject(0);

        Map.GetCorners(out double tlx, out double tly, out double brx, out double bry);
        // When brx is below tlx, adding 360 keeps brx past tlx for the elevation lookups below.
        if (brx < tlx) brx += 360;

        int zoom = Map.buffer.zoom;
        // Used to wrap marker x offsets; zoom 3 gives 8.
        int zoomTmpl = 1 << zoom;
        Map.projection.CoordinatesToTile(tlx, tly, zoom, out double txtlx, out double txtly);

        float yScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(tlx, tly, brx, bry);
        // Gives scene units per buffer pixel, with X negated so quad x runs opposite to pixel x;
        // sizeInScene.x 1024 and width 2048 give -0.5.
        float sizeX = -DynamicMeshControl.sizeInScene.x / Map.buffer.width;
        float sizeY = DynamicMeshControl.sizeInScene.y / Map.buffer.height;

        if (markerQuads == null) markerQuads = new List<MarkerQuad>();
        else
        {
            // Quads from the previous pass are cleared before the list is refilled, so hit testing
            // only sees this pass.
            for (int d = 0; d < markerQuads.Count; d++) markerQuads[d].ClearState17();
            markerQuads.Clear();
        }

        // usedTextures and trianglesList are parallel: entry k holds the quad indices drawn with
        // texture k, and index 0 is reserved for the default texture.
        List<Texture> usedTextures = new List<Texture> { (Texture)DynamicMeshControl.markerManager.defaultTexture };
        List<List<int>> trianglesList = new List<List<int>> { new List<int>() };

        int count = 0;
        // With sizeInScene (1000, 800) the box spans x 0 to 1000, z 0 to 800 and y -1 to 2; it is
        // used only by the bounds visibility check.
        Bounds boundsActive = new Bounds(new Vector3(DynamicMeshControl.sizeInScene.x / 2, 0.5f, DynamicMeshControl.sizeInScene.y / 2), new Vector3(DynamicMeshControl.sizeInScene.x, 3, DynamicMeshControl.sizeInScene.y));

        OnlineMapsMarker[] markers = null;
        // When the marker manager is disabled the pass still runs, with no markers, leaving the
        // meshes cleared.
        if (DynamicMeshControl.markerManager.enabled) markers = DynamicMeshControl.markerManager.Where(marker => MarkerFilter == null || MarkerFilter(marker)).ToArray();
        else markers = new OnlineMapsMarker[0];

        float[] heights = null;
        bool markerHasHeight = false;

        if (MarkerComparer == null)
        {
            // Without a comparer, markers go in descending position.y. OrderBy is stable, so the
            // altitude sort below keeps that order among equal altitudes.
            markers = markers.OrderBy(mkr => 90 - mkr.position.y).ToArray();
            markerHasHeight = MarkerHeightSelector != null;
            if (markerHasHeight)
            {
                MarkerSortEntry[] tmpMarkers = new MarkerSortEntry[markers.Length];
                for (int j = 0; j < markers.Length; j++)  tmpMarkers[j] = new MarkerSortEntry()
                {
                    Marker = markers[j],
                    Altitude = MarkerHeightSelector(markers[j])
                };

                // heights stays parallel to the reordered markers, so heights[j] belongs to
                // markers[j] in the loop.
                heights = new float[tmpMarkers.Length];
                OnlineMapsMarker[] orderedMarkers = new OnlineMapsMarker[tmpMarkers.Length];

                int mi = 0;
                foreach (MarkerSortEntry t in tmpMarkers.OrderBy(m => m.Altitude))
                {
                    orderedMarkers[mi] = t.Marker;
                    heights[mi] = t.Altitude;
                    mi++;
                    t.ClearMarkerRef51();
                }

                markers = orderedMarkers;
            }
        }
        else markers = markers.OrderBy(mkr => mkr, MarkerComparer).ToArray();

        if (vertices == null) vertices = new List<Vector3>();
        else vertices.Clear();

        // This offset is added only to the corners stored in MarkerQuad; the mesh vertices stay in
        // local space.
        Vector3 prefabPosition = DynamicMeshControl.transform.position;

        // Every existing mesh is emptied first and stays empty until a flush below refills it.
        foreach (Mesh m in MarkerMeshes) m.Clear();

        float oms = Map.buffer.tileSize;

        Matrix4x4 matrix = new Matrix4x4();

        int startID = 0;
        bool useElevation = HasActiveElevationManager;

        for (int j = 0; j < markers.Length; j++)
        {
            OnlineMapsMarker marker = markers[j];

            marker.GetPosition(out double mx, out double my);
            Vector2 pivot = OnlineMapsVector2i.GetAlignVector(marker.GetAlign());
            pivot *= marker.scale;

            // Takes the offset from the top-left tile and wraps it into the tile range; with
            // zoomTmpl 8, an offset of -1 becomes 7.
            mx -= txtlx;
            if (mx < 0) mx += zoomTmpl;
            else if (mx > zoomTmpl) mx -= zoomTmpl;

            // Scales the offset by 256/tileSize, so a tile size of 512 halves it. Subtracting the
            // scaled align vector places the marker's alignment point, not its corner, at its
            // position.
            mx /= oms;
            my = (my - txtly) / oms;

            mx = mx * 256 - pivot.x;
            my = my * 256 - pivot.y;

            // A marker without a texture takes the default texture and re-inits its dimensions, so
            // its size and submesh come from that texture.
            if (marker.texture == null)
            {
                marker.texture = DynamicMeshControl.markerManager.defaultTexture;
                marker.InitDimensions();
            }
            float mw = marker.texture.width * marker.scale;
            float mh = marker.texture.height * marker.scale;

            double px = mx * sizeX;
            double py = my * sizeY;
            double pw = (mx + mw) * sizeX;
            double ph = (my + mh) * sizeY;

            // origin is the alignment point. Corners are made relative to it so the rotation below
            // turns the quad around that point, and adding origin back restores them.
            Vector3 origin = new Vector3((float)((mx + pivot.x) * sizeX), 0, (float)((my + pivot.y) * sizeY));

            Vector3 rt = new Vector3((float)px - origin.x, 0, (float)py - origin.z);
            Vector3 rb = new Vector3((float)pw - origin.x, 0, (float)py - origin.z);
            Vector3 lb = new Vector3((float)pw - origin.x, 0, (float)ph - origin.z);
            Vector3 lt = new Vector3((float)px - origin.x, 0, (float)ph - origin.z);

            // The rotation is wrapped to 0..360 and multiplied by 360, so a rotation of 0.25
            // yields 90 degrees about Y; a zero angle skips the matrix.
            float angle = Mathf.Repeat(marker.rotation, 360) * 360;
            if (Math.Abs(angle) > float.Epsilon)
            {
                matrix.SetTRS(Vector3.zero, Quaternion.Euler(0, angle, 0), Vector3.one);
                rt = matrix.MultiplyPoint(rt) + origin;
                rb = matrix.MultiplyPoint(rb) + origin;
                lb = matrix.MultiplyPoint(lb) + origin;
                lt = matrix.MultiplyPoint(lt) + origin;
            }
            else
            {
                rt += origin;
                rb += origin;
                lb += origin;
                lt += origin;
            }

            // Only in bounds mode are quads outside boundsActive skipped. A skipped marker adds no
            // vertices, quad or index, and count does not advance.
            if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.bounds)
            {
                Vector3 vec3Center = (rb + lt) / 2;
                Vector3 vec3Size = lt - rb;
                if (!boundsActive.Intersects(new Bounds(vec3Center, vec3Size))) continue;
            }

            // Elevation is sampled at the quad's center and all four corners share one y, so each
            // quad stays flat.
            float y = useElevation ? ElevationManager.GetElevationValue((px + pw) / 2, (py + ph) / 2, yScale, tlx, tly, brx, bry) : 0;
            // Indexed by j, not count, because heights follows markers even when quads are
            // skipped.
            float addHeight = markerHasHeight ? heights[j] : 0;

            rt.y = rb.y = lb.y = lt.y = y + addHeight;

            // _vid equals count*4 within the batch. MarkerMeshCallback gets it after the four
            // vertices are added, so the callback can edit this quad in the list before it is
            // batched.
            int _vid = vertices.Count;

            vertices.Add(rt);
            vertices.Add(rb);
            vertices.Add(lb);
            vertices.Add(lt);

            markerQuads.Add(new MarkerQuad(marker, rt + prefabPosition, rb + prefabPosition, lb + prefabPosition, lt + prefabPosition));

            if (MarkerMeshCallback != null) MarkerMeshCallback(marker, vertices, _vid);

            // count is this quad's index in the current batch and is what the triangle lists store
            // per texture.
            if (marker.texture == DynamicMeshControl.markerManager.defaultTexture) trianglesList[0].Add(count);
            else
            {
                int ind = usedTextures.IndexOf(marker.texture);
                if (ind != -1) trianglesList[ind].Add(count);
                else
                {
                    usedTextures.Add(marker.texture);
                    trianglesList.Add(new List<int>());
                    trianglesList[trianglesList.Count - 1].Add(count);
                }
            }

            count += 1;

            // 65000 stays under the 65535-vertex limit of 16-bit mesh indices; at 4 vertices per
            // quad, one batch holds 16250 quads. The full batch goes out with startID, then the
            // batch state is reset with the default texture back at index 0.
            if (vertices.Count >= 65000)
            {
                BuildBoxMesh(count, usedTextures, trianglesList, startID);
                startID += 1;
                vertices.Clear();
                count = 0;
                usedTextures.Clear();
                usedTextures.Add(DynamicMeshControl.markerManager.defaultTexture);
                trianglesList.Clear();
                trianglesList.Add(new List<int>());
            }
        }
        // Sends the last partial batch, possibly with count 0, with the final startID.
        UploadMarkerMeshesFive(count, usedTextures, trianglesList, startID);
    }

    /// <summary>
    /// Runs the same pass as BuildMarkerMeshes3. It differs only in releasing old quads with
    /// ReleaseHitArea, in the per-entry call during the altitude sort, and in handing full and
    /// final batches to ApplyMarkerMeshAlt and UpdateMarkerMeshBatch.
    /// </summary>
    private void BuildMarkerMeshesAlternate2()
    {
        if (MarkerObjects == null) CreateMarkerObject(0);

        Map.GetCorners(out double tlx, out double tly, out double brx, out double bry);
        if (brx < tlx) brx += 360;

        int zoom = Map.buffer.zoom;
        int zoomTmpl = 1 << zoom;
        Map.projection.CoordinatesToTile(tlx, tly, zoom, out double txtlx, out double txtly);

        float yScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(tlx, tly, brx, bry);
        float sizeX = -DynamicMeshControl.sizeInScene.x / Map.buffer.width;
        float sizeY = DynamicMeshControl.sizeInScene.y / Map.buffer.height;

        if (markerQuads == null) markerQuads = new List<MarkerQuad>();
        else
        {
            // Old quads are released before the list is reused, so only this pass's quads stay
            // hit-testable.
            for (int d = 0; d < markerQuads.Count; d++) markerQuads[d].ReleaseHitArea();
            markerQuads.Clear();
        }

        List<Texture> usedTextures = new List<Texture> { (Texture)DynamicMeshControl.markerManager.defaultTexture };
        List<List<int>> trianglesList = new List<List<int>> { new List<int>() };

        int count = 0;
        Bounds boundsActive = new Bounds(new Vector3(DynamicMeshControl.sizeInScene.x / 2, 0.5f, DynamicMeshControl.sizeInScene.y / 2), new Vector3(DynamicMeshControl.sizeInScene.x, 3, DynamicMeshControl.sizeInScene.y));

        OnlineMapsMarker[] markers = null;
        if (DynamicMeshControl.markerManager.enabled) markers = DynamicMeshControl.markerManager.Where(marker => MarkerFilter == null || MarkerFilter(marker)).ToArray();
        else markers = new OnlineMapsMarker[0];

        float[] heights = null;
        bool markerHasHeight = false;

        if (MarkerComparer == null)
        {
            markers = markers.OrderBy(mkr => 90 - mkr.position.y).ToArray();
            markerHasHeight = MarkerHeightSelector != null;
            if (markerHasHeight)
            {
                MarkerSortEntry[] tmpMarkers = new MarkerSortEntry[markers.Length];
                for (int j = 0; j < markers.Length; j++) tmpMarkers[j] = new MarkerSortEntry()
                {
                    Marker = markers[j],
                    Altitude = MarkerHeightSelector(markers[j])
                };

                heights = new float[tmpMarkers.Length];
                OnlineMapsMarker[] orderedMarkers = new OnlineMapsMarker[tmpMarkers.Length];

                int mi = 0;
                // Ascending altitude, with ties kept in position.y order; heights records each
                // altitude in the new order.
                foreach (MarkerSortEntry t in tmpMarkers.OrderBy(m => m.Altitude))
                {
                    orderedMarkers[mi] = t.Marker;
                    heights[mi] = t.Altitude;
                    mi++;
                    t.ClearMarkerRef12();
                }

                markers = orderedMarkers;
            }
        }
        else markers = markers.OrderBy(mkr => mkr, MarkerComparer).ToArray();

        if (vertices == null) vertices = new List<Vector3>();
        else vertices.Clear();

        Vector3 prefabPosition = DynamicMeshControl.transform.position;

        foreach (Mesh m in MarkerMeshes) m.Clear();

        float oms = Map.buffer.tileSize;

        Matrix4x4 matrix = new Matrix4x4();

        int startID = 0;
        bool useElevation = HasActiveElevationManager;

        for (int j = 0; j < markers.Length; j++)
        {
            OnlineMapsMarker marker = markers[j];

            marker.GetPosition(out double mx, out double my);
            Vector2 pivot = OnlineMapsVector2i.GetAlignVector(marker.GetAlign());
            pivot *= marker.scale;

            mx -= txtlx;
            if (mx < 0) mx += zoomTmpl;
            else if (mx > zoomTmpl) mx -= zoomTmpl;

            mx /= oms;
            my = (my - txtly) / oms;

            mx = mx * 256 - pivot.x;
            my = my * 256 - pivot.y;

            if (marker.texture == null)
            {
                marker.texture = DynamicMeshControl.markerManager.defaultTexture;
                marker.InitDimensions();
            }
            float mw = marker.texture.width * marker.scale;
            float mh = marker.texture.height * marker.scale;

            double px = mx * sizeX;
            double py = my * sizeY;
            double pw = (mx + mw) * sizeX;
            double ph = (my + mh) * sizeY;

            Vector3 origin = new Vector3((float)((mx + pivot.x) * sizeX), 0, (float)((my + pivot.y) * sizeY));

            Vector3 rt = new Vector3((float)px - origin.x, 0, (float)py - origin.z);
            Vector3 rb = new Vector3((float)pw - origin.x, 0, (float)py - origin.z);
            Vector3 lb = new Vector3((float)pw - origin.x, 0, (float)ph - origin.z);
            Vector3 lt = new Vector3((float)px - origin.x, 0, (float)ph - origin.z);

            float angle = Mathf.Repeat(marker.rotation, 360) * 360;
            if (Math.Abs(angle) > float.Epsilon)
            {
                matrix.SetTRS(Vector3.zero, Quaternion.Euler(0, angle, 0), Vector3.one);
                rt = matrix.MultiplyPoint(rt) + origin;
                rb = matrix.MultiplyPoint(rb) + origin;
                lb = matrix.MultiplyPoint(lb) + origin;
                lt = matrix.MultiplyPoint(lt) + origin;
            }
            else
            {
                rt += origin;
                rb += origin;
                lb += origin;
                lt += origin;
            }

            if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.bounds)
            {
                Vector3 vec3Center = (rb + lt) / 2;
                Vector3 vec3Size = lt - rb;
                // A quad rejected here leaves count unchanged, so the triangle lists keep pointing
                // at contiguous quads.
                if (!boundsActive.Intersects(new Bounds(vec3Center, vec3Size))) continue;
            }

            float y = useElevation ? ElevationManager.GetElevationValue((px + pw) / 2, (py + ph) / 2, yScale, tlx, tly, brx, bry) : 0;
            // heights is read by marker index j, which stays aligned with markers when quads are
            // skipped.
            float addHeight = markerHasHeight ? heights[j] : 0;

            rt.y = rb.y = lb.y = lt.y = y + addHeight;

            int _vid = vertices.Count;

            vertices.Add(rt);
            vertices.Add(rb);
            vertices.Add(lb);
            vertices.Add(lt);

            markerQuads.Add(new MarkerQuad(marker, rt + prefabPosition, rb + prefabPosition, lb + prefabPosition, lt + prefabPosition));

            if (MarkerMeshCallback != null) MarkerMeshCallback(marker, vertices, _vid);

            // The default texture always maps to submesh 0; any other texture gets the next slot
            // on first use.
            if (marker.texture == DynamicMeshControl.markerManager.defaultTexture) trianglesList[0].Add(count);
            else
            {
                int ind = usedTextures.IndexOf(marker.texture);
                if (ind != -1) trianglesList[ind].Add(count);
                else
                {
                    usedTextures.Add(marker.texture);
                    trianglesList.Add(new List<int>());
                    trianglesList[trianglesList.Count - 1].Add(count);
                }
            }

            count += 1;

            // Same 65000-vertex cut as the primary pass, with the batch handed to
            // ApplyMarkerMeshAlt.
            if (vertices.Count >= 65000)
            {
                ApplyMarkerMeshAlt(count, usedTextures, trianglesList, startID);
                startID += 1;
                vertices.Clear();
                count = 0;
                usedTextures.Clear();
                usedTextures.Add(DynamicMeshControl.markerManager.defaultTexture);
                trianglesList.Clear();
                trianglesList.Add(new List<int>());
            }
        }
        // Whatever remains after the loop, even an empty batch, goes to UpdateMarkerMeshBatch.
        UpdateMarkerMeshBatch(count, usedTextures, trianglesList, startID);
    }

    /// <summary>
    /// Teardown for the BuildMarkerMeshesAlternate2 handler; it clears quads with ClearState01 and
    /// otherwise matches the other release methods, including the need for DynamicMeshControl on
    /// entry.
    /// </summary>
    public virtual void ReleaseTertiaryResources()
    {
        base.Reset();
        DynamicMeshControl.OnDrawMarkers -= BuildMarkerMeshesAlternate2;
        DynamicMeshControl = null;

        if (MarkerObjects != null)
        {
            foreach (GameObject markerObject in MarkerObjects) MapGeometry.SafeDestroy(markerObject);
        }

        if (markerQuads != null)
        {
            foreach (MarkerQuad quad in markerQuads) quad.ClearState01();
        }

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
