// The service's response parsers under the names the What3Words example calls them.
public partial class MapServiceRequest
{
    /// <summary>
    /// Each alias forwards straight to the parser with the matching return type and adds no
    /// handling of its own.
    /// </summary>
    public static MapItem ParsePlaceBody(string response) { return ParsePlaceResponse(response); }
    public static SuggestionResponse ParseRouteContent(string response) { return ParseRouteResponse(response); }
    public static BoundsResponse ParseElevationJson(string response) { return ParseElevationResponse(response); }
    public static TagResponse ParseTileContent(string response) { return ParseTileResponse(response); }
}
