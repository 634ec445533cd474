/*
 * Keeps a scene object in step with a 3D map marker. Each LateUpdate it destroys the object if the
 * bound marker is not a 3D marker; otherwise it compares the cached position, scale and zoom with
 * current values and reapplies position or scale on change. Start seeds these caches and the
 * rotation. The getter and setter variants all read or write the one marker3D field.
 */
using System;
using UnityEngine;

[AddComponentMenu("")]
public class OnlineMapsMarker3DInstance : OnlineMapsMarkerInstanceBase
{
    public override OnlineMapsMarkerBase Marker
    {
        get { return marker3D; }
        // The as-cast stores null for any marker that is not 3D, so LateUpdate then destroys the
        // object.
        set { marker3D = value as OnlineMapsMarker3D; }
    }

    public OnlineMapsMarkerBase GetMarker()
    {
        return marker3D;
    }

    public OnlineMapsMarkerBase GetMarkerAlt()
    {
        return marker3D;
    }

    public OnlineMapsMarkerBase GetMarkerOverride()
    {
        return marker3D;
    }

    public OnlineMapsMarkerBase GetMarkerSecondary()
    {
        return marker3D;
    }

    public OnlineMapsMarkerBase GetMarkerTertiary()
    {
        return marker3D;
    }

    public void SetMarkerFromBase(OnlineMapsMarkerBase m)
    {
        marker3D = m as OnlineMapsMarker3D;
    }

    public void SetMarkerFromHost(OnlineMapsMarkerBase m)
    {
        marker3D = m as OnlineMapsMarker3D;
    }

    public void SetMarkerFromParent(OnlineMapsMarkerBase m)
    {
        marker3D = m as OnlineMapsMarker3D;
    }

    public void SetMarkerFromChild(OnlineMapsMarkerBase m)
    {
        marker3D = m as OnlineMapsMarker3D;
    }

    public void SetMarkerFromSource(OnlineMapsMarkerBase m)
    {
        marker3D = m as OnlineMapsMarker3D;
    }

    /// <summary>
    /// Горизонтальное положение на карте
    /// </summary>
    private double tlx, tly;

    /// <summary>
    /// Размер
    /// </summary>
    private float s;

    /// <summary>
    /// Зум карты при последнем масштабировании
    /// </summary>
    private float floatZoom;

    private OnlineMapsMarker3D marker3D;

    private void LateUpdate()
    {
        // Also true when no marker is set, since a null reference fails the is-check.
        if (!(Marker is OnlineMapsMarker3D))
        {
            MapGeometry.SafeDestroy(gameObject);
            return;
        }
        OnEveryUpdate_realWord();
    }

    private void Awake()
    {
        Collider c = GetComponent<Collider>();
        // Adds a BoxCollider only when none exists, so any collider already on the object is kept
        // and made a trigger.
        if (c == null) c = gameObject.AddComponent<BoxCollider>();
        c.isTrigger = true;
    }

    private void Start()
    {
        // Marker is used without a null check, so it must be assigned before Start runs.
        Marker.GetGlobalPosition(out tlx, out tly);
        s = Marker.scale;
        OnlineMapsMarker3D marker3D = Marker as OnlineMapsMarker3D;
        transform.localRotation = marker3D.rotation;
        Initialize_realWord(marker3D);
    }

    private void Initialize_realWord(OnlineMapsMarker3D marker3D)
    {
        switch (marker3D.sizeType)
        {
            case OnlineMapsMarker3D.MarkerSizeMode.screen:
                transform.localScale = new Vector3(s, s, s);
                break;
            case OnlineMapsMarker3D.MarkerSizeMode.realWorld:
                // The shift binds after the subtraction, giving 1 << (20 - zoom). For example,
                // zoom 18 gives 4, and with zoomCoof 1 and s 2 the scale is 0.5.
                float scaleZoom = (1 << 20 - marker3D.manager.MapControl.zoom) * marker3D.manager.MapControl.zoomCoof;
                float inverseScale = s / scaleZoom;
                transform.localScale = new Vector3(inverseScale, inverseScale, inverseScale);
                break;
        }
        // Recorded in both modes, so a later zoom change is measured from the zoom last applied.
        floatZoom = marker3D.manager.MapControl.floatZoom;
    }

    private void OnEveryUpdate_realWord()
    {
        double x, y;
        Marker.GetGlobalPosition(out x, out y);
        OnlineMapsMarker3D marker3D = Marker as OnlineMapsMarker3D;

        // UpdatePosition runs only when the global coordinates have actually moved since the last
        // frame.
        if (Math.Abs(tlx - x) > double.Epsilon || Math.Abs(tly - y) > double.Epsilon)
        {
            tlx = x;
            tly = y;
            Marker.UpdatePosition();
        }

        // A zoom change needs rescaling only in realWorld mode, because screen mode ignores zoom.
        if (marker3D.sizeType == OnlineMapsMarker3D.MarkerSizeMode.realWorld && Math.Abs(floatZoom - marker3D.manager.MapControl.floatZoom) > float.Epsilon)
        {
            Initialize_realWord(marker3D);
        }

        // A changed marker scale is reapplied in either mode.
        if (Math.Abs(s - Marker.scale) > float.Epsilon)
        {
            s = Marker.scale;
            Initialize_realWord(marker3D);
        }
    }
}
