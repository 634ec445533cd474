// Stand-in for the Online Maps core's traffic provider (absent from the repository): the URL of the traffic tiles.
using System.Text.RegularExpressions;

public partial class MapProvider2
{
    public string id;
    public string url;

    public MapProvider2(string id, string url)
    {
        this.id = id;
        this.url = url;
    }
}
