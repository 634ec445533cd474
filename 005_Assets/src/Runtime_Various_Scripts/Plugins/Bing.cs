/*
 * Builds requests to the Bing Maps Locations REST service, either for a free-text query or for a
 * single map point, and parses the XML the service returns into ApiResult objects. Every public
 * Create method forwards its arguments to one of two private constructors. Each constructor
 * resolves the key, marks the operation as downloading, assembles the URL, creates a
 * DownloadRequest and attaches the inherited Complete handler to that request's OnCompleted event.
 * Downloaded text becomes results through the static ParseGeocodeResults13, which checks the
 * status and then reads each Location element. Only query requests can set a result limit; point
 * requests have none.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// A LoadOperation whose State2 and Response are set by its constructors. Both constructors are
/// private, so callers can get instances only through the static Create factories.
/// </summary>
public class BingGeocodeRequest : LoadOperation
{
    /// <summary>
    /// Reverse geocoding entry that hands the point, key and neighbourhood flag unchanged to the
    /// point constructor. Every other CreateAtPoint method in this class has this same body and
    /// behaves the same way.
    /// </summary>
    public static BingGeocodeRequest CreateAtPoint1(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint2(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    /// <summary>
    /// Forward geocoding entry that passes its four arguments straight to the query constructor, as
    /// every CreateForQuery method here does. Leaving maxResults at its default of 5 adds no maxRes
    /// parameter to the URL.
    /// </summary>
    public static BingGeocodeRequest CreateForQuery1(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint3(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery2(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery3(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint4(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery4(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint5(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint6(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint7(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint8(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery5(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    /// <summary>
    /// Builds the free-text lookup URL. The query passes through DownloadRequest.EscapeUrlSegment
    /// before it becomes a path segment, while the key is inserted into the query string as given.
    /// </summary>
    private BingGeocodeRequest(string query, string key, int maxResults, bool includeNeighborhood)
    {
        // A null or empty key is replaced by the value returned from
        // OnlineMapsKeyManager.BingMaps(), so callers may pass null here.
        if (string.IsNullOrEmpty(key)) key = OnlineMapsKeyManager.BingMaps();
        // State2 is set to downloading before the request object exists, so the operation reports
        // as in progress from construction onward.
        State2 = OperationState.downloading;
        StringBuilder url = new StringBuilder();
        // The o=xml parameter asks the service for XML, which is the format ParseGeocodeResults13
        // reads. Requesting another format would need a different parser.
        url.AppendFormat("https://dev.virtualearth.net/REST/v1/Locations/{0}?key={1}&o=xml", DownloadRequest.EscapeUrlSegment(query), key);
        // inclnb=1 is added only when includeNeighborhood is true; otherwise the parameter is left
        // out entirely.
        if (includeNeighborhood) url.Append("&inclnb=1");
        // Worked example: a maxResults of 10 appends &maxRes=10. A value of 5, 0 or anything
        // negative appends nothing, so no limit is sent.
        if (maxResults > 0 && maxResults != 5) url.Append("&maxRes=").Append(maxResults);
        // Response holds the DownloadRequest built from the finished URL, so every query parameter
        // has to be appended before this line.
        Response = new DownloadRequest(url);
        // Attaches the inherited Complete handler to the download's completion event. This happens
        // after Response is assigned because the handler is registered on that object.
        Response.OnCompleted += Complete;
    }

    public static BingGeocodeRequest CreateAtPoint9(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint10(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery6(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint11(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery8(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    /// <summary>
    /// Turns the raw XML text of a Locations response into results. It returns null when anything
    /// throws or the status is not OK. It returns an empty array when the status is OK but no
    /// Location elements are found.
    /// </summary>
    public static ApiResult[] ParseGeocodeResults13(string response)
    {
        try
        {
            // The first character of response is dropped before parsing. An empty string makes
            // Substring throw, and so does a null response; both reach the catch below and end
            // with a null result.
            XmlElementWrapper doc = XmlElementWrapper.ParseXmlLogged(response.Substring(1));
            // Creates a namespace scope under the prefix x, which the XPath expressions below use
            // in the form //x:Name.
            PrefixedNamespaceManager nsMgr = doc.CreateNamespaceScope("x");
            // Any StatusDescription other than exactly "OK" returns null before any location is
            // read.
            if (doc.SelectValue<string>("//x:StatusDescription", nsMgr) != "OK") return null;
            List<ApiResult> result = new List<ApiResult>();
            // Each Location element found anywhere in the document becomes one ApiResult built
            // from that node.
            foreach (XmlElementWrapper node in doc.FindNodes("//x:Location", nsMgr)) result.Add(new ApiResult(node));

            // ToArray copies the collected results, so the caller receives a fixed-size array
            // rather than the working list.
            return result.ToArray();
        }
        catch (Exception exception)
        {
            // The exception is logged with its message and stack trace but not rethrown, so
            // callers only ever see a failure as a null return.
            Debug.Log(exception.Message + "\n" + exception.StackTrace);
        }
        // Reached only after an exception, because both the OK path and the non-OK path return
        // inside the try.
        return null;
    }

    public static BingGeocodeRequest CreateForQuery7(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint12(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint13(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint14(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint15(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint16(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint17(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    /// <summary>
    /// The query string is not checked here; an empty or unusual value reaches the constructor and
    /// is escaped into the path exactly as given.
    /// </summary>
    public static BingGeocodeRequest CreateForQuery33(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery13(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery14(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery15(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint27(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery9(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint19(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery10(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint18(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery11(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery12(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint20(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint21(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint22(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint23(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery16(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery17(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint24(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery18(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint25(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint26(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery19(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery20(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery21(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery22(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery23(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery24(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    /// <summary>
    /// Neither coordinate is range-checked on the way to the constructor, so any float in the
    /// Vector2 is formatted into the URL as it stands.
    /// </summary>
    public static BingGeocodeRequest CreateAtPoint39(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint40(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    /// <summary>
    /// Builds the reverse lookup URL for one coordinate. Unlike the query constructor it takes no
    /// result limit, so the URL never carries maxRes.
    /// </summary>
    private BingGeocodeRequest(Vector2 point, string key, bool includeNeighborhood)
    {
        // Uses the same empty-key fallback as the query constructor, and the two must stay in step
        // if key handling changes.
        if (string.IsNullOrEmpty(key)) key = OnlineMapsKeyManager.BingMaps();
        State2 = OperationState.downloading;
        StringBuilder url = new StringBuilder();
        // The path segment is y, then a comma, then x, which fits the service's latitude,longitude
        // order when y holds latitude and x longitude. InvariantCulture keeps '.' as the decimal
        // separator on every locale. Example: point (30.5, 50.25) gives Locations/50.25,30.5.
        url.AppendFormat("https://dev.virtualearth.net/REST/v1/Locations/{0}?key={1}&o=xml", point.y.ToString(CultureInfo.InvariantCulture) + "," + point.x.ToString(CultureInfo.InvariantCulture), key);
        if (includeNeighborhood) url.Append("&inclnb=1");
        // As in the query constructor, the download is created only once the URL is complete, and
        // Complete is attached to it on the next line.
        Response = new DownloadRequest(url);
        Response.OnCompleted += Complete;
    }

    public static BingGeocodeRequest CreateAtPoint28(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint29(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint30(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint31(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery34(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery35(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint32(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery36(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint33(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint34(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery38(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery37(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint35(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery25(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint36(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery26(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint37(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery27(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateAtPoint38(Vector2 point, string key, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(point, key, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery28(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery29(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery30(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    public static BingGeocodeRequest CreateForQuery31(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }

    /// <summary>
    /// Like every factory here, each call constructs a new request. Two calls with the same
    /// arguments therefore create two separate DownloadRequest objects.
    /// </summary>
    public static BingGeocodeRequest CreateForQuery32(string query, string key, int maxResults = 5, bool includeNeighborhood = false)
    {
        return new BingGeocodeRequest(query, key, maxResults, includeNeighborhood);
    }
}
