/*
 * Builds the quad meshes that draw map markers and finds the marker under a screen point. Each
 * rebuild method filters the visible markers and orders them. It turns each marker into four
 * scene-space vertices in the shared vertices list, lifted by elevation and an optional per-marker
 * value, and records a MarkerQuad with those corners for hit testing. It groups quad numbers by
 * texture into submesh index lists and hands full batches to a mesh-building method, one mesh slot
 * per batch. The mesh methods read vertices and the texture groups to fill a mesh, its submeshes
 * and its materials. The picking methods cast a screen ray at the control's collider and test the
 * recorded quads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class MarkerMeshLayer2 : MarkerMeshLayer
{
    /// <summary>
    /// Rebuilds all marker geometry for the current view. Every time a batch fills, it goes to
    /// BuildBoxMesh and mesh slot i advances; the remainder goes to BuildMarkerMesh at the end.
    /// </summary>
    void RebuildMarkerMeshes()
    {
        RebuildContext c = new();
        c.Owner = this;
        // Makes sure mesh slot 0 exists before any mesh is cleared or filled.
        if (MarkerObjects == null)
        {
            CreateMarkerObject(0);
        }

        Map.GetCorners(out c.LeftLng, out c.TopLat, out c.RightLng, out c.BottomLat);
        // When the view crosses the antimeridian the right edge comes back smaller than the left;
        // adding 360 keeps the span positive, so left 170 and right -170 become 170 and 190.
        if (c.RightLng < c.LeftLng)
        {
            c.RightLng += 360.0;
        }

        c.zoom = Map.zoom;

        // Number of tiles across the world at this zoom, used below to wrap marker x; zoom 3 gives
        // 8.
        int tiles = 1 << c.zoom;

        // mapX and mapY are the tile coordinates of the view's top-left corner, and every marker
        // position is measured from them.
        Map.projection.CoordinatesToTile(c.LeftLng, c.TopLat, c.zoom, out double mapX, out double mapY);

        float bestYScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(c.LeftLng, c.TopLat, c.RightLng, c.BottomLat);
        // Factors from map pixels to scene units; lngF is negative, so a larger pixel x maps to a
        // smaller scene x.
        float lngF       = -DynamicMeshControl.sizeInScene.x / Map.width;
        float latF       = DynamicMeshControl.sizeInScene.y / Map.buffer.rect.height;

        // markerQuads is rebuilt from scratch so the picking methods only see quads from this
        // rebuild.
        if (markerQuads == null)
        {
            markerQuads = new List<MarkerQuad>();
        }
        else
        {
            for (int j = 0; j < markerQuads.Count; j++)
            {
                markerQuads[j].ResetPolygon();
            }

            markerQuads.Clear();
        }

        // textures[t] and indexes[t] stay paired: slot 0 always holds the default texture, and
        // indexes[t] lists the quad numbers drawn with textures[t]; index is the next quad number
        // and starts at 1.
        List<Texture>       textures = new() { DynamicMeshControl.markerManager.defaultTexture };
        List<List<int>>     indexes  = new() { new List<int>() };
        int                 index    = 1;
        // Scene-space box over the control's footprint, used for culling only when
        // checkMarker2DVisibility is bounds.
        Bounds              bounds   = new(
            new Vector3(
                DynamicMeshControl.sizeInScene.x / 2,
                701f,
                DynamicMeshControl.sizeInScene.y                     / 2),
            new Vector3(DynamicMeshControl.sizeInScene.x, 1560f, DynamicMeshControl.sizeInScene.y));

        IEnumerable<OnlineMapsMarker> markers;
        // A disabled marker manager yields an empty sequence, so the loop adds nothing and only
        // the final mesh call runs.
        if (DynamicMeshControl.markerManager.enabled)
        {
            markers = DynamicMeshControl.markerManager.Where(c.IsVisible);
        }
        else
        {
            markers = new List<OnlineMapsMarker>();
        }

        float[] markerOrder   = null;
        bool    orderByValue  = false;
        int     orderByValueI = 0;
        // A MarkerComparer replaces the default ordering completely, and MarkerHeightSelector is
        // then ignored.
        if (MarkerComparer != null)
        {
            markers = markers.OrderBy(m => m, MarkerComparer);
        }
        else
        {
            // Without a comparer, markers are ordered by colatitude; if MarkerHeightSelector is
            // set they are reordered by its value, and since OrderBy is stable, equal values keep
            // their colatitude order.
            markers      = markers.OrderBy(SortDelegates.Instance.GetColatitude);
            orderByValue = MarkerHeightSelector != null;
            if (orderByValue)
            {
                int                  markersCount = markers.Count();
                MarkerSortEntry[]    mos          = new MarkerSortEntry[markersCount];
                foreach (OnlineMapsMarker marker in markers)
                {
                    mos[orderByValueI++] = new MarkerSortEntry { Marker = marker, Altitude = MarkerHeightSelector(marker) };
                }

                // markerOrder[k] ends up holding the selector value of markersArray[k], so the
                // drawing loop reads a marker's lift by its position in the sequence.
                markerOrder = new float[markersCount];
                OnlineMapsMarker[] markersArray = new OnlineMapsMarker[markersCount];
                int                omos         = 0;
                foreach (MarkerSortEntry mo in mos.OrderBy(SortDelegates.Instance.GetAltitude))
                {
                    markersArray[omos] = mo.Marker;
                    markerOrder[omos]  = mo.Altitude;
                    omos++;
                    mo.ClearMarkerRef54();
                }

                markers = markersArray;
            }
        }

        // vertices is a shared field reused across rebuilds and batches; the mesh methods read it
        // directly.
        if (vertices == null)
        {
            vertices = new List<Vector3>();
        }
        else
        {
            vertices.Clear();
        }

        Vector3 markerManagerPosition = DynamicMeshControl.transform.position;

        // Clearing every existing mesh means slots this rebuild does not reach show nothing rather
        // than old markers.
        foreach (Mesh mesh in MarkerMeshes)
        {
            mesh.Clear();
        }

        float zoomDiv = Map.zoomDiv;
        Matrix4x4 matrix = new();
        int i = 0;

        bool useElevation = HasActiveElevationManager;
        // orderByValueI counts markers in drawing order and is incremented before any culling
        // continue, so it stays aligned with markerOrder even when markers are skipped.
        orderByValueI = -1;
        foreach (OnlineMapsMarker marker in markers)
        {
            orderByValueI++;

            marker.GetPosition(out double markerMX, out double markerMY);
            // markerSize holds the scaled GetPositionOnTexture result; subtracting it below puts
            // that point of the texture on the marker's position instead of the texture's corner.
            Vector2 markerSize = OnlineMapsVector2i.ToVector2(marker.GetPositionOnTexture());
            markerSize *= marker.scale;

            // Wraps the horizontal distance across the world seam: with 8 tiles, a difference
            // below -halfWorldWidth gets 8 added and one above halfWorldWidth gets 8 subtracted,
            // so a marker just past the seam lands beside the view.
            markerMX -= mapX;
            if (markerMX < -OnlineMapsUtils.halfWorldWidth)
            {
                markerMX += tiles;
            }
            else if (markerMX > OnlineMapsUtils.halfWorldWidth)
            {
                markerMX -= tiles;
            }

            // Tile offsets become pixels from the view's top-left corner: divide by zoomDiv,
            // multiply by tileSize, then shift by the pivot.
            markerMX /= zoomDiv;
            markerMX =  markerMX * OnlineMapsUtils.tileSize - markerSize.x;

            markerMY -= mapY;
            markerMY /= zoomDiv;
            markerMY =  markerMY * OnlineMapsUtils.tileSize - markerSize.y;

            // A marker without a texture gets the default one and is resized, so the width and
            // height below are never read from a null texture.
            if (marker.texture == null)
            {
                marker.texture = DynamicMeshControl.markerManager.defaultTexture;
                marker.InitSize();
            }

            float markerWidth  = marker.texture.width * marker.scale;
            float markerHeight = marker.texture.height * marker.scale;

            // x and sX are the quad's side edges and zy and y its other two edges, all in scene
            // units.
            float x  = (float)(markerMX * lngF);
            float zy = (float)(markerMY * latF);
            float sX = (float)((markerMX + markerWidth) * lngF);
            float y  = (float)((markerMY + markerHeight) * latF);

            // offset is the pivot in scene units; the corners are built relative to it so the
            // rotation turns the quad around the pivot, and the offset is added back afterwards.
            Vector3 offset = new(
                (float)((markerMX + markerSize.x) * lngF),
                651f,
                (float)((markerMY + markerSize.y) * latF));

            Vector3 bl = new(x - offset.x, 0, zy - offset.z);
            Vector3 br = new(sX - offset.x, 12.5f, zy - offset.z);
            Vector3 tr = new(sX - offset.x, 25, y - offset.z);
            Vector3 tl = new(x - offset.x, 37.5f, y - offset.z);

            // Mathf.Repeat maps the angle into [0, 360), so -90 becomes 270 and 360 becomes 0, and
            // a result of 0 skips the matrix.
            float rotation = Mathf.Repeat(marker.rotation, 360);
            if (Math.Abs(rotation) > float.Epsilon)
            {
                matrix.SetTRS(
                    Vector3.zero,
                    Quaternion.Euler(0, rotation, 0),
                    Vector3.one);

                bl = matrix.MultiplyPoint(bl) + offset;
                br = matrix.MultiplyPoint(br) + offset;
                tr = matrix.MultiplyPoint(tr) + offset;
                tl = matrix.MultiplyPoint(tl) + offset;
            }
            else
            {
                bl += offset;
                br += offset;
                tr += offset;
                tl += offset;
            }

            // The corner y values set so far only matter for this test, because all four are
            // overwritten right after it.
            if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.bounds)
            {
                Vector3 center = (br + tl) / 2;
                Vector3 size   = tl - br;
                if (!bounds.Intersects(new Bounds(center, size)))
                {
                    continue;
                }
            }

            // Elevation is sampled once at the quad's centre, so the whole quad sits flat at one
            // height.
            float elevation = useElevation
                ? ElevationManager.GetElevationValue(
                    (x + sX) / 2,
                    (zy + y) / 2,
                    bestYScale,
                    c.LeftLng,
                    c.TopLat,
                    c.RightLng,
                    c.BottomLat)
                : 0;

            // Adds the marker's MarkerHeightSelector value to its height; with ascending order,
            // later markers get equal or larger lifts.
            float plusY = orderByValue ? markerOrder[orderByValueI] : 0;

            bl.y = br.y = tr.y = tl.y = elevation + plusY;

            // lastCount is the index of this quad's first vertex, passed to MarkerMeshCallback so
            // a handler can change the four vertices just added.
            int lastCount = vertices.Count;

            vertices.Add(bl);
            vertices.Add(br);
            vertices.Add(tr);
            vertices.Add(tl);

            // The stored corners are shifted by the control's position for the hit tests in the
            // picking methods.
            markerQuads.Add(
                new MarkerQuad(
                    marker,
                    bl + markerManagerPosition,
                    br + markerManagerPosition,
                    tr + markerManagerPosition,
                    tl + markerManagerPosition));

            MarkerMeshCallback?.Invoke(marker, vertices, lastCount);

            // Markers with textures default, A, default, B, numbered 1 to 4, give textures
            // [default, A, B] and indexes [[1, 3], [2], [4]].
            if (marker.texture == DynamicMeshControl.markerManager.defaultTexture)
            {
                indexes[0].Add(index);
            }
            else
            {
                int ti = textures.IndexOf(marker.texture);
                if (ti != -1)
                {
                    indexes[ti].Add(index);
                }
                else
                {
                    textures.Add(marker.texture);
                    indexes.Add(new List<int>());
                    indexes[indexes.Count - 1].Add(index);
                }
            }

            index++;

            // After N quads index is N + 1, so with a limit of 400 vertices the batch is built
            // when index reaches 100, after 99 quads; the lists then return to their starting
            // state and i moves to the next mesh slot.
            if (index == OnlineMapsUtils.maxVerticesInMesh / 4)
            {
                BuildBoxMesh(index, textures, indexes, i);
                i++;
                vertices.Clear();
                index = 1;
                textures.Clear();
                textures.Add(DynamicMeshControl.markerManager.defaultTexture);
                indexes.Clear();
                indexes.Add(new List<int>());
            }
        }

        // Builds whatever is left after the last flush, even when no marker was added.
        BuildMarkerMesh(index, textures, indexes, i);
    }

    /// <summary>
    /// Returns the marker whose recorded quad contains the point where a ray from the screen
    /// position hits the control's collider, or null when there are no quads, the ray misses within
    /// its distance, or no quad contains the point.
    /// </summary>
    public virtual OnlineMapsMarker GetMarkerAtPoint(Vector2 screenPosition)
    {
        if (markerQuads == null || markerQuads.Count == 0)
        {
            return null;
        }

        OnlineMapsMarker m = null;
        Ray              ray = DynamicMeshControl.activeCamera.ScreenPointToRay(screenPosition);

        if (DynamicMeshControl.cl.Raycast(ray, out RaycastHit hit, 1933f))
        {
            // Start values that let the first containing quad always win.
            double maxX = double.MinValue;
            double minY = double.MaxValue;

            foreach (MarkerQuad item in markerQuads)
            {
                if (!item.IsInsideLoop(hit.point, DynamicMeshControl.transform)) continue;

                item.Marker.GetPosition(out double px, out double py);
                // A quad replaces the current pick when its position y is below minY, or when y is
                // within the tolerance of minY and x is above maxX; a pick at y 10 followed by a
                // quad at y 12 with larger x switches to the second, and minY becomes 12.
                if (!(py < minY) && (!(Math.Abs(py - minY) < 895d) || !(px > maxX))) continue;

                minY = py;
                maxX = px;
                m = item.Marker;
            }
        }

        return m;
    }

    /// <summary>
    /// Follows the same steps as RebuildMarkerMeshes, but clears old quads with ClearState16, uses
    /// its own culling box and pivot height, sends full batches to ApplyMarkerMeshAlt and sends the
    /// remainder to UploadMarkerMeshesThree.
    /// </summary>
    void RebuildMarkerMeshesAlt()
    {
        RebuildContext c = new();
        c.Owner = this;
        if (MarkerObjects == null)
        {
            CreateMarkerObject(0);
        }

        Map.GetCorners(out c.LeftLng, out c.TopLat, out c.RightLng, out c.BottomLat);
        // Adds 360 to the right edge when the view spans the antimeridian, as in
        // RebuildMarkerMeshes.
        if (c.RightLng < c.LeftLng)
        {
            c.RightLng += 360.0;
        }

        c.zoom = Map.zoom;

        int tiles = 1 << c.zoom;

        Map.projection.CoordinatesToTile(c.LeftLng, c.TopLat, c.zoom, out double mapX, out double mapY);

        float bestYScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(c.LeftLng, c.TopLat, c.RightLng, c.BottomLat);
        float lngF       = -DynamicMeshControl.sizeInScene.x / Map.width;
        float latF       = DynamicMeshControl.sizeInScene.y / Map.buffer.rect.height;

        if (markerQuads == null)
        {
            markerQuads = new List<MarkerQuad>();
        }
        else
        {
            for (int j = 0; j < markerQuads.Count; j++)
            {
                markerQuads[j].ClearState16();
            }

            markerQuads.Clear();
        }

        List<Texture>       textures = new() { DynamicMeshControl.markerManager.defaultTexture };
        List<List<int>>     indexes  = new() { new List<int>() };
        int                 index    = 1;
        Bounds              bounds   = new(
            new Vector3(
                DynamicMeshControl.sizeInScene.x / 2,
                845f,
                DynamicMeshControl.sizeInScene.y                     / 2),
            new Vector3(DynamicMeshControl.sizeInScene.x, 542f, DynamicMeshControl.sizeInScene.y));

        IEnumerable<OnlineMapsMarker> markers;
        if (DynamicMeshControl.markerManager.enabled)
        {
            markers = DynamicMeshControl.markerManager.Where(c.IsVisible);
        }
        else
        {
            markers = new List<OnlineMapsMarker>();
        }

        float[] markerOrder   = null;
        bool    orderByValue  = false;
        int     orderByValueI = 0;
        if (MarkerComparer != null)
        {
            markers = markers.OrderBy(m => m, MarkerComparer);
        }
        else
        {
            // Colatitude order first; with MarkerHeightSelector set, a stable reorder by its value
            // fills markerOrder in step with markersArray.
            markers      = markers.OrderBy(SortDelegates.Instance.GetColatitude);
            orderByValue = MarkerHeightSelector != null;
            if (orderByValue)
            {
                int                  markersCount = markers.Count();
                MarkerSortEntry[]    mos          = new MarkerSortEntry[markersCount];
                foreach (OnlineMapsMarker marker in markers)
                {
                    mos[orderByValueI++] = new MarkerSortEntry { Marker = marker, Altitude = MarkerHeightSelector(marker) };
                }

                markerOrder = new float[markersCount];
                OnlineMapsMarker[] markersArray = new OnlineMapsMarker[markersCount];
                int                omos         = 0;
                foreach (MarkerSortEntry mo in mos.OrderBy(SortDelegates.Instance.GetAltitude))
                {
                    markersArray[omos] = mo.Marker;
                    markerOrder[omos]  = mo.Altitude;
                    omos++;
                    mo.ClearMarkerRef46();
                }

                markers = markersArray;
            }
        }

        if (vertices == null)
        {
            vertices = new List<Vector3>();
        }
        else
        {
            vertices.Clear();
        }

        Vector3 markerManagerPosition = DynamicMeshControl.transform.position;

        foreach (Mesh mesh in MarkerMeshes)
        {
            mesh.Clear();
        }

        float zoomDiv = Map.zoomDiv;
        Matrix4x4 matrix = new();
        int i = 0;

        bool useElevation = HasActiveElevationManager;
        // Counts every marker, including culled ones, so markerOrder[orderByValueI] always belongs
        // to the current marker.
        orderByValueI = -1;
        foreach (OnlineMapsMarker marker in markers)
        {
            ++orderByValueI;

            marker.GetPosition(out double markerMX, out double markerMY);
            Vector2 markerSize = OnlineMapsVector2i.ToVector2(marker.GetPositionOnTexture());
            markerSize *= marker.scale;

            markerMX -= mapX;
            // Shifts the x distance by the tile count when it is more than halfWorldWidth away,
            // keeping markers near the seam beside the view.
            if (markerMX < -OnlineMapsUtils.halfWorldWidth)
            {
                markerMX += tiles;
            }
            else if (markerMX > OnlineMapsUtils.halfWorldWidth)
            {
                markerMX -= tiles;
            }

            markerMX /= zoomDiv;
            markerMX =  markerMX * OnlineMapsUtils.tileSize - markerSize.x;

            markerMY -= mapY;
            markerMY /= zoomDiv;
            markerMY =  markerMY * OnlineMapsUtils.tileSize - markerSize.y;

            if (marker.texture == null)
            {
                marker.texture = DynamicMeshControl.markerManager.defaultTexture;
                marker.InitSize();
            }

            float markerWidth  = marker.texture.width * marker.scale;
            float markerHeight = marker.texture.height * marker.scale;

            float x  = (float)(markerMX * lngF);
            float zy = (float)(markerMY * latF);
            float sX = (float)((markerMX + markerWidth) * lngF);
            float y  = (float)((markerMY + markerHeight) * latF);

            Vector3 offset = new(
                (float)((markerMX + markerSize.x) * lngF),
                692f,
                (float)((markerMY + markerSize.y) * latF));

            Vector3 bl = new(x - offset.x, 0, zy - offset.z);
            Vector3 br = new(sX - offset.x, 12.5f, zy - offset.z);
            Vector3 tr = new(sX - offset.x, 25, y - offset.z);
            Vector3 tl = new(x - offset.x, 37.5f, y - offset.z);

            // An angle that wraps to 0 adds the offset without building a rotation matrix.
            float rotation = Mathf.Repeat(marker.rotation, 360);
            if (Math.Abs(rotation) > float.Epsilon)
            {
                matrix.SetTRS(
                    Vector3.zero,
                    Quaternion.Euler(0, rotation, 0),
                    Vector3.one);

                bl = matrix.MultiplyPoint(bl) + offset;
                br = matrix.MultiplyPoint(br) + offset;
                tr = matrix.MultiplyPoint(tr) + offset;
                tl = matrix.MultiplyPoint(tl) + offset;
            }
            else
            {
                bl += offset;
                br += offset;
                tr += offset;
                tl += offset;
            }

            // Culled quads add no vertices and no quad number, yet orderByValueI has already
            // advanced.
            if (DynamicMeshControl.checkMarker2DVisibility == PivotBoundsMode.bounds)
            {
                Vector3 center = (br + tl) / 2;
                Vector3 size   = tl - br;
                if (!bounds.Intersects(new Bounds(center, size)))
                {
                    continue;
                }
            }

            float elevation = useElevation
                ? ElevationManager.GetElevationValue(
                    (x + sX) / 2,
                    (zy + y) / 2,
                    bestYScale,
                    c.LeftLng,
                    c.TopLat,
                    c.RightLng,
                    c.BottomLat)
                : 0;

            // Final height is the elevation at the quad's centre plus the selector value.
            float plusY = orderByValue ? markerOrder[orderByValueI] : 0;

            bl.y = br.y = tr.y = tl.y = elevation + plusY;

            int lastCount = vertices.Count;

            vertices.Add(bl);
            vertices.Add(br);
            vertices.Add(tr);
            vertices.Add(tl);

            markerQuads.Add(
                new MarkerQuad(
                    marker,
                    bl + markerManagerPosition,
                    br + markerManagerPosition,
                    tr + markerManagerPosition,
                    tl + markerManagerPosition));

            MarkerMeshCallback?.Invoke(marker, vertices, lastCount);

            if (marker.texture == DynamicMeshControl.markerManager.defaultTexture)
            {
                indexes[0].Add(index);
            }
            else
            {
                int ti = textures.IndexOf(marker.texture);
                if (ti != -1)
                {
                    indexes[ti].Add(index);
                }
                else
                {
                    textures.Add(marker.texture);
                    indexes.Add(new List<int>());
                    indexes[indexes.Count - 1].Add(index);
                }
            }

            index++;

            // Flushes a full batch and resets the texture groups so the next mesh slot starts with
            // only the default texture.
            if (index == OnlineMapsUtils.maxVerticesInMesh / 4)
            {
                ApplyMarkerMeshAlt(index, textures, indexes, i);
                i++;
                vertices.Clear();
                index = 1;
                textures.Clear();
                textures.Add(DynamicMeshControl.markerManager.defaultTexture);
                indexes.Clear();
                indexes.Add(new List<int>());
            }
        }

        // Uploads the last, possibly partial or empty, batch.
        UploadMarkerMeshesThree(index, textures, indexes, i);
    }

    /// <summary>
    /// Fills mesh slot i from the shared vertices: upward normals, one fixed UV per corner, one
    /// submesh per entry of textures built from indexes, and one material per submesh; then raises
    /// MeshUpdated.
    /// </summary>
    void UpdateMarkerMesh(int index, List<Texture> textures, List<List<int>> indexes, int i)
    {
        int                 count = textures.Count;
        Vector2[]           uvs   = new Vector2[vertices.Count];
        Vector3[]           normals = new Vector3[vertices.Count];
        Vector2             bl    = new(1993f, 1069f), tl = new(730f, 165f), tr = new(806f, 1867f), br = new(1867f, 1339f);

        // Writes four normals and four UVs per quad, in the same corner order as the vertices.
        for (int j = 0; j < index; j++)
        {
            int n = j * 4;
            normals[n]     = Vector3.up;
            normals[n + 1] = Vector3.up;
            normals[n + 2] = Vector3.up;
            normals[n + 3] = Vector3.up;

            int u = j * 4;
            uvs[u]     = bl;
            uvs[u + 1] = tl;
            uvs[u + 2] = tr;
            uvs[u + 3] = br;
        }

        if (MarkerObjects == null)
        {
            CreateMarkerObject(i);
        }

        // Slot i is created when MarkerMeshes does not yet reach it or holds null there.
        Mesh mesh = i < MarkerMeshes.Count ? MarkerMeshes[i] : null;
        if (mesh == null)
        {
            mesh = CreateMarkerObject(i);
        }

        mesh.SetVertices(vertices);
        mesh.uv      = uvs;
        mesh.normals = normals;

        Renderer meshRenderer = MarkerRenderers[i];
        // A resized array starts as all nulls, and the submesh loop creates each missing material.
        if (meshRenderer.materials.Length != count)
        {
            meshRenderer.materials = new Material[count];
        }

        mesh.subMeshCount = count;
        for (int j = 0; j < count; j++)
        {
            int quadsCount = indexes[j].Count;
            int[] tris = new int[quadsCount * 6];
            // Each quad becomes two triangles sharing the diagonal from its first to third vertex;
            // quad number 2 gives q = 8 and indices 8, 9, 10 and 8, 10, 11.
            for (int k = 0; k < quadsCount; k++)
            {
                int q  = indexes[j][k] * 4;
                int qx = k * 6;
                tris[qx]     = q;
                tris[qx + 1] = q + 1;
                tris[qx + 2] = q + 2;

                tris[qx + 3] = q;
                tris[qx + 4] = q + 2;
                tris[qx + 5] = q + 3;
            }

            mesh.SetTriangles(tris, j);

            Material material = meshRenderer.materials[j];
            // A new material copies markerMaterial when one is set, otherwise it is built from
            // markerShader.
            if (material == null)
            {
                if (DynamicMeshControl.markerMaterial != null)
                {
                    material = meshRenderer.materials[j] = new Material(DynamicMeshControl.markerMaterial);
                }
                else
                {
                    material = meshRenderer.materials[j] = new Material(DynamicMeshControl.markerShader);
                }
            }

            // Only when the texture differs is the material reset, from markerMaterial or to
            // markerShader with white colour, and then given textures[j] under the property name
            // passed to SetTexture.
            if (material.mainTexture != textures[j])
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
                    material.color  = Color.white;
                }

                material.SetTexture("&types=", textures[j]);
            }
        }

        // Handlers receive slot i's mesh and renderer after all submeshes and materials are set.
        MeshUpdated?.Invoke(mesh, meshRenderer);
    }

    /// <summary>
    /// Does the same work as UpdateMarkerMesh, but with its own fixed UV values and texture
    /// property name.
    /// </summary>
    void UpdateMarkerMeshBatch(int index, List<Texture> textures, List<List<int>> indexes, int i)
    {
        int                 count = textures.Count;
        Vector2[]           uvs   = new Vector2[vertices.Count];
        Vector3[]           normals = new Vector3[vertices.Count];
        Vector2             bl    = new(719f, 911f), tl = new(370f, 799f), tr = new(680f, 648f), br = new(857f, 344f);

        for (int j = 0; j < index; j++)
        {
            int n = j * 4;
            normals[n]     = Vector3.up;
            normals[n + 1] = Vector3.up;
            normals[n + 2] = Vector3.up;
            normals[n + 3] = Vector3.up;

            int u = j * 4;
            uvs[u]     = bl;
            uvs[u + 1] = tl;
            uvs[u + 2] = tr;
            uvs[u + 3] = br;
        }

        if (MarkerObjects == null)
        {
            CreateMarkerObject(i);
        }

        Mesh mesh = i < MarkerMeshes.Count ? MarkerMeshes[i] : null;
        if (mesh == null)
        {
            mesh = CreateMarkerObject(i);
        }

        mesh.SetVertices(vertices);
        mesh.uv      = uvs;
        mesh.normals = normals;

        Renderer meshRenderer = MarkerRenderers[i];
        if (meshRenderer.materials.Length != count)
        {
            meshRenderer.materials = new Material[count];
        }

        mesh.subMeshCount = count;
        // Submesh j draws only the quads listed in indexes[j], with textures[j] on its material.
        for (int j = 0; j < count; j++)
        {
            int quadsCount = indexes[j].Count;
            int[] tris = new int[quadsCount * 6];
            for (int k = 0; k < quadsCount; k++)
            {
                int q  = indexes[j][k] * 4;
                int qx = k * 6;
                tris[qx]     = q;
                tris[qx + 1] = q + 1;
                tris[qx + 2] = q + 2;

                tris[qx + 3] = q;
                tris[qx + 4] = q + 2;
                tris[qx + 5] = q + 3;
            }

            mesh.SetTriangles(tris, j);

            Material material = meshRenderer.materials[j];
            if (material == null)
            {
                if (DynamicMeshControl.markerMaterial != null)
                {
                    material = meshRenderer.materials[j] = new Material(DynamicMeshControl.markerMaterial);
                }
                else
                {
                    material = meshRenderer.materials[j] = new Material(DynamicMeshControl.markerShader);
                }
            }

            // Unchanged textures keep the material as it is, so repeated rebuilds do not reset
            // material properties.
            if (material.mainTexture != textures[j])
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
                    material.color  = Color.white;
                }

                material.SetTexture("' does not exist in the mod", textures[j]);
            }
        }

        // Raised once per call, for the slot just filled.
        MeshUpdated?.Invoke(mesh, meshRenderer);
    }

    /// <summary>
    /// Uses the same selection rule as GetMarkerAtPoint, but tests quads with IsInsideOutline and
    /// has its own ray distance and tolerance.
    /// </summary>
    public virtual OnlineMapsMarker GetMarkerAtPointFromRay(Vector2 screenPosition)
    {
        if (markerQuads == null || markerQuads.Count == 0)
        {
            return null;
        }

        OnlineMapsMarker m = null;
        Ray              ray = DynamicMeshControl.activeCamera.ScreenPointToRay(screenPosition);

        if (DynamicMeshControl.cl.Raycast(ray, out RaycastHit hit, 582f))
        {
            double maxX = double.MinValue;
            double minY = double.MaxValue;

            foreach (MarkerQuad item in markerQuads)
            {
                if (!item.IsInsideOutline(hit.point, DynamicMeshControl.transform)) continue;

                item.Marker.GetPosition(out double px, out double py);
                // Accepts a lower y outright, and a y within the tolerance of minY only when x is
                // greater than maxX.
                if (!(py < minY) && (!(Math.Abs(py - minY) < 829d) || !(px > maxX))) continue;

                minY = py;
                maxX = px;
                m = item.Marker;
            }
        }

        return m;
    }
}
