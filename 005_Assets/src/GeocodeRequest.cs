/*
 * Builds geocoding requests to the OpenStreetMap Nominatim service and turns its XML replies into
 * PlaceResult arrays. Every public factory forwards to one of two private constructors. Factories
 * taking a text query build a forward-search URL, and those taking a Vector2 build a
 * reverse-lookup URL. Each constructor marks the operation as downloading, creates the
 * DownloadRequest held in Response and hooks Complete to its completion event, so the reply is
 * handled through the LoadOperation machinery rather than returned. ParseReverseResults is a
 * separate static step that accepts both reply shapes and tells them apart by the root element's
 * name.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// Instances can only come from the static factories, because both constructors are private.
/// </summary>
public class GeocodeRequest : LoadOperation
{
    /// <summary>
    /// Every Search* factory in this class passes its arguments unchanged to the query constructor,
    /// so they differ only in name. The default limit of 0 adds no limit parameter, and the default
    /// language adds accept-language=en.
    /// </summary>
    public static LoadOperation SearchByAddress(string query, string language = "en", int limit = 0, bool addressDetails = true) { return new GeocodeRequest(query, language, limit, addressDetails); }
    /// <summary>
    /// Every Lookup* factory in this class passes its arguments unchanged to the Vector2
    /// constructor, which reads x as longitude and y as latitude.
    /// </summary>
    public static LoadOperation LookupNear(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    public static LoadOperation SearchByPlace(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
    public static LoadOperation LookupAtPoint(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    public static LoadOperation LookupAtCoordinate(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    public static LoadOperation SearchByText(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
    /// <summary>
    /// Builds the forward-search URL. The query is escaped with DownloadRequest.EscapeUrlSegment,
    /// and the optional parameters follow in a fixed order. For example, limit 3 with the default
    /// flags gives search?format=xml&amp;q=&lt;escaped
    /// query&gt;&amp;addressdetails=1&amp;limit=3&amp;accept-language=en.
    /// </summary>
    private GeocodeRequest(string query, string language, int limit, bool addressDetails)
    {
        // The state is set before any download object exists.
        State2 = OperationState.downloading;
        StringBuilder url = new StringBuilder("https://nominatim.openstreetmap.org/search?format=xml&q=").Append(DownloadRequest.EscapeUrlSegment(query));
        if (addressDetails)
        {
            url.Append("&addressdetails=1");
        }
        // A limit of zero or less leaves the parameter out, so the result count is left to the
        // service.
        if (limit > 0)
        {
            url.Append("&limit=").Append(limit);
        }
        // A null or empty language omits accept-language entirely.
        if (!string.IsNullOrEmpty(language))
        {
            url.Append("&accept-language=").Append(language);
        }
        Response = new DownloadRequest(url);
        // Complete is attached only after Response is assigned, and this handler is how the
        // operation hears that the download has finished.
        Response.OnCompleted += Complete;
    }
    public static LoadOperation LookupAtLocation(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    public static LoadOperation SearchByPostcode(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
    public static LoadOperation SearchByCity(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
    /// <summary>
    /// Builds the reverse URL, taking latitude from location.y and longitude from location.x, both
    /// formatted with MapGeometry.InvariantNumberFormat. For example, (2.35, 48.85) with the
    /// defaults yields
    /// reverse?format=xml&amp;lat=48.85&amp;lon=2.35&amp;addressdetails=1&amp;accept-language=en.
    /// This path has no limit parameter.
    /// </summary>
    private GeocodeRequest(Vector2 location, string language, bool addressDetails)
    {
        State2 = OperationState.downloading;
        StringBuilder url = new StringBuilder("https://nominatim.openstreetmap.org/reverse?format=xml&lat=");
        url.Append(location.y.ToString(MapGeometry.InvariantNumberFormat)).Append("&lon=").Append(location.x.ToString(MapGeometry.InvariantNumberFormat));
        if (addressDetails)
        {
            url.Append("&addressdetails=1");
        }
        if (!string.IsNullOrEmpty(language))
        {
            url.Append("&accept-language=").Append(language);
        }
        Response = new DownloadRequest(url);
        Response.OnCompleted += Complete;
    }
    public static LoadOperation LookupAtCenter(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    public static LoadOperation LookupAtTile(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    public static LoadOperation SearchByQuery(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
    public static LoadOperation SearchByFilter(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
    public static LoadOperation SearchByBounds(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
    public static LoadOperation SearchByTag(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
    public static LoadOperation LookupAtZoom(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    public static LoadOperation LookupAtOrigin(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    /// <summary>
    /// Detects the reply shape from the root name. A root named reversegeocode selects //result
    /// nodes, and any other root selects //place nodes. The isReverse flag is then passed to each
    /// PlaceResult and decides where address details are read from.
    /// </summary>
    public static PlaceResult[] ParseReverseResults(string response) { try { XmlElementWrapper root = XmlElementWrapper.ParseXmlLogged(response); bool isReverse = root.ElementName == "reversegeocode"; ElementCollection nodes = root.FindNodes(isReverse ? "//result" : "//place", null);
            // A reply with no matching nodes gives null rather than an empty array, so callers
            // must test for null.
            if (nodes.Count == 0)
                return null;
            List<PlaceResult> results = new List<PlaceResult>();
            foreach (XmlElementWrapper node in nodes)
            {
                PlaceResult result = new PlaceResult(node, isReverse);
                // In a reverse reply the address parts sit directly under the root, so every
                // result reads root["addressparts"]. In a search reply each place node carries its
                // own details.
                XmlElementWrapper details = isReverse ? root["addressparts"] : node;
                // A result whose details element reports IsNotAttached is still added to the list,
                // just without the keyed address texts.
                if (!details.IsNotAttached)
                    result.AddVisibleKeyedTextsDirect(details);
                results.Add(result);
            }
            return results.ToArray();
        }
        catch (Exception exception) { UnityEngine.Debug.Log("Can not get a result.\n" + exception.Message + "\n" + exception.StackTrace); } return null; }
    public static LoadOperation LookupAtTarget(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    public static LoadOperation LookupAtPosition(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    public static LoadOperation LookupAtSpot(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    public static LoadOperation SearchByStreet(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
    public static LoadOperation SearchByCountry(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
    public static LoadOperation SearchByRegion(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
    public static LoadOperation SearchByLayer(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
    public static LoadOperation SearchByCategory(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
    public static LoadOperation SearchByRoute(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
    public static LoadOperation SearchByNearby(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
    /// <summary>
    /// Like every lookup factory, this one sends only the point and the two options; nothing
    /// implied by the method name reaches the URL.
    /// </summary>
    public static LoadOperation LookupAtMarker(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    public static LoadOperation LookupAtBounds(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    public static LoadOperation LookupAtCorner(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    public static LoadOperation LookupAtEdge(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    public static LoadOperation LookupAtSite(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    public static LoadOperation LookupAtPin(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    public static LoadOperation LookupAtPlace(Vector2 location, string language = "en", bool addressDetails = true)
    { return new GeocodeRequest(location, language, addressDetails); }
    /// <summary>
    /// SearchByName, SearchByCode and SearchByKeyword each build the same request as every other
    /// Search* factory for the same arguments.
    /// </summary>
    public static LoadOperation SearchByName(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
    public static LoadOperation SearchByCode(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
    public static LoadOperation SearchByKeyword(string query, string language = "en", int limit = 0, bool addressDetails = true)
    { return new GeocodeRequest(query, language, limit, addressDetails); }
}
