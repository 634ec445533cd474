/*
 * Part of the map tile renderer: it marks this map's tiles of a non-active map type for disposal,
 * replaces a tile list with their parent tiles while flagging both levels visible, and queues
 * tiles into a lazily created pending list.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class MapTileRenderer
{
    /// <summary>
    /// Unloads the tiles of this map whose map type is no longer the active one
    /// </summary>
    public void UnloadStaleTiles()
    {
        try
        {
            lock (MapTile.SyncRoot)
            {
                foreach (var tile in Map.tileManager.LegacyTileList)
                {
                    var onlineMapsTile = tile as MapTile2;
                    // Tiles belonging to other maps, and tiles that are not MapTile2, are left
                    // untouched.
                    if (onlineMapsTile != null && onlineMapsTile.Map == Map && Map.activeType != onlineMapsTile.MapType) tile.MarkDisposed();
                }
            }
        }
        catch (System.Exception exception)
        {
            Debug.Log(exception.Message);
        }
    }

    private List<MapTile> ResolveTiles2(List<MapTile> tiles, int zoom)
    {
        List<MapTile> list = new List<MapTile>(tiles.Count);

        for (int i = 0; i < tiles.Count; i++)
        {
            MapTile tile = tiles[i];
            // The result holds parents rather than the tiles themselves; parentless tiles are
            // handed to ResolveParentTile together with the result list.
            if (tile.Parent == null) ResolveParentTile(zoom, tile, list);
            else list.Add(tile.Parent);
            tile.IsVisible = true;
            tile.Parent.IsVisible = true;
        }

        return list;
    }

    public void EnqueueTile2(MapTile tile)
    {
        if (pendingTiles == null) pendingTiles = new List<MapTile>();
        // Additions are serialized by locking on the pending list itself.
        lock (pendingTiles)
        {
            pendingTiles.Add(tile);
        }
    }
}
