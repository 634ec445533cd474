/*
 * Finds which map marker lies under a screen point and builds the child objects whose meshes draw
 * markers. Marker selection converts the point to map coordinates, then scans the marker manager.
 * The mesh layer keeps three parallel lists, holding one game object, renderer and mesh per
 * created marker object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class NearestMarkerSelector : ElevationManagerBinding
{
	/// <summary>
	/// Returns null when the point converts to zero coordinates or when no marker passes the
	/// checks.
	/// </summary>
	public virtual OnlineMapsMarker FindNearestMarker(Vector2 screenPosition)
	{
		Vector2 coords = Map.control.GetCoords(screenPosition);
		if (coords == Vector2.zero)
		{
			return null;
		}
		OnlineMapsMarker onlineMapsMarker = null;
		double bestX = double.MinValue;
		double bestY = double.MaxValue;
		int zoom = Map.zoom;
		foreach (OnlineMapsMarker marker in Map.control.markerManager)
		{
			if (marker.enabled 
				&& marker.range.IsWithinBounds(zoom) 
				&& marker.HitTest(coords, zoom))
			{
				marker.GetPosition(out var x, out var y);
				// Among enabled markers that are in range for the current zoom and pass the hit
				// test, keeps the one with the smallest y. On equal y it prefers the larger x.
				if (y < bestY || (Math.Abs(y - bestY) < double.Epsilon && x > bestX))
				{
					onlineMapsMarker = marker;
					bestY = y;
					bestX = x;
				}
			}
		}
		return onlineMapsMarker;
	}
}
public abstract class MarkerMeshLayer : NearestMarkerSelector
{
	protected OnlineMapsControlBaseDynamicMesh DynamicMeshControl;

	protected List<GameObject> MarkerObjects;

	protected List<Renderer> MarkerRenderers;

	protected List<Mesh> MarkerMeshes;

	/// <summary>
	/// Index 0 is named "Markers" and index 2 "Markers2". The lists are created lazily, and each
	/// call appends exactly one entry to each, so they stay index-aligned.
	/// </summary>
	protected Mesh CreateMarkerObject(int index)
	{
		string text = "Markers";
		if (index > 0)
		{
			text += index;
		}
		GameObject gameObject = new GameObject(text);
		gameObject.transform.parent = DynamicMeshControl.transform;
		gameObject.layer = DynamicMeshControl.gameObject.layer;
		// Tileset controls get a height scaled from the scene size and a zero rotation. Other
		// controls use a fixed small offset.
		if (DynamicMeshControl is OnlineMapsTileSetControl)
		{
			gameObject.transform.localPosition = new Vector3(0f, DynamicMeshControl.sizeInScene.magnitude / 2896f, 0f);
			gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
		}
		else
		{
			gameObject.transform.localPosition = new Vector3(0f, 0.2f, 0f);
		}
		gameObject.transform.localScale = Vector3.one;
		if (MarkerObjects == null)
		{
			MarkerObjects = new List<GameObject>();
		}
		if (MarkerRenderers == null)
		{
			MarkerRenderers = new List<Renderer>();
		}
		if (MarkerMeshes == null)
		{
			MarkerMeshes = new List<Mesh>();
		}
		MarkerObjects.Add(gameObject);
		MarkerRenderers.Add(gameObject.AddComponent<MeshRenderer>());
		MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
		Mesh mesh = new Mesh();
		mesh.name = "MarkersMesh";
		// Tells Unity the mesh will be rewritten often.
		mesh.MarkDynamic();
		meshFilter.mesh = mesh;
		MarkerMeshes.Add(mesh);
		return mesh;
	}
}
