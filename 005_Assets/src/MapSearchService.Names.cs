// The search service's text search under the names the search example uses.
public partial class MapSearchService
{
    /// <summary>
    /// Text search request under this name; the key goes to SearchRequest.
    /// </summary>
    public class TextParams : SearchRequest
    {
        public TextParams(string key) : base(key)
        {
        }
    }

    /// <summary>
    /// Alias for Find. Builds the request URL and starts the download.
    /// </summary>
    public static MapSearchService Search(RequestBase request)
    {
        return Find(request);
    }
}
