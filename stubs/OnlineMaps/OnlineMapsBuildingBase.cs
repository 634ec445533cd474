// Stand-in for the Online Maps core's building base (absent from the repository): a building made from an OSM way,
// with its id, centre and bounds, its pointer events, and the shared lists and materials that the builders fill
// (the scripts call some of its fields by the names kept from the obfuscated build).
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract partial class OnlineMapsBuildingBase : MonoBehaviour
{
    public enum RoofShape { Flat, Dome }

    /// <summary>Shared vertices, uvs, triangles and roof indices of the building being built.</summary>
    public static List<Vector3> meshVertices = new List<Vector3>();
    public static List<Vector3> roofVertices = new List<Vector3>();
    public static List<Vector2> meshUVs = new List<Vector2>();
    public static List<int> roofTriangles = new List<int>();
    public static List<int> wallTriangles;
    public static List<int> roofIndices;
    /// <summary>The default shader and the default wall and roof materials.</summary>
    public static Shader defaultShader;
    public static Material defaultWallMaterial;
    public static Material defaultRoofMaterial;

    public string id;
    public Vector2 centerCoordinates;
    public Bounds boundsCoords;
    public Vector2 initialSizeInScene;
    public float initialZoom;
    public List<GeoNode> nodes;
    public Way way;
    public Collider AEFHJDNAGFI;
    public bool BFIBACJPGII;
    public OnlineMapsBuildings BGMOKHIKMGO;

    public Action<OnlineMapsBuildingBase> OnClick;
    public Action<OnlineMapsBuildingBase> OnPress;
    public Action<OnlineMapsBuildingBase> OnRelease;

    /// <summary>The length of the building's outline, in scene units.</summary>
    protected float perimeter;

    public virtual void Dispose() { }

    /// <summary>Whether the way is not a building to make (no building tag, or building=no).</summary>
    protected static bool IsNotBuilding(Way way)
    {
        string building = way.GetTagValue("building");
        return string.IsNullOrEmpty(building) && !way.HasAnyKey("building:part") || building == "no";
    }

    /// <summary>The nodes as points over the map's mesh, relative to the control.</summary>
    protected static List<Vector3> GetLocalPoints(List<GeoNode> nodes, OnlineMapsBuildings container)
    {
        List<Vector3> points = new List<Vector3>(nodes.Count);
        OnlineMapsControlBaseDynamicMesh control = container.control;
        foreach (GeoNode node in nodes) points.Add(control.GetWorldPosition(node.Longitude, node.Latitude) - control.transform.position);
        return points;
    }

    /// <summary>The game object of a new building under the buildings' container.</summary>
    public static GameObject CreateGameObject(OnlineMapsBuildings container, string id)
    {
        GameObject go = new GameObject(id);
        go.transform.parent = container.transform;
        return go;
    }

    /// <summary>Reads a height ("12", "12 m", "40'") into height; false if the tag holds none.</summary>
    public static bool GetHeightFromString(string tag, ref float height)
    {
        if (string.IsNullOrEmpty(tag)) return false;
        string t = tag.Trim().Replace(",", ".");
        float factor = 1;
        if (t.EndsWith("m")) t = t.Substring(0, t.Length - 1).Trim();
        else if (t.EndsWith("'")) { t = t.Substring(0, t.Length - 1).Trim(); factor = 0.3048f; }
        float v;
        if (!float.TryParse(t, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v)) return false;
        height = v * factor;
        return true;
    }
}
