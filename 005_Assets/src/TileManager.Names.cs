// The tile manager's members under the names its callers use.
using System.Collections.Generic;

public partial class TileManager
{
    /// <summary>
    /// These names only forward. The bool GetTile returns TryFindTile's result, and the other
    /// GetTile returns whatever FindTile returns.
    /// </summary>
    public List<MapTile> Tiles { get { return GetAllTiles(); } }
    public List<MapTile> LegacyTileList { get { return GetAllTiles(); } }
    public List<MapTile> GetTiles() { return GetAllTiles(); }
    public bool GetTile(int zoom, int x, int y, out MapTile tile) { return TryFindTile(zoom, x, y, out tile); }
    public MapTile GetTile(int zoom, int x, int y) { return FindTile(zoom, x, y); }
    public void ReleaseAll() { ClearTileLists(); }
    public void Dispose() { DisposeCache(); }
}
