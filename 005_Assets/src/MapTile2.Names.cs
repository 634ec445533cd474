// The raster tile's pixels under the names the renderer calls them.
using UnityEngine;

public partial class MapTile2
{
    /// <summary>
    /// Forwards to GetDisplayPixels and returns the array it returns.
    /// </summary>
    public Color32[] GetPixels() { return GetDisplayPixels(); }
}
