/*
 * Fetches Mapbox terrain-RGB tiles for the tiled elevation manager and turns each one into a grid
 * of 16-bit heights. StartDownloadElevationTile builds the tile URL, using the key manager's token
 * when accessToken is empty. It then hands the request to a per-tile state object whose callback
 * routes the response to OnTileDownloaded. That method decodes the PNG and passes it to
 * SetElevationTexture, which fills the tile, caches it, records its height range, marks it loaded
 * and redraws the map.
 */
using System;
using UnityEngine;

/// <summary>
/// Elevation manager using the service Mapbox Elevation
/// </summary>
[AddComponentMenu("SylaRa/Online Maps/Elevations/Mapbox")]
[BindingAttribute2("Mapbox Elevations", typeof(OnlineMapsControlBaseDynamicMesh), "Elevations")]
public class OnlineMapsMapboxElevationManager : OnlineMapsTiledElevationManager<OnlineMapsMapboxElevationManager>
{
    /// <summary>
    /// Mapbox Token.
    /// </summary>
    public string accessToken;

    protected override int TileHeight { get { return 256; } }

    protected override int TileWidth { get { return 256; } }

    protected override string CacheKeyPrefix { get { return "mapbox_elevation_"; } }

    public override void CancelCurrentElevationRequest()
    {
    }

    public override void StartDownloadElevationTile(ElevationTile tile)
    {
        // The state object pairs the request with its tile, so the completion callback knows which
        // tile the response belongs to.
        TileRequestState state = new TileRequestState();
        state.Owner = this;
        state.tile = tile;

        string token = String.IsNullOrEmpty(accessToken) ? OnlineMapsKeyManager.Mapbox() : accessToken;
        string url = "https://api.mapbox.com/v4/mapbox.terrain-rgb/" + state.tile.Zoom + "/" + state.tile.TileX + "/" + state.tile.TileY + ".pngraw?access_token=" + token;

        state.Download = new DownloadRequest(url);
        state.Download.OnCompleted += state.OnDownloaded;

        if (OnElevationRequested != null) OnElevationRequested();
    }

    private void OnTileDownloaded(ElevationTile tile, DownloadRequest request)
    {
        // On failure the tile is left unloaded and only the failure event and a log message are
        // raised.
        if (request.HasFailure)
        {
            if (OnElevationFails != null) OnElevationFails(request.ErrorMessage);
            Debug.Log("Download error");
            return;
        }

        if (OnDownloadSuccess != null) OnDownloadSuccess(tile, request);

        Texture2D texture = new Texture2D(256, 256, TextureFormat.RGB24, false);
        texture.LoadImage(request.ResponseData);
        SetElevationTexture(tile, texture);
        // The texture is only needed for decoding, so it is destroyed once the heights have been
        // copied out.
        MapGeometry.SafeDestroy(texture);
        if (OnElevationUpdated != null) OnElevationUpdated();
    }

    /// <summary>
    /// Sets the elevation texture for the specified tile.
    /// </summary>
    /// <param name="tile">Tile</param>
    /// <param name="texture">Texture</param>
    public void SetElevationTexture(ElevationTile tile, Texture2D texture)
    {
        // A texture of any other size is ignored, and the tile stays unloaded.
        if (texture.width != 256 || texture.height != 256)
        {
            Debug.Log("Texture size != res");
            return;
        }

        Color[] c = texture.GetPixels();

        tile.Elevations = new short[tile.Width, tile.Height];
        short maxHeight = short.MinValue;
        short minHeight = short.MaxValue;

        for (int y = 0; y < 256; y++)
        {
            // GetPixels returns rows bottom-up, so row y counted from the top is read at offset
            // (255 - y) * 256.
            int yy = (255 - y) * 256;

            for (int x = 0; x < 256; x++)
            {
                Color p = c[yy + x];

                // Channels are 0..1, so each is scaled back to a byte. For example, R=1, G=134,
                // B=160 gives 65536 + 34304 + 160 = 100000, which becomes 10000 after the 0.1
                // scale and 0 after the -10000 offset.
                short h = (short) Math.Round(-10000 + ((p.r * 255 * 256 * 256 + p.g * 255 * 256 + p.b * 255) * 0.1));
                tile.Elevations[x, y] = h;
                if (h < minHeight) minHeight = h;
                if (h > maxHeight) maxHeight = h;
            }
        }

        // The tile is cached before its range and loaded flag are set.
        SaveTileToCache(tile, tile.Elevations);

        tile.MinElevation = minHeight;
        tile.MaxElevation = maxHeight;
        tile.IsLoaded = true;

        rangeDirty = true;
        CheckAllTilesLoaded();
        MapControl.Redraw();
    }

    protected override void Start()
    {
        base.Start();

        // Warns only when there is neither a component token nor an enabled Mapbox key in the key
        // manager.
        if (String.IsNullOrEmpty(accessToken) && !OnlineMapsKeyManager.MapboxEnabled) Debug.LogWarning("Missing Online Maps Key Manager / Mapbox Access Token.");
    }

    private sealed class TileRequestState
    {
        public OnlineMapsMapboxElevationManager Owner;
        public ElevationTile tile;
        public DownloadRequest Download;

        internal void OnDownloaded(DownloadRequest request)
        {
            Owner.OnTileDownloaded(tile, Download);
        }
    }
}
