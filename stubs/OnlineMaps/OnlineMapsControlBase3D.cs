// Stand-in for the Online Maps core's 3D control base (absent from the repository): a map shown in the scene, seen by
// a camera, with 3D markers and elevations.
using System;
using UnityEngine;

public abstract partial class OnlineMapsControlBase3D : OnlineMapsControlBase
{
    public static new OnlineMapsControlBase3D instance { get { return _instance as OnlineMapsControlBase3D; } }

    public Camera activeCamera;
    public Collider cl;
    public MeshFilter meshFilter;
    public OnlineMapsMarker3DManager marker3DManager;
    public OnlineMapsElevationManagerBase elevationManager;
    public Action OnUpdate3DMarkers;

    /// <summary>The screen position of a coordinate.</summary>
    public void GetPosition(double lng, double lat, out double x, out double y)
    {
        Vector2 p = GetScreenPosition(lng, lat);
        x = p.x;
        y = p.y;
    }

    protected override void Awake()
    {
        base.Awake();
        activeCamera = Camera.main;
        cl = GetComponent<Collider>();
        meshFilter = GetComponent<MeshFilter>();
        marker3DManager = GetComponent<OnlineMapsMarker3DManager>();
        elevationManager = GetComponent<OnlineMapsElevationManagerBase>();
    }
}
