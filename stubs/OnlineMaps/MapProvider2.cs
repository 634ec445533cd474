// Stand-in for the Online Maps core's traffic provider (absent from the repository): the URL of the traffic tiles.
using System.Text.RegularExpressions;

public partial class MapProvider2
{
    public string id;
    public string url;

    public bool IsCustom;

    /// <summary>The traffic tile URL of a tile: the template's {zoom}, {x}, {y} and {services} replaced.</summary>
    public string ExpandBraceWordTokens(MapTile tile)
    {
        return Regex.Replace(url, "{\\w+}", m =>
        {
            switch (m.Value)
            {
                case "{services}": return OnlineMaps.servicesUrl;
                case "{zoom}": return tile.Zoom.ToString();
                case "{x}": return tile.X.ToString();
                case "{y}": return tile.Y.ToString();
            }
            return m.Value;
        });
    }

    public MapProvider2(string id, string url)
    {
        this.id = id;
        this.url = url;
    }
}
