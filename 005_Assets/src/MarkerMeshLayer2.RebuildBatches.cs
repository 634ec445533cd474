/*
 * Rebuilds the marker layer of a dynamic-mesh map as flat, textured quads, and finds which marker
 * lies under a screen point. The constructor hooks Build2DMarkers into the control's OnDrawMarkers
 * event. RebuildMarkers filters and orders the visible markers, then projects each one into scene
 * space, rotates it and lifts it. It records each kept marker twice: as four vertices in the
 * shared vertices list and as a MarkerQuad in markerQuads. Quads are grouped by texture into
 * submeshes and flushed every 512 quads into the next mesh by a commit method that writes UVs,
 * normals, triangles and materials. PickMarkerAt later reads the markerQuads filled by the last
 * rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class MarkerMeshLayer2 : MarkerMeshLayer
{
    /// <summary>
    /// Keeps the control and its map, and subscribes Build2DMarkers to the control's OnDrawMarkers
    /// event so marker drawing follows the control's redraws.
    /// </summary>
    public MarkerMeshLayer2(OnlineMapsControlBaseDynamicMesh control)
    {
        DynamicMeshControl = control;
        Map = control.map;
        control.OnDrawMarkers += Build2DMarkers;
    }

    /// <summary>
    /// The stages must stay in this order: view bounds, sorting, per-marker quad building, texture
    /// grouping and batch flushing. The state left in vertices, markerQuads and the meshes is what
    /// the commit methods and PickMarkerAt read afterwards.
    /// </summary>
    private void RebuildMarkers()
    {
        // Ensures the first marker object exists before the meshes are cleared further down.
        if (MarkerObjects == null) CreateMarkerObject(0);

        double tlx, tly, brx, bry;
        Map.GetCorners(out tlx, out tly, out brx, out bry);
        // When the view crosses the antimeridian, the right corner's longitude is smaller than the
        // left one; adding 360 keeps the span positive. For example, tlx 170 and brx -170 become
        // 170 and 190, a 20 degree span.
        if (brx < tlx) brx += 360;

        int zoom = Map.GetBuffer().renderState.IntZoom;
        // Number of tiles across the whole world at this zoom, used to wrap x; zoom 3 gives 8.
        int mapWidth = 1 << zoom;
        double mapMinX, mapMinY;
        Map.projection.CoordinatesToTile(tlx, tly, zoom, out mapMinX, out mapMinY);
        float bestElevationYScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(tlx, tly, brx, bry);
        // Scene units per render pixel. The x factor is negated so scene x decreases as pixel x
        // grows; with sizeInScene.x 1024 and Width 512 the factor is -2.
        float markerTileScaleX = -DynamicMeshControl.sizeInScene.x / Map.GetBuffer().renderState.Width;
        float markerTileScaleY = DynamicMeshControl.sizeInScene.y / Map.GetBuffer().renderState.Height;

        if (markerQuads != null)
        {
            // Each old quad has ClearState29 called on it before the list is emptied and refilled.
            for (int i = 0; i < markerQuads.Count; i++) markerQuads[i].ClearState29();
            markerQuads.Clear();
        }
        else markerQuads = new List<MarkerQuad>(32);

        // Slot 0 of both lists is always the default texture and its quad indices. Other textures
        // are appended in first-seen order, and each slot becomes one submesh.
        List<Texture> texturesList = new List<Texture> { DynamicMeshControl.markerManager.defaultTexture };
        List<List<int>> markerIndexList = new List<List<int>> { new List<int>(32) };
        int batch = 0;

        // Box covering the map plane in x/z, centred half a scene width toward negative x to match
        // the negated x scale; the bounds visibility check tests against it.
        Bounds bgnd = new Bounds(new Vector3(-DynamicMeshControl.sizeInScene.x / 2, 2000, DynamicMeshControl.sizeInScene.y / 2),
            new Vector3(DynamicMeshControl.sizeInScene.x, 2100, DynamicMeshControl.sizeInScene.y));
        // Only enabled markers already flagged as in map view take part. A disabled marker manager
        // yields an empty sequence, so the meshes are simply cleared.
        IEnumerable<OnlineMapsMarker> visibleMarkers = DynamicMeshControl.markerManager.enabled
            ? DynamicMeshControl.markerManager.Where(a => a.IsEnabled() && a.inMapView)
            : new List<OnlineMapsMarker>();
        float[] cameraSqrDistance = null;
        bool useHeight = false;
        int c = 0;

        // A custom comparer takes precedence and disables height lifting. Otherwise markers are
        // ordered by Colatitude and, if a height selector exists, re-ordered by that height.
        if (MarkerComparer != null) visibleMarkers = visibleMarkers.OrderBy(m => m, MarkerComparer);
        else
        {
            visibleMarkers = visibleMarkers.OrderBy(m => m.Colatitude);
            useHeight = MarkerHeightSelector != null;
            if (useHeight)
            {
                // Count() enumerates the lazy query once and the foreach below enumerates it
                // again; the count sizes both arrays.
                int count = visibleMarkers.Count();
                MarkerSortEntry[] markerSortList = new MarkerSortEntry[count];
                foreach (OnlineMapsMarker marker in visibleMarkers)
                {
                    markerSortList[c++] = new MarkerSortEntry
                    {
                        Marker = marker,
                        Altitude = MarkerHeightSelector(marker)
                    };
                }

                cameraSqrDistance = new float[count];

                OnlineMapsMarker[] markersArray = new OnlineMapsMarker[count];
                int ci = 0;
                // OrderBy is stable, so markers with equal altitude keep the Colatitude order from
                // above. cameraSqrDistance[i] holds the altitude of markersArray[i], and the main
                // loop relies on that index pairing.
                foreach (var m in markerSortList.OrderBy(a => a.Altitude))
                {
                    markersArray[ci] = m.Marker;
                    cameraSqrDistance[ci] = m.Altitude;
                    ci++;
                    m.ClearMarkerRef48();
                }

                // From here on the sorted array replaces the query, so the main loop sees the same
                // order in which the heights were stored.
                visibleMarkers = markersArray;
            }
        }

        if (vertices == null) vertices = new List<Vector3>(32);
        else vertices.Clear();

        Vector3 offset = DynamicMeshControl.transform.position;

        // Clear all meshes.
        foreach (Mesh mesh in MarkerMeshes)
        {
            mesh.Clear();
        }

        float zoomFactor = Map.GetBuffer().renderState.ZoomFactor;

        // Create marker vertices.
        Matrix4x4 m4x4 = new Matrix4x4();
        // Mesh slot being filled; it advances each time a full batch is flushed.
        int markerIndex = 0;
        bool useElevation = HasActiveElevationManager;
        // Starts at -1 and is incremented at the top of the loop, before any continue. This keeps
        // c equal to the marker's position in visibleMarkers, so it still indexes
        // cameraSqrDistance correctly when markers are skipped.
        c = -1;
        foreach (OnlineMapsMarker marker in visibleMarkers)
        {
            c++;
            double px, py;
            marker.GetTilePosition(out px, out py);
            Vector2 markerSize = OnlineMapsVector2i.ToVector2(marker.GetAlignOffset());
            markerSize *= marker.GetScaleFactor();

            // Tile x relative to the view's left edge, wrapped by one world width. For example,
            // with mapWidth 8 and mapMinX 7.5, a marker at 0.25 gives -7.25, which wraps to 0.75.
            px -= mapMinX;
            if (px < (double)0) px += mapWidth;
            else if (px > mapWidth) px -= mapWidth;
            // Tile units become render pixels (256 per tile, divided by zoomFactor). Subtracting
            // the align offset places the quad's corner, rather than its anchor point, at px, py.
            px /= zoomFactor;
            px = px * 256 - markerSize.x;
            py = (py - mapMinY) / zoomFactor * 256 - markerSize.y;

            // A marker without a texture is given the default texture and initialised, so the
            // width and height read below are available.
            if (marker.texture == null)
            {
                marker.texture = DynamicMeshControl.markerManager.defaultTexture;
                marker.Init();
            }

            float w = marker.texture.width * marker.scale;
            float h = marker.texture.height * marker.scale;
            float minX = (float)(px * markerTileScaleX);
            float minY = (float)(py * markerTileScaleY);
            float maxX = (float)((px + w) * markerTileScaleX);
            float maxY = (float)((py + h) * markerTileScaleY);

            // The anchor is the marker's aligned point, and the quad is rotated around it. The y
            // of 1000 here and the corners' ±1000 are placeholders that are overwritten after
            // rotation and the visibility test.
            Vector3 anchor = new Vector3((float)((px + markerSize.x) * markerTileScaleX),
                1000f,
                (float)((py + markerSize.y) * markerTileScaleY));

            Vector3 v0 = new Vector3(minX, -1000f, minY) - anchor;
            Vector3 v1 = new Vector3(maxX, -1000f, minY) - anchor;
            Vector3 v2 = new Vector3(maxX, 1000, maxY) - anchor;
            Vector3 v3 = new Vector3(minX, 1000, maxY) - anchor;

            // rotation is a fraction of a turn: 0.25 gives 90 degrees, and -0.25 wraps to 0.75,
            // giving 270. A zero angle skips the matrix work.
            float markerRotation = Mathf.Repeat(marker.rotation, 1) * 360;
            if (Math.Abs(markerRotation) > float.Epsilon)
            {
                m4x4.SetTRS(Vector3.zero, Quaternion.Euler(0, markerRotation, 0), Vector3.one);
                v0 = m4x4.MultiplyPoint(v0) + anchor;
                v1 = m4x4.MultiplyPoint(v1) + anchor;
                v2 = m4x4.MultiplyPoint(v2) + anchor;
                v3 = m4x4.MultiplyPoint(v3) + anchor;
            }
            else
            {
                v0 += anchor;
                v1 += anchor;
                v2 += anchor;
                v3 += anchor;
            }

            // Only in bounds mode are quads outside the map box dropped. The continue skips adding
            // vertices and quads, so batch counts only kept markers.
            if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.bounds)
            {
                // Check marker visibility.
                Vector3 markerCenter = (v1 + v3) / 2;
                Vector3 size = v3 - v1;
                if (!bgnd.Intersects(new Bounds(markerCenter, size))) continue;
            }

            // Elevation is sampled at the quad's centre in scene x/z. All four corners share one
            // height, so the quad stays flat.
            float yMinX = useElevation
                ? ElevationManager.GetElevationValue((minX + maxX) / 2, (minY + maxY) / 2,
                    bestElevationYScale, tlx, tly, brx, bry)
                : 0;
            float yCalc = useHeight ? cameraSqrDistance[c] : 0;
            // The final height is terrain elevation plus the selected marker height when height
            // sorting is active.
            v0.y = v1.y = v2.y = v3.y = yMinX + yCalc;

            // Index of this quad's first vertex. Quad number batch always starts at batch * 4,
            // which the triangle code relies on.
            int vCount = vertices.Count;
            vertices.Add(v0);
            vertices.Add(v1);
            vertices.Add(v2);
            vertices.Add(v3);

            // The picking copy stores world positions by adding the control's position, while mesh
            // vertices stay local to the control.
            markerQuads.Add(new MarkerQuad(marker, v0 + offset, v1 + offset, v2+offset, v3+offset));

            // The callback gets the shared vertex list and the index of this quad's first vertex;
            // it runs before the batch can be flushed.
            MarkerMeshCallback?.Invoke(marker, vertices, vCount);

            // Records the quad's slot number under its texture group. A new texture appends both a
            // texture and an index list, so the two lists always stay the same length.
            if (marker.texture == DynamicMeshControl.markerManager.defaultTexture) markerIndexList[0].Add(batch);
            else
            {
                int textureIndex = texturesList.IndexOf(marker.texture);
                if (textureIndex != -1) markerIndexList[textureIndex].Add(batch);
                else
                {
                    texturesList.Add(marker.texture);
                    markerIndexList.Add(new List<int>());
                    markerIndexList[markerIndexList.Count - 1].Add(batch);
                }
            }

            batch++;

            // 512 quads make 2048 vertices per mesh. The full batch is committed to the current
            // mesh, then the lists are reset with the default texture back in slot 0, and filling
            // moves on to the next mesh.
            if (batch == 512)
            {
                CommitBatchMeshesAlt(batch, texturesList, markerIndexList, markerIndex);
                markerIndex++;
                vertices.Clear();
                batch = 0;
                texturesList.Clear();
                texturesList.Add(DynamicMeshControl.markerManager.defaultTexture);
                markerIndexList.Clear();
                markerIndexList.Add(new List<int>());
            }
        }

        // The remaining partial batch, possibly empty, goes to UpdateMeshSubmeshes together with
        // the current mesh slot.
        UpdateMeshSubmeshes(batch, texturesList, markerIndexList, markerIndex);
    }

    /// <summary>
    /// Uploads the current vertices into mesh slot markerIndex, creating that slot if it is
    /// missing, then builds one submesh and one material per texture group.
    /// </summary>
    private void CommitBatchMeshes(int batch, List<Texture> texturesList, List<List<int>> markerIndexList, int markerIndex)
    {
        Vector2[] uv = new Vector2[vertices.Count];
        Vector3[] normals = new Vector3[vertices.Count];

        Vector2 uv0 = new Vector2(0, 0);
        Vector2 uv1 = new Vector2(0, 1);
        Vector2 uv2 = new Vector2(1, 0);
        Vector2 uv3 = new Vector2(1, 1);

        // Every quad gets upward normals and the same UV corners: vertex 0 gets (1,0), vertex 1
        // gets (0,0), vertex 2 gets (0,1) and vertex 3 gets (1,1).
        for (int i = 0; i < batch; i += 1)
        {
            int i4 = i * 4;
            normals[i4] = Vector3.up;
            normals[i4 + 1] = Vector3.up;
            normals[i4 + 2] = Vector3.up;
            normals[i4 + 3] = Vector3.up;
            uv[i4] = uv2;
            uv[i4 + 1] = uv0;
            uv[i4 + 3] = uv3;
            uv[i4 + 2] = uv1;
        }

        if (MarkerObjects == null) CreateMarkerObject(markerIndex);

        // A slot past the end of MarkerMeshes, or one holding null, is created by
        // CreateMarkerObject, which returns its mesh.
        Mesh mesh = MarkerMeshes.Count > markerIndex ? MarkerMeshes[markerIndex] : null;

        if (mesh == null) mesh = CreateMarkerObject(markerIndex);

        mesh.SetVertices(vertices);
        mesh.uv = uv;
        mesh.normals = normals;

        Renderer markersRenderer = MarkerRenderers[markerIndex];
        // A resize yields an array of nulls, which the loop below fills with new materials.
        if (markersRenderer.materials.Length != texturesList.Count) markersRenderer.materials = new Material[texturesList.Count];

        mesh.subMeshCount = texturesList.Count;

        for (int i = 0; i < texturesList.Count; i++)
        {
            int count = markerIndexList[i].Count;
            int[] indexes = new int[count * 6];

            for (int k = 0; k < count; k++)
            {
                // Quad slot s uses vertices 4s to 4s+3, split into triangles (0,1,2) and (0,2,3);
                // slot 3 gives 12,13,14,12,14,15.
                int ik4 = markerIndexList[i][k] * 4;
                int index = k * 6;
                indexes[index] = ik4;
                indexes[index + 1] = ik4 + 1;
                indexes[index + 2] = ik4 + 2;

                indexes[index + 3] = ik4;
                indexes[index + 4] = ik4 + 2;
                indexes[index + 5] = ik4 + 3;
            }
            mesh.SetTriangles(indexes, i);

            Material material = markersRenderer.materials[i];
            if (material == null)
            {
                // Renderer.materials returns a copy, so the array is edited and then assigned back
                // for the new material to take effect.
                Material[] rendererMaterials = markersRenderer.materials;
                if (DynamicMeshControl.markerMaterial != null)
                    material = rendererMaterials[i] = new Material(DynamicMeshControl.markerMaterial);
                else material = rendererMaterials[i] = new Material(DynamicMeshControl.markerShader);
                markersRenderer.materials = rendererMaterials;
            }

            // A material is set up again only when its texture changed, so materials already
            // showing the right texture keep their state.
            if (material.mainTexture != texturesList[i])
            {
                if (DynamicMeshControl.markerMaterial != null)
                {
                    material.shader = DynamicMeshControl.markerMaterial.shader;
                    material.CopyPropertiesFromMaterial(DynamicMeshControl.markerMaterial);
                    material.name = DynamicMeshControl.markerMaterial.name;
                }
                else
                {
                    material.shader = DynamicMeshControl.markerShader;
                    material.color = Color.white;
                }

                material.SetTexture("_MainTex", texturesList[i]);
            }
        }

        MeshUpdated?.Invoke(mesh, markersRenderer);
    }

    /// <summary>
    /// Commits each full 512-quad batch in RebuildMarkers. vertices must still hold that batch when
    /// this runs, which holds because RebuildMarkers clears the list only afterwards.
    /// </summary>
    private void CommitBatchMeshesAlt(int batch, List<Texture> texturesList, List<List<int>> markerIndexList, int markerIndex)
    {
        Vector2[] uv = new Vector2[vertices.Count];
        Vector3[] normals = new Vector3[vertices.Count];

        Vector2 uv0 = new Vector2(0, 0);
        Vector2 uv1 = new Vector2(0, 1);
        Vector2 uv2 = new Vector2(1, 0);
        Vector2 uv3 = new Vector2(1, 1);

        // The loop fills only the first batch * 4 entries of arrays sized to vertices.Count, so
        // vertices is expected to hold exactly batch quads.
        for (int i = 0; i < batch; i++)
        {
            int i4 = i * 4;
            normals[i4] = Vector3.up;
            normals[i4 + 1] = Vector3.up;
            normals[i4 + 2] = Vector3.up;
            normals[i4 + 3] = Vector3.up;
            uv[i4] = uv2;
            uv[i4 + 1] = uv0;
            uv[i4 + 3] = uv3;
            uv[i4 + 2] = uv1;
        }

        if (MarkerObjects == null) CreateMarkerObject(markerIndex);

        Mesh mesh = MarkerMeshes.Count > markerIndex ? MarkerMeshes[markerIndex] : null;

        if (mesh == null) mesh = CreateMarkerObject(markerIndex);

        mesh.SetVertices(vertices);
        mesh.uv = uv;
        mesh.normals = normals;

        Renderer markersRenderer = MarkerRenderers[markerIndex];
        if (markersRenderer.materials.Length != texturesList.Count) markersRenderer.materials = new Material[texturesList.Count];

        mesh.subMeshCount = texturesList.Count;

        for (int i = 0; i < texturesList.Count; i++)
        {
            int count = markerIndexList[i].Count;
            int[] indexes = new int[count * 6];

            for (int k = 0; k < count; k++)
            {
                int ik4 = markerIndexList[i][k] * 4;
                int index = k * 6;
                indexes[index] = ik4;
                indexes[index + 1] = ik4 + 1;
                indexes[index + 2] = ik4 + 2;

                indexes[index + 3] = ik4;
                indexes[index + 4] = ik4 + 2;
                indexes[index + 5] = ik4 + 3;
            }
            mesh.SetTriangles(indexes, i);

            Material material = markersRenderer.materials[i];
            if (material == null)
            {
                Material[] rendererMaterials = markersRenderer.materials;
                if (DynamicMeshControl.markerMaterial != null)
                    material = rendererMaterials[i] = new Material(DynamicMeshControl.markerMaterial);
                else material = rendererMaterials[i] = new Material(DynamicMeshControl.markerShader);
                markersRenderer.materials = rendererMaterials;
            }

            // When a template material exists, its shader, properties and name are copied before
            // the texture is assigned; otherwise the plain marker shader with a white tint is
            // used.
            if (material.mainTexture != texturesList[i])
            {
                if (DynamicMeshControl.markerMaterial != null)
                {
                    material.shader = DynamicMeshControl.markerMaterial.shader;
                    material.CopyPropertiesFromMaterial(DynamicMeshControl.markerMaterial);
                    material.name = DynamicMeshControl.markerMaterial.name;
                }
                else
                {
                    material.shader = DynamicMeshControl.markerShader;
                    material.color = Color.white;
                }

                material.SetTexture("_MainTex", texturesList[i]);
            }
        }

        // Subscribers receive the finished mesh and its renderer after all submeshes and materials
        // are set.
        MeshUpdated?.Invoke(mesh, markersRenderer);
    }

    /// <summary>
    /// Writes the same mesh data as CommitBatchMeshes: local vertices, per-quad UVs and normals,
    /// one triangle list per texture group, and a material per submesh.
    /// </summary>
    private void CommitBatchMeshesFallback(int batch, List<Texture> texturesList, List<List<int>> markerIndexList, int markerIndex)
    {
        Vector2[] uv = new Vector2[vertices.Count];
        Vector3[] normals = new Vector3[vertices.Count];

        Vector2 uv0 = new Vector2(0, 0);
        Vector2 uv1 = new Vector2(0, 1);
        Vector2 uv2 = new Vector2(1, 0);
        Vector2 uv3 = new Vector2(1, 1);

        for (int i = 0; i < batch; i++)
        {
            int i4 = i * 4;
            normals[i4] = Vector3.up;
            normals[i4 + 1] = Vector3.up;
            normals[i4 + 2] = Vector3.up;
            normals[i4 + 3] = Vector3.up;
            uv[i4] = uv2;
            uv[i4 + 1] = uv0;
            uv[i4 + 3] = uv3;
            uv[i4 + 2] = uv1;
        }

        if (MarkerObjects == null) CreateMarkerObject(markerIndex);

        Mesh mesh = MarkerMeshes.Count > markerIndex ? MarkerMeshes[markerIndex] : null;

        if (mesh == null) mesh = CreateMarkerObject(markerIndex);

        mesh.SetVertices(vertices);
        mesh.uv = uv;
        mesh.normals = normals;

        Renderer markersRenderer = MarkerRenderers[markerIndex];
        if (markersRenderer.materials.Length != texturesList.Count) markersRenderer.materials = new Material[texturesList.Count];

        mesh.subMeshCount = texturesList.Count;

        for (int i = 0; i < texturesList.Count; i++)
        {
            int count = markerIndexList[i].Count;
            int[] indexes = new int[count * 6];

            for (int k = 0; k < count; k++)
            {
                int ik4 = markerIndexList[i][k] * 4;
                int index = k * 6;
                indexes[index] = ik4;
                indexes[index + 1] = ik4 + 1;
                indexes[index + 2] = ik4 + 2;

                indexes[index + 3] = ik4;
                indexes[index + 4] = ik4 + 2;
                indexes[index + 5] = ik4 + 3;
            }
            mesh.SetTriangles(indexes, i);

            Material material = markersRenderer.materials[i];
            if (material == null)
            {
                Material[] rendererMaterials = markersRenderer.materials;
                if (DynamicMeshControl.markerMaterial != null)
                    material = rendererMaterials[i] = new Material(DynamicMeshControl.markerMaterial);
                else material = rendererMaterials[i] = new Material(DynamicMeshControl.markerShader);
                markersRenderer.materials = rendererMaterials;
            }

            if (material.mainTexture != texturesList[i])
            {
                if (DynamicMeshControl.markerMaterial != null)
                {
                    material.shader = DynamicMeshControl.markerMaterial.shader;
                    material.CopyPropertiesFromMaterial(DynamicMeshControl.markerMaterial);
                    material.name = DynamicMeshControl.markerMaterial.name;
                }
                else
                {
                    material.shader = DynamicMeshControl.markerShader;
                    material.color = Color.white;
                }

                material.SetTexture("_MainTex", texturesList[i]);
            }
        }

        MeshUpdated?.Invoke(mesh, markersRenderer);
    }

    /// <summary>
    /// Raycast for checking if the mouse is over any marker. Call this on mouse move event.
    /// </summary>
    /// <param name="position">Mouse position.</param>
    /// <returns>Marker that catch the ray or Null otherwise</returns>
    public virtual OnlineMapsMarker PickMarkerAt(Vector2 position)
    {
        // Returns nothing before the first rebuild, or when no quad was kept.
        if (markerQuads == null || markerQuads.Count == 0) return null;

        OnlineMapsMarker marker = null;
        RaycastHit hit;

        // The ray must first hit the control's collider within 1000 units; the hit point is then
        // tested against every stored quad.
        if (DynamicMeshControl.cl.Raycast(DynamicMeshControl.activeCamera.ScreenPointToRay(position), out hit, 1000f))
        {
            double maxY = double.MaxValue;
            double minZoom = double.MinValue;
            foreach (MarkerQuad hi in markerQuads)
            {
                if (hi.IsInsideLoop(hit.point, DynamicMeshControl.transform))
                {
                    double z, y;
                    hi.Marker.GetPosition(out z, out y);
                    // && binds tighter than ||, so a marker wins if its second position value is
                    // smaller, or if it is equal within float.Epsilon and its first value is
                    // larger. Among overlapping markers, the one with the smallest second value is
                    // returned.
                    if (y < maxY || Math.Abs(y - maxY) < float.Epsilon && z > minZoom)
                    {
                        marker = hi.Marker;
                        maxY = y;
                        minZoom = z;
                    }
                }
            }
        }

        return marker;
    }
}
