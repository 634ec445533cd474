/*
 * Builds Places search requests and parses their XML responses. The factory methods copy their
 * optional arguments into a query-options object and pass it, with the key, to the PlacesSearch
 * constructor. Arguments still at their marker value (-1, false, or the default vector) are not
 * copied. MapQueryOptions.AppendQuery then writes each field that is set as a URL query pair.
 * ParsePlacesWithToken reads the status, the next-page token and each result node from a response.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public partial class PlacesSearch : LoadOperation
{
    public static PlacesSearch CreateNearbySearch(Vector2 location, int radius, string key,
        string keyword = null, string name = null, string types = null,
        int minPrice = -1, int maxPrice = -1, bool openNow = false, RankBy rankBy = RankBy.prominence)
    {
        // The keyword goes into Filter, the name into Format and the types into Extension, which
        // AppendQuery emits as keyword, name and types.
        var request = new MapQueryOptions(location, radius)
        {
            Filter = keyword,
            Format = name,
            Extension = types,
        };

        // A value of -1 means the price is unset, so Bands stays null and no minprice is emitted;
        // for example, minPrice 2 yields "&minprice=2".
        if (minPrice != -1) request.Bands = minPrice;
        if (maxPrice != -1) request.Channels = maxPrice;
        if (openNow) request.Enabled2 = true;
        // Kind is stored only when rankBy is not the enum's zero value, so that value never adds a
        // rankby pair.
        if (rankBy != 0) request.Kind = rankBy;

        return new PlacesSearch(key, request);
    }

    public static PlaceResult2[] ParsePlaces(string response)
    {
        // The page token is discarded here; callers that need more pages use ParsePlacesWithToken
        // instead.
        string nextPageToken;
        return ParsePlacesWithToken(response, out nextPageToken);
    }

    public static PlaceResult2[] ParsePlacesWithToken(string response, out string nextPageToken)
    {
        // The token is set first, so it is null on every failure path, including a caught
        // exception.
        nextPageToken = null;
        try
        {
            var doc = XmlElementWrapper.ParseXmlLogged(response);

            // Any status other than OK, including a missing status node, returns null rather than
            // an empty array.
            if (doc.SelectValue<string>("//status", null) != "OK") return null;
            nextPageToken = doc.SelectValue<string>("//next_page_token", null);

            var resultNodes = doc.FindNodes("//result", null);
            var result = new List<PlaceResult2>(resultNodes.Count);
            foreach (XmlElementWrapper resultNode in resultNodes)
            {
                result.Add(new PlaceResult2(resultNode));
            }
            return result.ToArray();
        }
        catch (Exception e)
        {
            // Exceptions are logged and swallowed, so malformed XML also ends in the null return
            // below.
            Debug.Log(e.Message + "\n" + e.StackTrace);
        }
        return null;
    }

    public static PlacesSearch CreateTextSearch3(string query, string key,
        Vector2 location = default(Vector2), int radius = -1, string language = null, string types = null,
        int minPrice = -1, int maxPrice = -1, bool openNow = false)
    {
        var request = new MinimalQueryOptions(query)
        {
            Language = language,
            Extension = types,
        };

        // default(Vector2) is (0,0), so a location at exactly zero coordinates is never sent.
        if (location != default(Vector2)) request.SetHome(location);
        if (radius != -1) request.Level = radius;
        if (minPrice != -1) request.Index = minPrice;
        if (maxPrice != -1) request.MaxPrice = maxPrice;
        if (openNow) request.Enabled = true;

        return new PlacesSearch(key, request);
    }

    public static PlacesSearch CreateFromParameters(string key, MapServiceRequest parameters)
    {
        return new PlacesSearch(key, parameters);
    }
    public static PlacesSearch CreateFromTextParameters(string key, MinimalQueryOptions parameters)
    {
        return new PlacesSearch(key, parameters);
    }

    /// <summary>
    /// Each request parameter set supplies a URL part through QueryKey and appends its own pairs
    /// through AppendQuery.
    /// </summary>
    public abstract class ISearchParams
    {
        /// <summary>
        /// Part of url
        /// </summary>
        public abstract string QueryKey { get; }

        /// <summary>
        /// Appending part of URL
        /// </summary>
        /// <param name="url"></param>
        public abstract void AppendQuery(StringBuilder url);
    }

    public partial class MapQueryOptions : ISearchParams
    {
        public double? Longitude;
        public double? Latitude;

        public int? Zoom;
        public string Filter;
        public string Language;
        public string Format;
        public string Extension;

        public int? Bands;
        public int? Channels;
        public bool? Enabled2;
        public RankBy? Kind;

        public string PageToken;
        public bool? Enabled;

        /// <summary>
        /// x maps to Longitude and y to Latitude. The getter reads .Value, so it throws if either
        /// coordinate is null.
        /// </summary>
        public Vector2 Location
        {
            set { Longitude = value.x; Latitude = value.y; }
            get { return new Vector2((float)Longitude.Value, (float)Latitude.Value); }
        }

        public MapQueryOptions(string pageToken)
        {
            PageToken = pageToken;
        }

        public override void AppendQuery(StringBuilder url)
        {
            // Latitude is written before longitude; for example, Location (2.5, 48.25) gives
            // "&location=48.25,2.5".
            if (Latitude != null && Longitude != null) url.Append("&location=").Append(Latitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(Longitude.Value.ToString(MapGeometry.InvariantNumberFormat));
            // The Zoom field is emitted as the radius parameter.
            if (Zoom != null) url.Append("&radius=").Append(Zoom.Value);
            if (!string.IsNullOrEmpty(Filter)) url.Append("&keyword=").Append(DownloadRequest.EscapeUrlSegment(Filter));
            if (!string.IsNullOrEmpty(Language)) url.Append("&language=").Append(DownloadRequest.EscapeUrlSegment(Language));
            if (!string.IsNullOrEmpty(Format)) url.Append("&name=").Append(DownloadRequest.EscapeUrlSegment(Format));
            // Unlike the other strings, types is appended without escaping.
            if (!string.IsNullOrEmpty(Extension)) url.Append("&types=").Append(Extension);
            if (Bands != null) url.Append("&minprice=").Append(Bands.Value);
            if (Channels != null) url.Append("&maxprice=").Append(Channels.Value);
            // Flags such as opennow are bare keys with no value, added only when they are set to
            // true.
            if (Enabled2 != null && Enabled2.Value) url.Append("&opennow");
            // The enum's name is appended, for example "&rankby=prominence".
            if (Kind != null) url.Append("&rankby=").Append(Kind.Value);
            if (!string.IsNullOrEmpty(PageToken)) url.Append("&pagetoken=").Append(DownloadRequest.EscapeUrlSegment(PageToken));
            if (Enabled != null && Enabled.Value) url.Append("&zagatselected");
        }
    }
}
