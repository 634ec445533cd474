// Stand-in for the Online Maps core's traffic provider (absent from the repository): the URL of the traffic tiles.
public partial class MapProvider2
{
    public string id;
    public string url;

    public bool IsCustom;

    /// <summary>The traffic tile URL of a tile: the template's {zoom}, {x}, {y} and {services} replaced.</summary>
    public string ExpandBraceWordTokens(MapTile tile)
    {
        return MapProvider.ExpandTileTokens(url, tile);
    }

    public MapProvider2(string id, string url)
    {
        this.id = id;
        this.url = url;
    }
}
