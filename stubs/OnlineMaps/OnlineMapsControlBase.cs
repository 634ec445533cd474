// Stand-in for the Online Maps core's control base (absent from the repository): turns screen positions into map
// coordinates and takes the map's texture.
using UnityEngine;

public abstract partial class OnlineMapsControlBase : MonoBehaviour
{
    public virtual bool GetCoords(Vector2 position, out double lng, out double lat) { lng = lat = 0; return false; }
    public virtual bool GetTile(Vector2 position, out double tx, out double ty) { tx = ty = 0; return false; }
    public virtual void SetTexture(Texture2D texture) { }
    public virtual Rect GetRect() { return new Rect(0, 0, Screen.width, Screen.height); }
    public virtual Vector2 GetScreenPosition(double lng, double lat) { return Vector2.zero; }
}
