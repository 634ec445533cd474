// Stand-in for the Online Maps core's drawing element base (absent from the repository): a shape drawn on the map.
using UnityEngine;

public abstract partial class DrawingElement
{
    protected virtual bool HasSecondMaterial { get { return false; } }
    protected virtual bool SimplifiesPath { get { return false; } }
    protected virtual string DefaultName { get { return "Drawing Element"; } }
    public virtual OnlineMapsVector2d DefaultPosition { get { return new OnlineMapsVector2d(); } }

    protected virtual void OnRelease() { }
    public virtual bool HitTest(Vector2 positionLngLat, int zoom) { return false; }
    public virtual bool IsInteractive() { return true; }
    public virtual void DrawPixels(Color32[] buffer, Vector2 bufferPosition, int bufferWidth, int bufferHeight, float zoom, bool invertY = false) { }
    public virtual void OnTileSetChanged(OnlineMapsTileSetControl control, int index) { }
}
