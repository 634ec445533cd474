/*
 * Fetches terrain heights for map tiles from an ArcGIS elevation service and passes them to the
 * tiled elevation base class. StartDownloadElevationTile builds a request from the tile's
 * geographic bounds. A small state object routes the reply back to OnDownloadComplete, which
 * caches the raw text and hands it to ParseElevationData. The parser fills a square grid of
 * resolution by resolution heights, then saves and applies it. Download or parse failures are
 * reported through OnElevationFails.
 */
using UnityEngine;

/// <summary>
/// Class to create 3D elevation based on ArcGIS Exports service.
/// </summary>
[AddComponentMenu("SylaRa/Online Maps/Elevations/ArcGIS Tiled")]
[BindingAttribute2("ArcGIS Tiled Elevations", typeof(OnlineMapsControlBaseDynamicMesh), "Elevations")]
public class OnlineMapsArcGISTiledElevationManager : OnlineMapsTiledElevationManager<OnlineMapsArcGISTiledElevationManager>
{
    /// <summary>
    /// Resolution in pixels
    /// </summary>
    public int resolution = 32;

    protected override string CacheKeyPrefix
    {
        get { return "arcgis_elevation_"; }
    }

    protected override int TileWidth
    {
        // The grid is square: both sides come from resolution, which is also sent as the request's
        // Rows and Columns.
        get { return resolution; }
    }

    protected override int TileHeight
    {
        get { return resolution; }
    }

    private void ParseElevationData(ElevationTile tile, string response)
    {
        short[,] heights = new short[TileWidth, TileHeight];

        try
        {
            int startIndex = response.IndexOf("\"data\":[");
            if (startIndex == -1)
            {
                Debug.LogWarning(response);
                if (OnElevationFails != null) OnElevationFails(response);
                return;
            }
            // Skips the eight characters of "data":[ so that parsing starts at the first number.
            startIndex += 8;

            int x = 0;
            int value = 0;
            bool neg = false;

            // Digits accumulate into value and a minus sign sets neg. Each comma stores the
            // finished number. Any other character, such as the closing bracket, ends the loop.
            for (int i = startIndex; i < response.Length; i++)
            {
                char c = response[i];

                if (c == ',')
                {
                    // Values fill the grid row by row: with resolution 32, the 33rd value (x = 32)
                    // lands at hx 0, hy 1.
                    int hx = x % resolution;
                    int hy = x / resolution;

                    if (neg) value = -value;
                    heights[hx, hy] = (short)value;

                    value = 0;
                    neg = false;

                    x++;
                }
                else if (c == '-') neg = true;
                else if (c > 47 && c < 58) value = value * 10 + c - 48;
                else break;
            }

            // The last number has no trailing comma, so it is stored here after the loop, in the
            // final cell.
            if (neg) value = -value;
            heights[resolution - 1, resolution - 1] = (short)value;

            SaveTileToCache(tile, heights);
            ApplyTileElevations(tile, heights);
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message + ex.StackTrace);
            if (OnElevationFails != null) OnElevationFails(ex.Message);
        }
    }

    private void OnDownloadComplete(ElevationTile tile, DownloadRequest www)
    {
        if (www.HasFailure)
        {
            Debug.Log("Download error");
            if (OnElevationFails != null) OnElevationFails(www.ErrorMessage);
            return;
        }

        if (OnDownloadSuccess != null) OnDownloadSuccess(tile, www);

        string result = www.Text;
        // The raw response text is cached under the prefixed tile key before parsing, separately
        // from the parsed grid saved in ParseElevationData.
        OnlineMapsCache.Add(tile.BuildTileCacheKey(CacheKeyPrefix), System.Text.Encoding.UTF8.GetBytes(result));
        ParseElevationData(tile, result);
        if (OnElevationUpdated != null) OnElevationUpdated();
    }

    public override void StartDownloadElevationTile(ElevationTile tile)
    {
        ElevationRequestState state = new ElevationRequestState();
        state.Owner = this;
        state.tile = tile;
        double min_x, min_y;
        // Using the tile's own indices gives one corner; indices plus one give the opposite
        // corner. The request sends max_y as ymin and min_y as ymax, so min_y is taken as the
        // larger latitude.
        MapControl.projection.GetTileRect(tile.TileX, tile.TileY, tile.Zoom, out min_x, out min_y);
        double max_x, max_y;
        MapControl.projection.GetTileRect(tile.TileX + 1, tile.TileY + 1, tile.Zoom, out max_x, out max_y);

        (new DownloadRequest("https://sampleserver4.arcgisonline.com/ArcGIS/rest/services/Elevation/ESRI_Elevation_World/MapServer/exts/ElevationsSOE/ElevationLayers/1/GetElevationData?f=json&Rows=" + resolution.ToString() + "&Columns=" +
                         resolution.ToString() + "&Extent=" +
                         DownloadRequest.EscapeUrlSegment("{\"spatialReference\":{\"wkid\":4326},\"ymin\":" + max_y.ToString(MapGeometry.InvariantNumberFormat) +
                                                          ",\"ymax\":" + min_y.ToString(MapGeometry.InvariantNumberFormat) +
                                                          ",\"xmin\":" + min_x.ToString(MapGeometry.InvariantNumberFormat) +
                                                          ",\"xmax\":" + max_x.ToString(MapGeometry.InvariantNumberFormat) + "}")))
            .OnCompleted += state.OnWebResponse;

        if (OnElevationRequested != null) OnElevationRequested();
    }

    /// <summary>
    /// No request is kept by this class, so there is nothing to cancel.
    /// </summary>
    public override void CancelCurrentElevationRequest()
    {
    }

    /// <summary>
    /// The completion callback receives only the request, so this object keeps the owner and tile
    /// to route the result back to OnDownloadComplete for the right tile.
    /// </summary>
    private sealed class ElevationRequestState
    {
        public OnlineMapsArcGISTiledElevationManager Owner;
        public ElevationTile tile;

        internal void OnWebResponse(DownloadRequest www)
        {
            Owner.OnDownloadComplete(tile, www);
        }
    }
}
