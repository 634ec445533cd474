// The number of tiles the tile manager loads at once: read by it, declared nowhere.
public partial class TileManager
{
    /// <summary>
    /// Static and writable, so one value is shared by every TileManager.
    /// </summary>
    public static int MaxConcurrentLoads = 4;
}
