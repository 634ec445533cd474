/*
 * Turns one map way and its nodes into a building GameObject with a two-submesh mesh: walls in
 * submesh 0 and roof in submesh 1. Create checks and cleans up the outline, centres it, picks
 * per-building materials and works out height from tags, then fills static vertex, UV and triangle
 * lists held in OnlineMapsBuildingBase. CreateHouseWall must run before CreateHouseRoof, because
 * the roof's triangle indices are shifted by the number of wall vertices already in meshVertices.
 * Every call to Create shares these static lists, so calls must not overlap. Dispose releases the
 * way, the nodes and the materials and mesh that Create made for the building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Class of buildings without using an external library.
/// </summary>
[AddComponentMenu("")]
public class OnlineMapsBuildingBuiltIn : OnlineMapsBuildingBase
{
    /// <summary>
    /// Reused by every Create call and cleared at its start; each building keeps its own copy in
    /// nodes, so later calls do not change a finished building.
    /// </summary>
    private static List<GeoNode> usedNodes;
    /// <summary>
    /// The wall and roof materials and the mesh are created for this one building in Create, so
    /// Dispose can destroy them without touching shared assets.
    /// </summary>
    private Material wallMaterial;
    private Material roofMaterial;
    private Mesh buildingMesh;

    /// <summary>
    /// Resets the way and every stored node before dropping the references, then destroys the
    /// building's own materials and mesh.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        if (way != null) way.Reset();
        way = null;
        if (nodes != null)
        {
            foreach (GeoNode node in nodes) node.Reset();
        }
        nodes = null;
        MapGeometry.SafeDestroy(wallMaterial);
        MapGeometry.SafeDestroy(roofMaterial);
        MapGeometry.SafeDestroy(buildingMesh);
    }

    /// <summary>
    /// Runs after ApplyHouseTags and takes part of the total height for the roof. A roof:shape tag
    /// counts only when it is dome or pyramidal and roof:height is also given; both become a Dome.
    /// Any other shape leaves the roof flat, and then roof:height and min_height are ignored.
    /// </summary>
    private static void ApplyRoofTags(Way way, ref float height, ref OnlineMapsBuildingBase.RoofShape roofShape, ref float roofHeight)
    {
        string tag2 = way.GetTagValue("roof:shape");
        string tag1 = way.GetTagValue("roof:height");
        string tag3 = way.GetTagValue("min_height");

        if (!string.IsNullOrEmpty(tag2))
        {
            if ((tag2 == "dome" || tag2 == "pyramidal") && !string.IsNullOrEmpty(tag1))
            {
                OnlineMapsBuildingBase.GetHeightFromString(tag1, ref roofHeight);
                height = height - roofHeight;
                roofShape = OnlineMapsBuildingBase.RoofShape.Dome;
            }
        }
        else if (!string.IsNullOrEmpty(tag1))
        {
            OnlineMapsBuildingBase.GetHeightFromString(tag1, ref roofHeight);
            height = height - roofHeight;
            roofShape = OnlineMapsBuildingBase.RoofShape.Dome;
        }
        else if (!string.IsNullOrEmpty(tag3))
        {
            // Example: height 30 and min_height 20 give walls of 20 and roofHeight 10, so the dome
            // apex ends at 30.
            float oldh = height;
            OnlineMapsBuildingBase.GetHeightFromString(tag3, ref height);
            roofHeight = oldh - height;
            roofShape = OnlineMapsBuildingBase.RoofShape.Dome;
        }
    }

    /// <summary>
    /// Builds the roof vertices, triangles and UVs and appends them after the wall data. On empty
    /// triangulation or an exception it sets BFIBACJPGII, which makes Create destroy the
    /// GameObject.
    /// </summary>
    private void CreateHouseRoof(List<Vector3> baseVertices, float height, float roofHeight, RoofShape roofShape)
    {
        // Packed x,z pairs, one pair per unique outline point, for the flat triangulator.
        float[] roofPoints = new float[baseVertices.Count * 2];

        if (roofVertices == null) roofVertices = new List<Vector3>(baseVertices.Count);
        else roofVertices.Clear();

        int points = CollectRoofVertices(baseVertices, roofVertices, roofPoints, height);

        try
        {
            CreateHouseRoofTriangles(points, roofVertices, roofShape, roofPoints, height, roofHeight, ref roofTriangles);
            // An empty result happens for any roof shape that CreateHouseRoofTriangles does not
            // handle, or when triangulation yields nothing.
            if (roofTriangles.Count == 0)
            {
                BFIBACJPGII = true;
                return;
            }

            // The cross product of the first triangle's two edges tells which way the roof faces;
            // a negative y means it faces downward.
            Vector3 normal = roofVertices[roofTriangles[1]] - roofVertices[roofTriangles[0]];
            Vector3 cross = roofVertices[roofTriangles[2]] - roofVertices[roofTriangles[0]];
            Vector3 up = Vector3.Cross(normal, cross);
            // Reversing the whole flat index list flips the winding of every triangle, e.g.
            // [a,b,c,d,e,f] becomes (f,e,d),(c,b,a).
            if (up.y < 0) roofTriangles.Reverse();

            // Roof UVs are a planar projection: the x,z bounding box of the roof vertices,
            // including a dome apex, maps onto 0..1.
            float minx = float.MaxValue, minz = float.MaxValue, maxx = float.MinValue, maxz = float.MinValue;
            int ectr;
            Vector3 ve;
            for (ectr = 0; ectr < roofVertices.Count; ectr += 1)
            {
                ve = roofVertices[ectr];
                if (ve.x < minx) minx = ve.x;
                if (ve.z < minz) minz = ve.z;
                if (ve.x > maxx) maxx = ve.x;
                if (ve.z > maxz) maxz = ve.z;
            }

            float wh = maxx - minx;
            float lh = maxz - minz;

            for (ectr = 0; ectr < roofVertices.Count; ectr += 1)
            {
                Vector3 ve2 = roofVertices[ectr];
                OnlineMapsBuildingBase.meshUVs.Add(new Vector2((ve2.x - minx) / wh, (ve2.z - minz) / lh));
            }

            // meshVertices holds only wall vertices here, so adding this count makes the roof
            // indices point past them to the roof vertices appended next; meshUVs already has the
            // matching wall UVs ahead of the roof UVs.
            int cnt = OnlineMapsBuildingBase.meshVertices.Count;
            for (ectr = 0; ectr < OnlineMapsBuildingBase.roofTriangles.Count; ectr += 1)
            {
                OnlineMapsBuildingBase.roofTriangles[ectr] += cnt;
            }

            OnlineMapsBuildingBase.meshVertices.AddRange(roofVertices);
        }
        catch (Exception)
        {
            // Logs the list sizes and marks the building as failed, then rethrows, so the
            // exception still reaches the caller of Create.
            Debug.Log(OnlineMapsBuildingBase.roofTriangles.Count + "   " + OnlineMapsBuildingBase.roofVertices.Count);
            BFIBACJPGII = true;
            throw;
        }
    }

    /// <summary>
    /// Builds the wall quads, then stretches the texture tiling with the building's size. With
    /// perimeter 200, height 15 and materialScale (1,1), the x tiling is multiplied by 2 and the y
    /// tiling by 0.5.
    /// </summary>
    private void CreateHouseWall(List<Vector3> baseVertices, float height, Material material, Vector2 materialScale)
    {
        CreateHouseWallMesh(baseVertices, height, false);
        Vector2 scale = material.mainTextureScale;
        // perimeter is set by CreateHouseWallVertices inside CreateHouseWallMesh, so it must be
        // read after that call.
        scale.x *= perimeter / 100 * materialScale.x;
        scale.y *= height / 30 * materialScale.y;
        material.mainTextureScale = scale;
    }

    /// <summary>
    /// Appends four vertices per outline edge to vertices and four matching UVs, sets perimeter,
    /// and returns which way round the outline runs. It assumes vertices starts empty, because the
    /// perimeter and UV loops index from 0.
    /// </summary>
    private bool CreateHouseWallVertices(float height, List<Vector3> baseVertices, List<Vector3> vertices, List<Vector2> uvs)
    {
        float y = height;
        int i0 = baseVertices.Count;
        Vector3 last0 = Vector3.zero;
        Vector3 last1 = Vector3.zero;

        // Runs one step past the last point and wraps to index 0, so the closing edge from the
        // last point back to the first also gets a wall.
        for (int i = 0; i <= i0; i++)
        {
            int ig = i;
            if (ig >= i0) ig -= i0;

            Vector3 p0 = baseVertices[ig];
            Vector3 p1 = new Vector3(p0.x, y, p0.z);

            if (i > 0)
            {
                // Quad order is previous bottom, previous top, current bottom, current top;
                // SwitchIndices depends on this order.
                vertices.Add(last0);
                vertices.Add(last1);
                vertices.Add(p0);
                vertices.Add(p1);
            }

            last0 = p0;
            last1 = p1;
        }

        float passed = 0;
        perimeter = 0;
        int num = (vertices.Count / 4);

        // Adds up the bottom edge lengths (entries 0 and 2 of each quad) to get the outline
        // perimeter.
        for (int i = 0; i < num; i++)
        {
            int index = i * 4;
            int index2 = (i * 4) + 2;
            float d = (vertices[index] - vertices[index2]).magnitude;
            perimeter += d;
        }

        float px = 0;
        for (int i = 0; i < num; i++)
        {
            int index = i * 4;
            int index2 = (i * 4) + 2;

            float d = (vertices[index] - vertices[index2]).magnitude;

            // U runs from 0 to 1 around the perimeter and V is 0 at the bottom and 1 at the top.
            // For a 10 by 20 rectangle the perimeter is 60, so the first 10-long edge spans U 0 to
            // 0.1667.
            float u12 = px / perimeter;
            passed += d;
            px = passed;
            float u22 = px / perimeter;

            uvs.Add(new Vector2(u12, 0));
            uvs.Add(new Vector2(u12, 1));
            uvs.Add(new Vector2(u22, 0));
            uvs.Add(new Vector2(u22, 1));
        }

        // determine the direction of the vertices
        int left = -1;
        // Despite its name, minX tracks the smallest z; the point with the lowest z is used to
        // test the winding direction.
        float minX = float.MaxValue;
        for (int i = 0; i < i0; i++)
        {
            if (baseVertices[i].z < minX)
            {
                minX = baseVertices[i].z;
                left = i;
            }
        }

        int n1 = left - 1;
        if (n1 < 0) n1 = i0 - 1;

        int n2 = left + 1;
        if (n2 >= i0) n2 = 0;

        // Compares the bearing from that point to its next neighbour with the bearing to its
        // previous neighbour; the result picks the triangle order in SwitchIndices.
        float d2 = MapGeometry.Bearing(baseVertices[left], baseVertices[n2]);
        float d1 = MapGeometry.Bearing(baseVertices[left], baseVertices[n1]);

        return d2 < d1;
    }

    /// <summary>
    /// inverted flips the detected winding; Create always passes false.
    /// </summary>
    private void CreateHouseWallMesh(List<Vector3> baseVertices, float height, bool inverted)
    {
        bool retidx = CreateHouseWallVertices(height, baseVertices, OnlineMapsBuildingBase.meshVertices, OnlineMapsBuildingBase.meshUVs);
        if (inverted) retidx = !retidx;
        SwitchIndices(OnlineMapsBuildingBase.meshVertices, retidx);
    }

    /// <summary>
    /// Makes a fan roof: one triangle from each outline edge to an apex at the average of the
    /// vertices, raised to height. A square gives four triangles sharing apex index 4.
    /// </summary>
    private static void CreateHouseRoofDome(float height, List<Vector3> vertices, List<int> triangles)
    {
        Vector3 offset = Vector3.zero;
        // The average is taken before the apex is added, so the apex does not count toward its own
        // position.
        offset = vertices.Aggregate(offset, (current, point) => current + point) / vertices.Count;
        offset.y = height;

        int onum = vertices.Count;

        for (int i = 0; i < vertices.Count; i++)
        {
            int i0 = i;
            int i1 = i + 1;
            if (i1 >= vertices.Count) i1 -= vertices.Count;

            triangles.AddRange(new[] {i0, i1, onum});
        }

        // The apex goes last, at index onum, after the triangles that refer to it have been built.
        vertices.Add(offset);
    }

    /// <summary>
    /// Creates a building from the XML
    ///  It is not recommended to use this method directly.
    /// </summary>
    /// <param name="instance">Buildings instance</param>
    /// <param name="way">OSM Way</param>
    /// <param name="nodes">Dictionary of nodes</param>
    /// <returns>Building GameObject</returns>
    public static OnlineMapsBuildingBase Create(OnlineMapsBuildings instance, Way way, Dictionary<string, GeoNode> nodes)
    {
        // Returns null when the way is rejected, when the outline has fewer than three usable
        // points, or when roof building fails.
        if (IsNotBuilding(way)) return null;

        if (usedNodes == null) usedNodes = new List<GeoNode>(32);
        else usedNodes.Clear();

        way.FillNodesFromDict(nodes, usedNodes);

        if (instance.OnPrepareBuildingCreation != null) instance.OnPrepareBuildingCreation(way, usedNodes);
        List<Vector3> nodeVectors = GetLocalPoints(usedNodes, instance);

        if (nodeVectors.Count < 3) return null;
        // A closed way repeats its first node at the end; the duplicate is removed so it does not
        // form a zero-length wall.
        if (nodeVectors[0] == nodeVectors[nodeVectors.Count - 1]) nodeVectors.RemoveAt(nodeVectors.Count - 1);
        if (nodeVectors.Count < 3) return null;

        for (int i = 0; i < nodeVectors.Count; i++)
        {
            int i0 = i - 1;
            if (i0 < 0) i0 = nodeVectors.Count - 1;
            int i2 = i + 1;
            if (i2 >= nodeVectors.Count) i2 = 0;

            float d1 = MapGeometry.Bearing(nodeVectors[i0], nodeVectors[i]);
            float d2 = MapGeometry.Bearing(nodeVectors[i], nodeVectors[i2]);

            // Points where the direction in and out differ by less than 5 are nearly collinear and
            // are removed. The i-- makes the loop test the point that moves into this index.
            if (Mathf.Abs(d1 - d2) < 5)
            {
                nodeVectors.RemoveAt(i);
                i--;
            }
        }

        if (nodeVectors.Count < 3) return null;

        Vector3 centerPoint;

        // A user callback can replace the default centre, which is the middle of the x,z bounding
        // box at y 0.
        if (instance.OnCalculateBuildingCenter != null)
        {
            centerPoint = instance.OnCalculateBuildingCenter(nodeVectors);
        }
        else
        {
            Vector4 minmax = new Vector4(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
            for (int i = 0; i < nodeVectors.Count; i++)
            {
                Vector3 nodeVector = nodeVectors[i];
                if (nodeVector.x < minmax.x) minmax.x = nodeVector.x;
                if (nodeVector.z < minmax.y) minmax.y = nodeVector.z;
                if (nodeVector.x > minmax.z) minmax.z = nodeVector.x;
                if (nodeVector.z > minmax.w) minmax.w = nodeVector.z;
            }

            centerPoint = new Vector3((minmax.z + minmax.x) / 2, 0, (minmax.y + minmax.w) / 2);
        }

        // Move all nodes into the computed center so the GameObject pivot sits on its footprint.
        for (int i = 0; i < nodeVectors.Count; i++) nodeVectors[i] -= centerPoint;

        // 15 is the starting height; ApplyHouseTags replaces it, and it is raised to the
        // configured minHeight if needed.
        float buildingHeight = 15;
        float roofHeight = 0;

        OnlineMapsBuildingMaterial material = GetRandomMaterial(instance);
        Vector2 scale = Vector2.one;

        // Looked up once and kept in the static defaultShader for later buildings.
        if (OnlineMapsBuildingBase.defaultShader == null) OnlineMapsBuildingBase.defaultShader = Shader.Find("Diffuse");
        GameObject buildingGO = OnlineMapsBuildingBase.CreateGameObject(instance, way.Id);
        MeshRenderer renderer = buildingGO.AddComponent<MeshRenderer>();
        MeshFilter filter = buildingGO.AddComponent<MeshFilter>();
        OnlineMapsBuildingBuiltIn building = buildingGO.AddComponent<OnlineMapsBuildingBuiltIn>();

        building.way = way;
        // A copy is needed because usedNodes is cleared by the next Create call.
        building.nodes = new List<GeoNode>(usedNodes);
        buildingGO.transform.localPosition = centerPoint;
        buildingGO.transform.localRotation = Quaternion.Euler(Vector3.zero);
        buildingGO.transform.localScale = Vector3.one;

        // Every branch gives the building its own material copies, so tag colours and texture
        // scaling affect only this building.
        if (material != null)
        {
            if (material.wall != null) building.wallMaterial = Instantiate(material.wall);
            else building.wallMaterial = new Material(OnlineMapsBuildingBase.defaultShader);
            if (material.roof != null) building.roofMaterial = Instantiate(material.roof);
            else building.roofMaterial = new Material(OnlineMapsBuildingBase.defaultShader);
            scale = material.scale;
        }
        else
        {
            if (OnlineMapsBuildingBase.defaultWallMaterial == null) OnlineMapsBuildingBase.defaultWallMaterial = new Material(OnlineMapsBuildingBase.defaultShader);
            if (OnlineMapsBuildingBase.defaultRoofMaterial == null) OnlineMapsBuildingBase.defaultRoofMaterial = new Material(OnlineMapsBuildingBase.defaultShader);
            building.wallMaterial = Instantiate(OnlineMapsBuildingBase.defaultWallMaterial);
            building.roofMaterial = Instantiate(OnlineMapsBuildingBase.defaultRoofMaterial);
        }

        OnlineMapsBuildingBase.RoofShape roofShape = OnlineMapsBuildingBase.RoofShape.Flat;

        // House tags run first, because the roof tags take roofHeight out of the height they
        // produce.
        ApplyHouseTags(instance, way, ref building.wallMaterial, ref building.roofMaterial, ref buildingHeight);
        ApplyRoofTags(way, ref buildingHeight, ref roofShape, ref roofHeight);

        building.buildingMesh = new Mesh { name = way.Id };

        filter.sharedMesh = building.buildingMesh;
        // The order matches the submeshes: wall triangles go to submesh 0 and roof triangles to
        // submesh 1.
        renderer.sharedMaterials = new[] { building.wallMaterial, building.roofMaterial };

        Vector2 center = Vector2.zero;
        float minx = float.MaxValue, miny = float.MaxValue, maxx = float.MinValue, maxy = float.MinValue;

        // Geographic bounds come from every used node, including points later removed as collinear
        // or as the repeated closing point.
        foreach (GeoNode node in usedNodes)
        {
            Vector2 loc = node;
            center += loc;
            if (loc.x < minx) minx = loc.x;
            if (loc.y < miny) miny = loc.y;
            if (loc.x > maxx) maxx = loc.x;
            if (loc.y > maxy) maxy = loc.y;
        }

        building.BGMOKHIKMGO = instance;
        building.id = way.Id;
        building.initialZoom = instance.map.buffer.PendingView.GetZoom();
        building.initialSizeInScene = instance.control.sizeInScene;
        building.centerCoordinates = new Vector2((maxx + minx) / 2, (maxy + miny) / 2);
        building.boundsCoords = new Bounds(building.centerCoordinates, new Vector3(maxx - minx, maxy - miny));

        // These counts only set capacity when a static list is created for the first time; the
        // real wall vertex count is four per outline point.
        int num = (nodeVectors.Count + 1) * 2;
        int cnum = nodeVectors.Count;
        int verticesLength = num + cnum;
        num = num * 3;

        // Clearing these shared lists gives each building an empty start, which
        // CreateHouseWallVertices and the roof index offset both rely on.
        if (OnlineMapsBuildingBase.meshVertices == null) OnlineMapsBuildingBase.meshVertices = new List<Vector3>(verticesLength);
        else OnlineMapsBuildingBase.meshVertices.Clear();
        if (OnlineMapsBuildingBase.meshUVs == null) OnlineMapsBuildingBase.meshUVs = new List<Vector2>(verticesLength);
        else OnlineMapsBuildingBase.meshUVs.Clear();
        if (OnlineMapsBuildingBase.wallTriangles == null) OnlineMapsBuildingBase.wallTriangles = new List<int>(num);
        else OnlineMapsBuildingBase.wallTriangles.Clear();
        if (OnlineMapsBuildingBase.roofTriangles == null) OnlineMapsBuildingBase.roofTriangles = new List<int>();
        else OnlineMapsBuildingBase.roofTriangles.Clear();

        double tlx, tly, brx, bry;
        instance.map.buffer.GetExpandedBounds(out tlx, out tly, out brx, out bry);

        // Only the wall height is multiplied by the elevation scale for the current view;
        // roofHeight is used as it is.
        buildingHeight *= OnlineMapsElevationManagerBase.GetBestElevationYScale(tlx, tly, brx, bry);

        building.CreateHouseWall(nodeVectors, buildingHeight, building.wallMaterial, scale);
        building.CreateHouseRoof(nodeVectors, buildingHeight, roofHeight, roofShape);

        // Flagged during roof building; the half-built GameObject is destroyed so no empty
        // building remains.
        if (building.BFIBACJPGII)
        {
            MapGeometry.SafeDestroy(building.gameObject);
            return null;
        }

        building.buildingMesh.vertices = OnlineMapsBuildingBase.meshVertices.ToArray();
        building.buildingMesh.uv = OnlineMapsBuildingBase.meshUVs.ToArray();
        // Two submeshes, one for each entry in renderer.sharedMaterials.
        building.buildingMesh.subMeshCount = 2;
        building.buildingMesh.SetTriangles(OnlineMapsBuildingBase.wallTriangles.ToArray(), 0);
        building.buildingMesh.SetTriangles(OnlineMapsBuildingBase.roofTriangles.ToArray(), 1);
        building.buildingMesh.RecalculateBounds();
        building.buildingMesh.RecalculateNormals();

        // The collider uses the same mesh object as the renderer.
        if (instance.generateColliders)
        {
            building.AEFHJDNAGFI = buildingGO.AddComponent<MeshCollider>();
            (building.AEFHJDNAGFI as MeshCollider).sharedMesh = building.buildingMesh;
        }

        return building;
    }

    /// <summary>
    /// Chooses the wall height in priority order: height tag, then building:levels times
    /// levelHeight, then the OnGenerateBuildingHeight callback, then min_height, then a random
    /// level count. The tag steps apply only when useHeightTag is set.
    /// </summary>
    private static void ApplyHouseTags(OnlineMapsBuildings instance, Way way, ref Material wallMaterial, ref Material roofMaterial, ref float height)
    {
        string tag = instance.useHeightTag ? way.GetTagValue("height") : null;
        bool fallback = false;

        if (!string.IsNullOrEmpty(tag))
        {
            // fallback is set from GetHeightFromString's return value and stops the later steps.
            fallback = OnlineMapsBuildingBase.GetHeightFromString(tag, ref height);
        }
        if (!fallback && instance.useHeightTag)
        {
            string levels = way.GetTagValue("building:levels");
            // AllowDecimalPoint alone rejects a sign or surrounding spaces, so values like "-2" or
            // " 3" go on to the next step. With levelHeight 3, "4" gives 12.
            if (!string.IsNullOrEmpty(levels) && float.TryParse(levels, System.Globalization.NumberStyles.AllowDecimalPoint, MapGeometry.InvariantNumberFormat, out float result))
            {
                height = result * OnlineMapsBuildings.instance.levelHeight;
                fallback = true;
            }
        }
        if (!fallback)
        {
            // These settings are read from the static OnlineMapsBuildings.instance, not from the
            // instance parameter.
            if (OnlineMapsBuildings.instance.OnGenerateBuildingHeight != null) height = OnlineMapsBuildings.instance.OnGenerateBuildingHeight(way);
            else
            {
                string tag2 = instance.useHeightTag ? way.GetTagValue("min_height") : null;
                if (!string.IsNullOrEmpty(tag2))
                {
                    OnlineMapsBuildingBase.GetHeightFromString(tag2, ref height);
                }
                else height = UnityEngine.Random.Range(OnlineMapsBuildings.instance.levelsRange.min, OnlineMapsBuildings.instance.levelsRange.max) * OnlineMapsBuildings.instance.levelHeight;
            }
        }
        // Applied after every source, including the callback and the random value.
        if (height < OnlineMapsBuildings.instance.minHeight) height = OnlineMapsBuildings.instance.minHeight;

        if (instance.useColorTag)
        {
            string col = way.GetTagValue("building:colour");
            // One colour is applied to both the wall and roof materials.
            if (!string.IsNullOrEmpty(col)) wallMaterial.color = roofMaterial.color = StringToColor(col);
        }
    }

    /// <summary>
    /// Copies outline points to the roof height, skipping any whose x and z repeat an earlier
    /// point, and fills roofPoints with the same points in order. It returns how many were kept;
    /// the rest of roofPoints stays unused.
    /// </summary>
    private static int CollectRoofVertices(List<Vector3> baseVertices, List<Vector3> vertices, float[] roofPoints, float height)
    {
        float y = height;
        int count = 0;

        for (int p = 0; p < baseVertices.Count; p++)
        {
            Vector3 p0 = baseVertices[p];

            float x = p0.x;
            float z = p0.z;

            bool c = false;

            for (int i = 0; i < count * 2; i += 2)
            {
                // A tolerance of float.Epsilon means only exactly equal coordinates count as
                // duplicates.
                if (Math.Abs(roofPoints[i] - x) < float.Epsilon &&
                    Math.Abs(roofPoints[i + 1] - z) < float.Epsilon)
                {
                    c = true;
                    break;
                }
            }

            if (!c)
            {
                int i0 = count * 2;
                roofPoints[i0] = x;
                roofPoints[i0 + 1] = z;
                vertices.Add(new Vector3(x, y, z));
                count++;
            }
        }
        return count;
    }

    private static OnlineMapsBuildingMaterial GetRandomMaterial(OnlineMapsBuildings instance)
    {
        if (instance.materials == null || instance.materials.Length == 0) return null;
        // Random.Range with int bounds excludes the upper bound, so the index is always within the
        // array.
        return instance.materials[UnityEngine.Random.Range(0, instance.materials.Length)];
    }

    /// <summary>
    /// Converts string representation of color in the Color.
    /// </summary>
    /// <param name="colorString">String representation of color in the Color</param>
    /// <returns>Color</returns>
    public static Color StringToColor(string colorString)
    {
        // Lowercasing makes both colour names and hex digits case-insensitive.
        colorString = colorString.ToLower();

        switch (colorString)
        {
            case "black": return Color.black;
            case "blue": return Color.blue;
            case "cyan": return Color.cyan;
            case "gray": return Color.gray;
            case "green": return Color.green;
            case "magenta": return Color.magenta;
            case "red": return Color.red;
            case "white": return Color.white;
            case "yellow": return Color.yellow;
        }

        // Anything that is not a listed name is read as hex pairs after the first character. For
        // example, "#ff8000" gives (255, 128, 0).
        try
        {
            int len = colorString.Length;
            // At most six digits after the first character are read, giving three bytes.
            if (len > 7) len = 7;

            byte prevd = 0, value;
            byte[] rgb = new byte[3];
            int j = 0;

            // An incomplete string leaves the missing channels at 0: "#fff" reads only the pair
            // "ff" and gives (255, 0, 0).
            for (int i = 1; i < len; i++)
            {
                char c = i < len ? colorString[i] : '0';

                // Characters from 'a' upward are treated as hex letters; anything else is read as
                // a decimal digit.
                if (c <= '9') value = (byte)(c - '0');
                else value = (byte)(c - 'a' + 10);

                // Odd positions hold the high digit and even positions finish the byte.
                if (i % 2 == 1) prevd = value;
                else rgb[j++] = (byte)(prevd * 16 + value);
            }
            return new Color32(rgb[0], rgb[1], rgb[2], 255);
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message + "\n" + ex.StackTrace);
        }

        return Color.white;
    }

    /// <summary>
    /// Adds roof triangles to the list for the chosen shape; any other shape adds nothing.
    /// </summary>
    private static void CreateHouseRoofTriangles(int count, List<Vector3> vertices, OnlineMapsBuildingBase.RoofShape roofShape, float[] roofPoints, float height, float roofHeight, ref List<int> triangles)
    {
        if (roofShape == OnlineMapsBuildingBase.RoofShape.Flat)
        {
            if (OnlineMapsBuildingBase.roofIndices == null) OnlineMapsBuildingBase.roofIndices = new List<int>(60);
            // Triangulates the unique x,z points; roofIndices is a shared working list created on
            // first use.
            triangles.AddRange(MapGeometry.TriangulateFlat(roofPoints, count, OnlineMapsBuildingBase.roofIndices));
        }
        else if (roofShape == OnlineMapsBuildingBase.RoofShape.Dome)
        {
            // The apex is placed at the wall top plus roofHeight; it is appended to vertices, so
            // it gets a UV and a mesh vertex too.
            CreateHouseRoofDome(height + roofHeight, vertices, triangles);
        }
    }

    /// <summary>
    /// Adds two triangles for each four-vertex wall quad to wallTriangles; reversed picks the
    /// opposite winding, so walls face outward for either outline direction.
    /// </summary>
    private static void SwitchIndices(List<Vector3> vertices, bool reversed)
    {
        // p1 and p4 are the previous bottom and top vertices, p2 and p3 the current bottom and
        // top, as laid out by CreateHouseWallVertices.
        for (int count = vertices.Count, i = 0; i < count / 4; i++)
        {
            int p1 = i * 4;
            int p2 = p1 + 2;
            int p3 = p2 + 1;
            int p4 = p1 + 1;

            if (p2 >= count) p2 -= count;
            if (p3 >= count) p3 -= count;

            // Triangles (p1,p4,p3) and (p1,p3,p2) cover the quad in one winding.
            if (reversed)
            {
                OnlineMapsBuildingBase.wallTriangles.Add(p1);
                OnlineMapsBuildingBase.wallTriangles.Add(p4);
                OnlineMapsBuildingBase.wallTriangles.Add(p3);
                OnlineMapsBuildingBase.wallTriangles.Add(p1);
                OnlineMapsBuildingBase.wallTriangles.Add(p3);
                OnlineMapsBuildingBase.wallTriangles.Add(p2);
            }
            else
            {
                // The same quad with the opposite winding: (p2,p3,p1) and (p3,p4,p1).
                OnlineMapsBuildingBase.wallTriangles.Add(p2);
                OnlineMapsBuildingBase.wallTriangles.Add(p3);
                OnlineMapsBuildingBase.wallTriangles.Add(p1);
                OnlineMapsBuildingBase.wallTriangles.Add(p3);
                OnlineMapsBuildingBase.wallTriangles.Add(p4);
                OnlineMapsBuildingBase.wallTriangles.Add(p1);
            }
        }
    }
}
