/*
 * Keeps one billboard object for each marker visible on a dynamic-mesh map, and refreshes the set
 * each time the control raises its draw-markers event. The constructor subscribes DrawMarkers to
 * that event. Each call marks every cached billboard unused, then creates or reuses billboards for
 * enabled markers inside the zoom range and view corners, scaling and placing each one. It then
 * disposes and drops the billboards left unused. Reset removes the subscription and releases all
 * billboards and marker objects.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class MarkerBillboardLayer : MarkerMeshLayer
{
    public MarkerBillboardLayer(OnlineMapsControlBaseDynamicMesh control)
    {
        this.DynamicMeshControl = control;
        this.Map = control.map;
        // The layer keeps reacting to the control's redraws until Reset removes this handler.
        control.OnDrawMarkers += this.DrawMarkers;
    }

    public float Marker2DSize
    {
        get
        {
            return this.DynamicMeshControl.marker2DSize;
        }
    }

    private void DrawMarkers()
    {
        if (this.MarkerObjects == null)
        {
            this.CreateMarkerObject(0);
        }
        if (this.billboards == null)
        {
            this.billboards = new Dictionary<int, OnlineMapsMarkerBillboard>();
        }
        double tlx;
        double tly;
        double brx;
        double bry;
        this.Map.GetCorners(out tlx, out tly, out brx, out bry);
        // When the view crosses the antimeridian, the right edge longitude is smaller than the
        // left, so adding 360 makes the range increasing; for example, tlx 170 and brx -170 gives
        // a range of 170 to 190.
        if (brx < tlx)
        {
            brx += 360.0;
        }
        double tx;
        double ty;
        this.Map.projection.CoordinatesToTile(tlx, tly, this.Map.zoom, out tx, out ty);
        Bounds bounds = this.DynamicMeshControl.cl.bounds;
        Vector3 position = this.DynamicMeshControl.transform.position - bounds.min;
        Vector3 size = bounds.size;
        // The collider bounds are rotated into the control's orientation, and their x and z
        // extents drive the billboard scale below.
        size = this.DynamicMeshControl.transform.rotation * size;
        if (!this.DynamicMeshControl.resultIsTexture)
        {
            position.x -= size.x;
        }
        // Every billboard starts this pass as unused, and only those matched to a visible marker
        // are set back to used.
        foreach (KeyValuePair<int, OnlineMapsMarkerBillboard> pair in this.billboards)
        {
            pair.Value.used = false;
        }
        foreach (OnlineMapsMarker marker in this.DynamicMeshControl.markerManager)
        {
            if (marker.enabled && marker.range.IsWithinBounds(this.Map.zoom))
            {
                double mx;
                double my;
                marker.GetPosition(out mx, out my);
                // The marker is also tried shifted by plus and minus 360 so that it can match the
                // unwrapped range; for example, a marker at -175 against 170 to 190 passes as 185.
                if ((mx > tlx && mx < brx) || (mx + 360.0 > tlx && mx + 360.0 < brx) || (mx - 360.0 > tlx && mx - 360.0 < brx))
                {
                    // Latitude falls from top to bottom, so the top-left latitude is the upper
                    // bound and the bottom-right latitude is the lower bound.
                    if (my < tly && my > bry)
                    {
                        // Billboards are keyed by marker hash code, so the same marker keeps the
                        // same billboard across redraws.
                        int hashCode = marker.GetHashCode();
                        OnlineMapsMarkerBillboard billboard;
                        if (!this.billboards.ContainsKey(hashCode))
                        {
                            billboard = OnlineMapsMarkerBillboard.Create(marker);
                            billboard.transform.parent = this.MarkerObjects[0].transform;
                            billboard.gameObject.layer = this.MarkerObjects[0].layer;
                            this.billboards.Add(hashCode, billboard);
                        }
                        else
                        {
                            billboard = this.billboards[hashCode];
                        }
                        // A cached entry may be a destroyed Unity object, which compares equal to
                        // null; such an entry stays unused and is removed by the sweep below.
                        if (!(billboard == null))
                        {
                            // World size per pending-view pixel is multiplied by the 2D size and
                            // the marker scale; for example, size.x 1024, Width 512, size 100 and
                            // scale 1 give 200.
                            float scaleX = size.x / (float)this.Map.buffer.PendingView.Width * this.Marker2DSize * marker.scale;
                            float scaleZ = size.z / (float)this.Map.buffer.PendingView.Height * this.Marker2DSize * marker.scale;
                            // The larger axis is used so the billboard scales uniformly.
                            float scale = Mathf.Max(scaleX, scaleZ);
                            billboard.transform.localScale = new Vector3(scale, scale, scale);
                            billboard.transform.position = this.DynamicMeshControl.GetWorldPositionWithElevation(mx, my, tlx, tly, brx, bry);
                            billboard.used = true;
                        }
                    }
                }
            }
        }
        // Keys are collected first because removing entries from a dictionary while enumerating it
        // throws.
        List<int> unusedKeys = new List<int>();
        foreach (KeyValuePair<int, OnlineMapsMarkerBillboard> pair in this.billboards)
        {
            if (!pair.Value.used)
            {
                pair.Value.Dispose();
                unusedKeys.Add(pair.Key);
            }
        }
        foreach (int key in unusedKeys)
        {
            this.billboards.Remove(key);
        }
    }

    public override void Reset()
    {
        base.Reset();
        this.DynamicMeshControl.OnDrawMarkers -= this.DrawMarkers;
        this.DynamicMeshControl = null;
        if (this.billboards != null)
        {
            using (Dictionary<int, OnlineMapsMarkerBillboard>.Enumerator enumerator = this.billboards.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<int, OnlineMapsMarkerBillboard> pair = enumerator.Current;
                    if (pair.Value != null)
                    {
                        pair.Value.Dispose();
                    }
                }
            }
        }
        if (this.MarkerObjects != null)
        {
            GameObject[] markerObjects = this.MarkerObjects.ToArray();
            for (int i = 0; i < markerObjects.Length; i++)
            {
                MapGeometry.SafeDestroy(markerObjects[i]);
            }
        }
        // Dropping the references leaves no pointers to disposed billboards or destroyed marker
        // objects.
        this.billboards = null;
        this.MarkerObjects = null;
        this.MarkerMeshes = null;
        this.MarkerRenderers = null;
        this.billboards = null;
    }

    /// <summary>
    /// Billboard cache keyed by marker hash code; it is created lazily by DrawMarkers and cleared
    /// by Reset.
    /// </summary>
    private Dictionary<int, OnlineMapsMarkerBillboard> billboards;
}
