/// <summary>
/// Map tile that loads its data from Mapbox vector tiles.
/// </summary>
public class MapboxTileProvider : TileArchive
{
    protected override void ApplyResponse(DownloadRequest request)
    {
        // Set before the all-loaded check below, so that check sees this tile as loaded.
        State = LoadState2.loaded;
        // LoadArchive receives the decoded payload, not the raw response bytes.
        byte[] response = PayloadCodec.Decode(request.ResponseData);
        LoadArchive(response);
        CheckAllLoaded();
        Map.Redraw();
    }

    public override string SourceName
    {
        // Path order is zoom, X, Y; the Mapbox key goes in as the access_token query value.
        get { return "https://b.tiles.mapbox.com/v4/mapbox.mapbox-terrain-v2,mapbox.mapbox-streets-v8/" + Zoom.ToString() + "/" + X.ToString() + "/" + Y.ToString() + ".vector.pbf?access_token=" + OnlineMapsKeyManager.Mapbox(); }
    }

    public MapboxTileProvider(int x, int y, int z, OnlineMaps api, bool enabled = true)
        : base(x,y,z,api, enabled)
	{
	}
}
