// A places search response of the search service, read from JSON (status, pois with name, address and a
// "lng,lat" location): declared nowhere in 005; its callers deserialize it.
public class SearchResponse
{
    public int status;
    public string info;
    public SearchResult[] pois;

    public class SearchResult
    {
        public string id;
        public string name;
        public string address;
        public string location;

        /// <summary>The "longitude,latitude" location as numbers.</summary>
        public void GetLocation(out double longitude, out double latitude)
        {
            // Both stay 0 for a null or empty location. For example "116.4,39.9" gives 116.4 and
            // 39.9 whatever the culture, while a value without a comma throws.
            longitude = latitude = 0;
            if (string.IsNullOrEmpty(location)) return;
            string[] parts = location.Split(',');
            longitude = double.Parse(parts[0], GeoUtils.InvariantNumberFormat);
            latitude = double.Parse(parts[1], GeoUtils.InvariantNumberFormat);
        }
    }
}
