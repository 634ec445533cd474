// The tile's size under the core's name that some marker layers call the tile by (OnlineMapsTile).
public abstract partial class MapTile
{
    /// <summary>
    /// A const copy of GeoUtils.TileSize, so both names always hold the same value.
    /// </summary>
    public const int tileSize = GeoUtils.TileSize;
}
