/*
 * Downloads elevation data for one map tile from Bing Maps and applies it.
 * StartDownloadElevationTile converts the tile's corners to coordinates and requests a 32 by 32
 * grid of sea-level heights. When the request completes, the handler either reports the error or
 * parses the JSON grid, reverses it along its second index, caches it and applies it.
 */
using System;
using UnityEngine;

[AddComponentMenu("SylaRa/Online Maps/Elevations/Bing Maps Tiled")]
[BindingAttribute2("Bing Maps Tiled Elevations", typeof(OnlineMapsControlBaseDynamicMesh), "Elevations")]
public class OnlineMapsBingMapsTiledElevationManager : OnlineMapsTiledElevationManager<OnlineMapsBingMapsTiledElevationManager>
{
    protected override int TileHeight
    {
        get { return 32; }
    }

    protected override int TileWidth
    {
        get { return 32; }
    }

    protected override string CacheKeyPrefix
    {
        get { return "bing_elevation_"; }
    }

    public override void CancelCurrentElevationRequest()
    {
    }

    private void OnBingMapsRequestCompleteJSON(OnlineMapsTiledElevationManager<OnlineMapsBingMapsTiledElevationManager>.ElevationTile tile, ElevationLoader request)
    {
        if (request.CurrentState == OperationState.error)
        {
            Debug.Log("Download error");
            if (OnElevationFails != null) OnElevationFails(request.Result);
            return;
        }

        if (OnDownloadSuccess != null) OnDownloadSuccess(tile, request.GetResponse());
        // The 32 by 32 size matches TileWidth and TileHeight, the sample counts passed with the
        // request.
        short[,] mapElevations = new short[32, 32];
        Array arr = mapElevations;

        if (ElevationLoader.TryFillOneOrTwoDimensional(request.Result, ElevationLoader.ResponseFormat.json, ref arr))
        {
            // Stopping at 16 swaps each pair once: i=0 swaps 0 and 31, and i=15 swaps 15 and 16.
            // Running to 32 would swap every pair back.
            for (int i = 0; i < 16; i++)
            {
                for (int j = 0; j < 32; j++)
                {
                    short temp = mapElevations[j, i];
                    mapElevations[j, i] = mapElevations[j, 31 - i];
                    mapElevations[j, 31 - i] = temp;
                }
            }

            SaveTileToCache(tile, mapElevations);
            ApplyTileElevations(tile, mapElevations);
        }

        // This event fires even when parsing fails; only the error path returns early.
        if (OnElevationUpdated != null) OnElevationUpdated();
    }

    public override void StartDownloadElevationTile(OnlineMapsTiledElevationManager<OnlineMapsBingMapsTiledElevationManager>.ElevationTile tile)
    {
        double tlx, tly;
        MapControl.projection.TileToCoordinates(tile.TileX, tile.TileY, tile.Zoom, out tlx, out tly);
        double brx, bry;
        // The corner of tile (x+1, y+1) is the opposite corner of this tile, so the bounds cover
        // exactly one tile.
        MapControl.projection.TileToCoordinates(tile.TileX + 1, tile.TileY + 1, tile.Zoom, out brx, out bry);

        ElevationLoader request = ElevationLoader.CreateBoundedSourceByName(OnlineMapsKeyManager.BingMaps(), tlx, tly, brx, bry,
            TileWidth, TileHeight, ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat.json);
        // The lambda captures the tile, so the handler knows which tile the response belongs to.
        request.CompletedCallback += r => OnBingMapsRequestCompleteJSON(tile, request);
        if (OnElevationRequested != null) OnElevationRequested();
    }
}
