// Stand-in for the Online Maps core's marker base (absent from the repository): a position on the map, a label, a
// scale and a visibility that the managers add and remove and that the map places.
using System;
using UnityEngine;

public abstract partial class OnlineMapsMarkerBase : IDisposable
{
    protected bool _enabled = true;

    public virtual bool enabled
    {
        get { return _enabled; }
        set { _enabled = value; }
    }

    public virtual void Dispose() { }
    public virtual JsonNode2 ToJSON() { return null; }
    public virtual void DrawInSceneOfMap() { }
    public virtual void DrawInSceneOfMap(double tlx, double tly, double brx, double bry, int zoom) { }
    public virtual void RotationToDirection(OnlineMapsVector2d direction) { }
}
