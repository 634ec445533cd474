// Stand-in for the Online Maps core's 2D control base (absent from the repository).
using UnityEngine;

public abstract partial class OnlineMapsControlBase2D : OnlineMapsControlBase
{
    public virtual Rect GetSpriteScreenRect() { return GetRect(); }
    public virtual Rect GetOverlayScreenRect() { return GetRect(); }
    public virtual bool GetMappedCoords(Vector2 position, out double lng, out double lat) { return GetCoords(position, out lng, out lat); }
    public virtual bool TryGetCoordsFromScreen(Vector2 position, out double lng, out double lat) { return GetCoords(position, out lng, out lat); }
    protected virtual void CacheSpriteRenderer() { }
    protected virtual void CacheSpriteRendererFallback() { }
}
