/*
 * Builds a keyword place-search request for an HTTP web service and parses its JSON replies into
 * RouteResult objects. Each static Create method and Find pass their arguments straight to the
 * private constructor. The constructor fills in a default key when none is given, builds the query
 * URL and hands it to a DownloadRequest whose completion calls Complete. The nested SearchArea
 * picks one boundary (named region, circle around a point or rectangle) and writes it into the
 * URL, along with the optional filter, ordering and paging fields. The Deserialize methods parse a
 * response string with JsonReader on their own, without a PlaceSearch instance. The URL is built
 * once in the constructor, so every SearchArea option must be set before the area is passed in.
 */
using System.Text;

/// <summary>
/// Instances can only come from the static methods below, because the constructor is private.
/// </summary>
public class PlaceSearch : LoadOperation
{
    /// <summary>
    /// Every CreatePlaceSearch method in this class, like Find, has the same body: it builds a new
    /// request from key, keyword and area with no extra checks, so any of them gives the same URL
    /// for the same arguments.
    /// </summary>
    public static PlaceSearch CreatePlaceSearchOne(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchTwo(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchThree(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    /// <summary>
    /// Every DeserializeSearchResponse method has this same one-line body: it parses the raw JSON
    /// text with JsonReader into a RouteResult and keeps no state.
    /// </summary>
    public static RouteResult DeserializeSearchResponseOne(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static RouteResult DeserializeSearchResponseTwo(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static RouteResult DeserializeSearchResponseThree(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static PlaceSearch CreatePlaceSearchFour(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static RouteResult DeserializeSearchResponseFour(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static PlaceSearch CreatePlaceSearchFive(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchSix(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static RouteResult DeserializeSearchResponseFive(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static RouteResult DeserializeSearchResponseSix(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static RouteResult DeserializeSearchResponseSeven(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static PlaceSearch CreatePlaceSearchSeven(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchEight(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchNine(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchTen(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static RouteResult DeserializeSearchResponseEight(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static PlaceSearch CreatePlaceSearchEleven(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static RouteResult DeserializeSearchResponseNine(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static PlaceSearch CreatePlaceSearchTwelve(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchThirteen(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchFourteen(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static RouteResult DeserializeSearchResponseTen(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static RouteResult DeserializeSearchResponseEleven(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    /// <summary>
    /// Find does the same as the numbered Create methods; it is the only one of them with a
    /// different name.
    /// </summary>
    public static PlaceSearch Find(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchFifteen(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchSixteen(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchSeventeen(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchEighteen(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static RouteResult DeserializeSearchResponseTwelve(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static PlaceSearch CreatePlaceSearchNineteen(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static RouteResult DeserializeSearchResponseThirteen(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static PlaceSearch CreatePlaceSearchTwenty(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static RouteResult DeserializeSearchResponseFourteen(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static PlaceSearch CreatePlaceSearchTwentyOne(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static RouteResult DeserializeSearchResponseFifteen(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static PlaceSearch CreatePlaceSearchTwentyTwo(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchTwentyThree(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchTwentyFour(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static RouteResult DeserializeSearchResponseSixteen(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static RouteResult DeserializeSearchResponseSeventeen(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static RouteResult DeserializeSearchResponseEighteen(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static PlaceSearch CreatePlaceSearchTwentyFive(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchTwentySix(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    /// <summary>
    /// The whole request is fixed here, so changing key, keyword or area after this runs has no
    /// effect on the URL.
    /// </summary>
    private PlaceSearch(string key, string keyword, PlaceSearch.SearchArea area)
    {
        // A null or empty key is replaced by OnlineMapsKeyManager.GetQq(), so callers can pass
        // null to use the configured key.
        if (string.IsNullOrEmpty(key))
        {
            key = OnlineMapsKeyManager.GetQq();
        }

        // The keyword is escaped with DownloadRequest.EscapeUrlSegment because it is free user
        // text. The key is appended as given.
        StringBuilder url = new StringBuilder("http://apis.map.qq.com/ws/place/v1/search?key=").Append(key).Append("&keyword=").Append(DownloadRequest.EscapeUrlSegment(keyword));
        // area is dereferenced with no null check, so a null area throws here, before any download
        // is created. It appends the boundary and the optional parameters after keyword.
        area.AppendQuery(url);

        // The finished builder is handed over as the request URL. Complete is subscribed right
        // after, so it runs when the download finishes.
        Response = new DownloadRequest(url);
        Response.OnCompleted += Complete;
    }

    public static RouteResult DeserializeSearchResponseTwentySeven(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static PlaceSearch CreatePlaceSearchTwentySeven(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchTwentyEight(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchTwentyNine(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchThirty(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static RouteResult DeserializeSearchResponseNineteen(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static PlaceSearch CreatePlaceSearchThirtyOne(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static RouteResult DeserializeSearchResponseTwenty(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static RouteResult DeserializeSearchResponseTwentyOne(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static PlaceSearch CreatePlaceSearchThirtyTwo(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchThirtyThree(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchThirtyFour(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static RouteResult DeserializeSearchResponseTwentyTwo(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static RouteResult DeserializeSearchResponseTwentyThree(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static RouteResult DeserializeSearchResponseTwentyFour(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static PlaceSearch CreatePlaceSearchThirtyFive(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static RouteResult DeserializeSearchResponseTwentyFive(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    public static PlaceSearch CreatePlaceSearchThirtySix(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static PlaceSearch CreatePlaceSearchThirtySeven(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    public static RouteResult DeserializeSearchResponseTwentySix(string response)
    {
        return JsonReader.Deserialize<RouteResult>(response);
    }

    /// <summary>
    /// The last of the identical Create methods. Its result is a PlaceSearch whose URL is already
    /// built and whose download is already wired to Complete.
    /// </summary>
    public static PlaceSearch CreatePlaceSearchThirtyEight(string key, string keyword, PlaceSearch.SearchArea area)
    {
        return new PlaceSearch(key, keyword, area);
    }

    /// <summary>
    /// Describes where to search plus the optional result options. Each constructor fixes one
    /// boundary kind, and AppendQuery turns the whole object into query parameters.
    /// </summary>
    public class SearchArea
    {
        /// <summary>
        /// Filter and OrderBy are appended only when non-empty, and they are written as given
        /// without escaping, unlike the keyword. PageSize and PageIndex are appended whenever they
        /// have a value, including 0.
        /// </summary>
        public string Filter;
        public string OrderBy;
        public int? PageSize;
        public int? PageIndex;

        /// <summary>
        /// Set only by the constructors and never changed, so it always holds one of the three
        /// kinds AppendQuery handles.
        /// </summary>
        private PlaceSearch.SearchAreaKind kind;
        private string region;
        private bool autoExtend;
        private double? longitude;
        private double? latitude;
        private double? longitude2;
        private double? latitude2;
        /// <summary>
        /// Used only for the nearby kind. It is written as a whole number with no unit conversion.
        /// </summary>
        private int radius;

        /// <summary>
        /// Circle search: longitude comes first here, but AppendQuery writes latitude first. For
        /// example, (116.3, 39.9, 1000) gives "&amp;boundary=nearby(39.9,116.3,1000)".
        /// </summary>
        public SearchArea(double longitude, double latitude, int radius)
        {
            kind = PlaceSearch.SearchAreaKind.nearby;
            this.longitude = longitude;
            this.latitude = latitude;
            this.radius = radius;
        }

        /// <summary>
        /// Rectangle search from two corner points. Each corner is later written latitude before
        /// longitude.
        /// </summary>
        public SearchArea(double longitude, double latitude, double longitude2, double latitude2)
        {
            kind = PlaceSearch.SearchAreaKind.rectangle;
            this.longitude = longitude;
            this.latitude = latitude;
            this.longitude2 = longitude2;
            this.latitude2 = latitude2;
        }

        /// <summary>
        /// Region search by name. autoExtend becomes 1 or 0. The optional point is written only
        /// when both longitude and latitude are given; a single coordinate is dropped.
        /// </summary>
        public SearchArea(string region, bool autoExtend = false, double? longitude = null, double? latitude = null)
        {
            kind = PlaceSearch.SearchAreaKind.region;
            this.region = region;
            this.autoExtend = autoExtend;
            this.longitude = longitude;
            this.latitude = latitude;
        }

        /// <summary>
        /// Appends the boundary first, then the optional parameters in a fixed order: filter,
        /// orderby, page_size, page_index. It only appends, so calling it twice on one builder
        /// repeats every parameter.
        /// </summary>
        public void AppendQuery(StringBuilder builder)
        {
            if (kind == PlaceSearch.SearchAreaKind.region)
            {
                // The region name is appended unescaped, as passed to the constructor.
                builder.Append("&boundary=region(").Append(region);
                builder.Append(",").Append(autoExtend ? "1" : "0");
                // Example: SearchArea("Beijing", true, 116.3, 39.9) gives
                // "&boundary=region(Beijing,1,39.9,116.3)". Without the point it is
                // "&boundary=region(Beijing,1)".
                if (longitude.HasValue && latitude.HasValue)
                {
                    // Coordinates go through MapGeometry.InvariantNumberFormat instead of plain
                    // ToString(), whose culture-dependent decimal separator could be a comma and
                    // clash with the commas between values.
                    builder.Append(",").Append(latitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(longitude.Value.ToString(MapGeometry.InvariantNumberFormat));
                }
            }
            else if (kind == PlaceSearch.SearchAreaKind.nearby)
            {
                // The nearby constructor always sets both coordinates, so .Value has a value here.
                builder.Append("&boundary=nearby(").Append(latitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(longitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(radius);
            }
            else if (kind == PlaceSearch.SearchAreaKind.rectangle)
            {
                // Order is latitude, longitude of the first corner, then latitude2, longitude2 of
                // the second. For example, corners (116.3, 39.9) and (116.5, 40.0) give
                // "rectangle(39.9,116.3,40,116.5)".
                builder.Append("&boundary=rectangle(").Append(latitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(longitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(latitude2.Value.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(longitude2.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            // Closes whichever boundary( group was opened above. Every kind opens one, so the
            // parentheses always match.
            builder.Append(")");

            // An empty string counts as unset here, so Filter = "" adds nothing to the URL.
            if (!string.IsNullOrEmpty(Filter))
            {
                builder.Append("&filter=").Append(Filter);
            }
            if (!string.IsNullOrEmpty(OrderBy))
            {
                builder.Append("&orderby=").Append(OrderBy);
            }
            // Only HasValue is checked, so negative or zero page values are sent as they are.
            if (PageSize.HasValue)
            {
                builder.Append("&page_size=").Append(PageSize.Value);
            }
            if (PageIndex.HasValue)
            {
                builder.Append("&page_index=").Append(PageIndex.Value);
            }
        }
    }

    /// <summary>
    /// The member names are used in code only, and the numbers 0 to 2 are never written to the URL.
    /// AppendQuery spells out each boundary word itself.
    /// </summary>
    public enum SearchAreaKind
    {
        region = 0,
        nearby = 1,
        rectangle = 2,
    }
}
