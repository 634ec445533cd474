// The 3D marker's members under the names its manager kept from the obfuscated build.
using UnityEngine;

public partial class OnlineMapsMarker3D
{
    public void CLFEOCELNOA() { DrawInSceneOfMap(); }
    public void CLFEOCELNOA(Bounds bounds, double tlx, double tly, double brx, double bry, int zoom, double tlx1, double tly1, double brx1, double bry1, float yScale)
    {
        DrawInSceneOfMap(bounds, tlx, tly, brx, bry, zoom, tlx1, tly1, brx1, bry1, yScale);
    }
    public void DGHANKIJJID(double lng, double lat) { SetPosition(lng, lat); }
    public void ACKOCBLMNBF() { Reinit(); }
}
