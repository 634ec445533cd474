// A places search response (pois) of the search service, read from JSON: declared nowhere in 005.
public class SearchResponse
{
}
