// Stand-in for the Online Maps core's dynamic-mesh control base (absent from the repository): a map mesh of
// sizeInScene units, its markers drawn with a marker material.
using System;
using UnityEngine;

public abstract partial class OnlineMapsControlBaseDynamicMesh : OnlineMapsControlBase3D
{
    public static new OnlineMapsControlBaseDynamicMesh instance { get { return _instance as OnlineMapsControlBaseDynamicMesh; } }

    public Vector2 sizeInScene = new Vector2(1024, 1024);
    public PivotBoundsMode checkMarker2DVisibility = PivotBoundsMode.pivot;
    public Material markerMaterial;
    public Shader markerShader;
    public float marker2DSize = 100;
    public float markerBoundsHeight = 100;
    public Vector3 positionOffset;
    public Action OnMeshUpdated;

    /// <summary>Whether the pointer is over a UI element (nothing is drawn here: never).</summary>
    public bool IsCursorOnUIElement(Vector2 position) { return false; }

    /// <summary>Rebuilds the map's mesh (here: the map redraws and the mesh listeners are told).</summary>
    public void UpdateControl()
    {
        if (map != null) map.Redraw();
        if (OnMeshUpdated != null) OnMeshUpdated();
    }

    /// <summary>The scene position of a coordinate over the mesh spanning the corners (tlx, tly)-(brx, bry).</summary>
    public Vector3 GetWorldPositionWithElevation(double lng, double lat, double tlx, double tly, double brx, double bry)
    {
        double px = (lng - tlx) / (brx - tlx), pz = (lat - tly) / (bry - tly);
        float y = 0;
        if (elevationManager != null) y = elevationManager.GetElevationValue(px * sizeInScene.x, pz * sizeInScene.y, 1, tlx, tly, brx, bry);
        return transform.position + transform.rotation * new Vector3((float)(-px * sizeInScene.x), y, (float)(pz * sizeInScene.y));
    }

    public Vector3 GetWorldPosition(Vector2 coordinates) { return GetWorldPosition(coordinates.x, coordinates.y); }

    public Vector3 GetWorldPosition(double lng, double lat)
    {
        double tlx, tly, brx, bry;
        map.GetCorners(out tlx, out tly, out brx, out bry);
        return GetWorldPositionWithElevation(lng, lat, tlx, tly, brx, bry);
    }
}
