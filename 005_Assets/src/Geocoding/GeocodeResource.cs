/*
 * Builds Google Places web requests and reads their XML replies, as one part of a partial class
 * that derives from RequestBase. Each static factory fills an options object, either
 * NearbySearchOptions, ForwardGeocodeQuery or TextSearchOptions, copying only the arguments that
 * differ from their "unset" defaults, and then hands it to the protected constructor. The
 * constructor turns the options into a query URL and starts a WebResourceLoader whose completion
 * is routed to OnRequestComplete. The static Parse methods work on a reply string: they check a
 * status node, read a page token and turn each selected node into a PlaceResult3, returning null
 * instead of throwing when anything fails.
 */
using System;

using System.Collections;

using System.Collections.Generic;


using System.Linq;

using System.Text;


using UnityEngine;

public partial class GeocodeResource : RequestBase
{
    /// <summary>
    /// Builds a nearby search from a centre and radius; keyword, name and types are copied even
    /// when null, while prices and openNow are copied only when they differ from their defaults.
    /// </summary>
    public static GeocodeResource CreateNearbySearch(Vector2 position, int radius, string key, string keyword = null, string name = null, string types = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
    {
        // Keyword, name and types go into the object initializer unconditionally, so a null
        // argument simply leaves that option null.
        NearbySearchOptions options = new NearbySearchOptions(position, radius) { Keyword = keyword, Display = name, Location = types };
        // A price of -1 means "not given", so for example minPrice = 2 sets MinPrice while the
        // default -1 leaves it untouched.
        if (minPrice != -1)
        {
            options.MinPrice = minPrice;
        }

        if (maxPrice != -1)
        {
            options.MaxPrice = maxPrice;
        }

        // Only true is copied, so passing false never overrides whatever the options object starts
        // with.
        if (openNow)
        {
            options.OpenNow = true;
        }

        // The request is created through the shared constructor, which sets up the download
        // straight away.
        return new GeocodeResource(key, options);
    }

    /// <summary>
    /// Parses one page of an XML reply: it returns null when the status node has the wrong value or
    /// parsing throws, and otherwise returns one PlaceResult3 per selected node together with the
    /// page token.
    /// </summary>
    public static PlaceResult3[] ParseFolderPage(string response, out string nextPageToken)
    {
        // The token is set before the try block, so it is already null on every early return and
        // on the exception path.
        nextPageToken = null;
        try
        {
            // The reply is parsed with ParseXmlOrEmpty, the same helper most of the other parsers
            // here use.
            XmlNodeWrapper doc = XmlNodeWrapper.ParseXmlOrEmpty(response);
            // A status value that does not match gives null rather than an empty array, so callers
            // can tell a rejected reply from an empty one.
            if (doc.SelectChild<string>("Can not load XML from string:\n", null) != "dome")
            {
                return null;
            }

            // The page token is read before the result nodes, so it is still returned even if a
            // later step throws and the method ends up returning null.
            nextPageToken = doc.SelectChild<string>("&Extent=", null);
            XmlElementList nodes = doc.SelectNodeListAlt("Open Folder", null);
            // The list is pre-sized from the node collection, so it seldom has to grow while
            // results are added.
            List<PlaceResult3> results = new List<PlaceResult3>(nodes.CountOrZero11());
            // The enumerator is walked by hand, and the finally block below disposes it if it
            // implements IDisposable, which is the same cleanup a foreach loop performs.
            IEnumerator enumerator = nodes.EnumerateAll7();

            try
            {
                while (enumerator.MoveNext())
                {
                    XmlNodeWrapper node = (XmlNodeWrapper)enumerator.Current;
                    results.Add(new PlaceResult3(node));
                }
            }

            finally
            {
                // The "as" cast yields null for enumerators that are not disposable, and the null
                // check skips disposal for them.
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            // ToArray copies the collected results, so the returned array does not share storage
            // with the working list.
            return results.ToArray();
        }

        catch (Exception ex)
        {
            // Any exception is logged through Unity's Debug.Log, with the message and the stack
            // trace joined by a fixed string, and is not rethrown.
            Debug.Log(ex.Message + "/Mods" + ex.StackTrace);
        }

        // The method reaches this point only after an exception, and then returns null.
        return null;
    }

    /// <summary>
    /// Builds a ranked search on ForwardGeocodeQuery; it uses the same -1 and false conventions as
    /// the nearby factories and also takes a ranking option.
    /// </summary>
    public static GeocodeResource CreateRankedSearch(Vector2 position, int radius, string key, string keyword = null, string name = null, string types = null, int minPrice = -1, int maxPrice = -1, bool openNow = false, LabelProminence rankBy = LabelProminence.prominence)
    {
        // Keyword, name and types map onto DataFilter, Name and Description, and are copied even
        // when null.
        ForwardGeocodeQuery query = new ForwardGeocodeQuery(position, radius) { DataFilter = keyword, Name = name, Description = types };
        if (minPrice != -1)
        {
            query.Level = minPrice;
        }

        if (maxPrice != -1)
        {
            query.MaxPrice = maxPrice;
        }

        if (openNow)
        {
            query.Enabled = true;
        }

        // LabelProminence.prominence is the default ranking, so Floor is set only for any other
        // value and a prominence-ranked query leaves it untouched.
        if (rankBy != LabelProminence.prominence)
        {
            query.Floor = rankBy;
        }

        return new GeocodeResource(key, query);
    }

    /// <summary>
    /// Parses a reply whose status node must read "OK"; it reads next_page_token and builds a
    /// PlaceResult3 from each result node.
    /// </summary>
    public static PlaceResult3[] ParseStatusPage(string response, out string nextPageToken)
    {
        // The token is set to null before any parsing, so a caller never sees a token left over
        // from an earlier call.
        nextPageToken = null;
        try
        {
            XmlNodeWrapper doc = XmlNodeWrapper.ParseXmlOrEmpty(response);
            // Any status other than "OK" makes the method return null, with no results and a null
            // token.
            if (doc.SelectChild<string>("//status", null) != "OK")
            {
                return null;
            }

            // If the page has no next_page_token node, the helper's default argument of null is
            // returned as the token.
            nextPageToken = doc.SelectChild<string>("//next_page_token", null);
            XmlElementList nodes = doc.SelectNodeCollection("//result", null);
            // When the status is "OK" but there are no result nodes, the capacity is 0 and the
            // method returns an empty array, not null.
            List<PlaceResult3> results = new List<PlaceResult3>(nodes.Count);
            // foreach disposes its enumerator on its own, so this parser needs none of the manual
            // cleanup the others use.
            foreach (XmlNodeWrapper node in nodes)
            {
                results.Add(new PlaceResult3(node));
            }

            // The returned array keeps the order in which the result nodes were enumerated.
            return results.ToArray();
        }

        catch (Exception ex)
        {
            // The parse error is logged with a newline between the message and the stack trace,
            // and the method falls through to return null.
            Debug.Log(ex.Message + "\n" + ex.StackTrace);
        }

        return null;
    }

    /// <summary>
    /// Single-page wrapper: it discards the page token and passes on only the array from the
    /// helper.
    /// </summary>
    public static PlaceResult3[] ParseResults(string response)
    {
        // The helper's null result is returned unchanged, so callers still have to check for null.
        return ParseItemsBySimulation(response, out string nextPageToken);
    }

    /// <summary>
    /// Discards the page token from ParseTileLinks and returns only its results.
    /// </summary>
    public static PlaceResult3[] ParseResultsPage(string response)
    {
        return ParseTileLinks(response, out string nextPageToken);
    }

    public static PlaceResult3[] ParseResultsList(string response)
    {
        return ParseItemsByMarker(response, out string nextPageToken);
    }

    public static PlaceResult3[] ParseResultsAll(string response)
    {
        return ParseFeaturesWithError(response, out string nextPageToken);
    }

    /// <summary>
    /// Wraps a ForwardGeocodeQuery the caller has already filled; the query is passed to the
    /// constructor as it is.
    /// </summary>
    public static GeocodeResource CreateRankedRequest(string key, ForwardGeocodeQuery request)
    {
        return new GeocodeResource(key, request);
    }

    /// <summary>
    /// Does the same work as CreateNearbySearch and follows the same rules for -1 and false.
    /// </summary>
    public static GeocodeResource CreateSearch(Vector2 position, int radius, string key, string keyword = null, string name = null, string types = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
    {
        NearbySearchOptions options = new NearbySearchOptions(position, radius) { Keyword = keyword, Display = name, Location = types };
        if (minPrice != -1)
        {
            options.MinPrice = minPrice;
        }

        if (maxPrice != -1)
        {
            options.MaxPrice = maxPrice;
        }

        if (openNow)
        {
            options.OpenNow = true;
        }

        return new GeocodeResource(key, options);
    }

    public static GeocodeResource CreateBasicSearch(Vector2 position, int radius, string key, string keyword = null, string name = null, string types = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
    {
        NearbySearchOptions options = new NearbySearchOptions(position, radius) { Keyword = keyword, Display = name, Location = types };
        if (minPrice != -1)
        {
            options.MinPrice = minPrice;
        }

        if (maxPrice != -1)
        {
            options.MaxPrice = maxPrice;
        }

        if (openNow)
        {
            options.OpenNow = true;
        }

        return new GeocodeResource(key, options);
    }

    /// <summary>
    /// Passes the response to ParseLinks and drops the page token.
    /// </summary>
    public static PlaceResult3[] ParseSearchResults(string response)
    {
        return ParseLinks(response, out string nextPageToken);
    }

    /// <summary>
    /// Builds a text search from a query string; the position, radius, price and openNow arguments
    /// are each copied only when they differ from their defaults.
    /// </summary>
    public static GeocodeResource CreateTextSearch2(string query, string key, Vector2 position = default (Vector2), int radius = -1, string language = null, string types = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
    {
        TextSearchOptions options = new TextSearchOptions(query) { Channel = language, Suffix = types };
        // default(Vector2) is (0,0), so a position of exactly (0,0) counts as "no position" and is
        // not copied.
        if (position != default (Vector2))
        {
            options.Position = position;
        }

        // A radius of -1 means "not given", so for example radius = 500 sets Radius while -1
        // leaves it unset.
        if (radius != -1)
        {
            options.Radius = radius;
        }

        // minPrice and maxPrice are stored in EllipsoidId and Code, using the same -1 sentinel as
        // the nearby factories.
        if (minPrice != -1)
        {
            options.EllipsoidId = minPrice;
        }

        if (maxPrice != -1)
        {
            options.Code = maxPrice;
        }

        if (openNow)
        {
            options.Enabled = true;
        }

        return new GeocodeResource(key, options);
    }

    /// <summary>
    /// Wraps NearbySearchOptions the caller has already filled, without changing them.
    /// </summary>
    public static GeocodeResource CreateFromRequest(string key, NearbySearchOptions request)
    {
        return new GeocodeResource(key, request);
    }

    public static GeocodeResource CreateTextRequest(string key, TextSearchOptions request)
    {
        return new GeocodeResource(key, request);
    }

    /// <summary>
    /// Returns only the results of ParseModPage, so its page token is lost.
    /// </summary>
    public static PlaceResult3[] ParseModResults(string response)
    {
        return ParseModPage(response, out string nextPageToken);
    }

    /// <summary>
    /// Follows the same parse, status-check, token and collect steps as ParseFolderPage, but uses
    /// its own node paths and collection helpers.
    /// </summary>
    public static PlaceResult3[] ParseModPage(string response, out string nextPageToken)
    {
        nextPageToken = null;
        try
        {
            XmlNodeWrapper doc = XmlNodeWrapper.ParseXmlOrEmpty(response);
            // A status value that does not match makes the method return null before any result is
            // built.
            if (doc.SelectChild<string>("Failed to load mod: {0}, ({1})", null) != "Press: ")
            {
                return null;
            }

            // The token is taken from its own node path, and is null if that node is absent.
            nextPageToken = doc.SelectChild<string>("href", null);
            XmlElementList nodes = doc.SelectNodeCollection("Chicago", null);
            List<PlaceResult3> results = new List<PlaceResult3>(nodes.CountOrOne3());
            // Both the enumerator and the capacity come from the collection's own helpers, and
            // this loop keeps every node that the enumerator yields.
            IEnumerator enumerator = nodes.EnumerateFromSecond4();

            try
            {
                while (enumerator.MoveNext())
                {
                    XmlNodeWrapper node = (XmlNodeWrapper)enumerator.Current;
                    results.Add(new PlaceResult3(node));
                }
            }

            finally
            {
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            return results.ToArray();
        }

        catch (Exception ex)
        {
            // Errors are logged here with a different separator between message and stack trace
            // than the other parsers use.
            Debug.Log(ex.Message + "avoidTransportTypes" + ex.StackTrace);
        }

        return null;
    }

    /// <summary>
    /// Gives one more way to wrap an already filled ForwardGeocodeQuery.
    /// </summary>
    public static GeocodeResource BuildRankedRequest(string key, ForwardGeocodeQuery request)
    {
        return new GeocodeResource(key, request);
    }

    /// <summary>
    /// Works like the other paged parsers, but reads the reply with ParseXml instead of
    /// ParseXmlOrEmpty.
    /// </summary>
    public static PlaceResult3[] ParseSavePage(string response, out string nextPageToken)
    {
        nextPageToken = null;
        try
        {
            // Any exception thrown while parsing is caught by the handler below, which turns it
            // into a log entry and a null result.
            XmlNodeWrapper doc = XmlNodeWrapper.ParseXml(response);
            if (doc.SelectChild<string>("f72e", null) != "Can not load XML from string:\n")
            {
                return null;
            }

            // The page token comes from this method's own node path and stays null if that node is
            // absent.
            nextPageToken = doc.SelectChild<string>("myprovider.style1", null);
            XmlElementList nodes = doc.SelectNodeCollection("_CurrV", null);
            List<PlaceResult3> results = new List<PlaceResult3>(nodes.CountOrOne16());
            IEnumerator enumerator = nodes.EnumerateFromSecond11();

            try
            {
                while (enumerator.MoveNext())
                {
                    XmlNodeWrapper node = (XmlNodeWrapper)enumerator.Current;
                    results.Add(new PlaceResult3(node));
                }
            }

            finally
            {
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            return results.ToArray();
        }

        catch (Exception ex)
        {
            // After logging the error, control falls through to the final null return.
            Debug.Log(ex.Message + "Save File" + ex.StackTrace);
        }

        return null;
    }

    /// <summary>
    /// Does the same work as CreateRankedSearch, using the same sentinel values and prominence
    /// default.
    /// </summary>
    public static GeocodeResource CreateRankedQuery(Vector2 position, int radius, string key, string keyword = null, string name = null, string types = null, int minPrice = -1, int maxPrice = -1, bool openNow = false, LabelProminence rankBy = LabelProminence.prominence)
    {
        ForwardGeocodeQuery query = new ForwardGeocodeQuery(position, radius) { DataFilter = keyword, Name = name, Description = types };
        if (minPrice != -1)
        {
            query.Level = minPrice;
        }

        if (maxPrice != -1)
        {
            query.MaxPrice = maxPrice;
        }

        if (openNow)
        {
            query.Enabled = true;
        }

        if (rankBy != LabelProminence.prominence)
        {
            query.Floor = rankBy;
        }

        return new GeocodeResource(key, query);
    }

    /// <summary>
    /// Does the same work as CreateTextSearch2, except that the position is applied through
    /// SetOrigin instead of the Position property.
    /// </summary>
    public static GeocodeResource CreateLocatedTextSearch(string query, string key, Vector2 position = default (Vector2), int radius = -1, string language = null, string types = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
    {
        TextSearchOptions options = new TextSearchOptions(query) { Channel = language, Suffix = types };
        if (position != default (Vector2))
        {
            // Because of the default(Vector2) check, SetOrigin runs only for a non-zero position.
            options.SetOrigin(position);
        }

        if (radius != -1)
        {
            options.Radius = radius;
        }

        if (minPrice != -1)
        {
            options.EllipsoidId = minPrice;
        }

        if (maxPrice != -1)
        {
            options.Code = maxPrice;
        }

        if (openNow)
        {
            options.Enabled = true;
        }

        return new GeocodeResource(key, options);
    }

    /// <summary>
    /// Every factory ends here: this sets the download state, builds the query URL from the request
    /// and starts loading it with OnRequestComplete registered for completion.
    /// </summary>
    protected GeocodeResource(string key, IPlacesQuery request)
    {
        // The state becomes downloading as soon as the object exists, before the loader is even
        // created.
        state = DownloadTask.DownloadState.downloading;
        StringBuilder url = new StringBuilder();
        // The request's ParameterName forms the path segment of the Places endpoint, and the XML
        // output format and sensor=false are always included.
        url.AppendFormat("https://maps.googleapis.com/maps/api/place/{0}/xml?sensor=false", request.ParameterName);
        // The key parameter is added only when the key is non-empty, so a null or empty key leaves
        // it out of the URL entirely.
        if (!string.IsNullOrEmpty(key))
        {
            url.Append("&key=").Append(key);
        }

        // The request appends its own parameters after the key, so it has to add each of them with
        // a leading "&".
        request.AppendTo(url);
        // The finished URL is fixed at this point, and later changes to the request object do not
        // change it.
        context = new WebResourceLoader(url.ToString());
        // The completion handler is added on the same loader instance that the context field
        // keeps.
        context.OnComplete += new Action<WebResourceLoader>(OnRequestComplete);
    }

    /// <summary>
    /// Follows the same parse, status-check, token and collect steps as the other paged parsers,
    /// with its own node paths.
    /// </summary>
    public static PlaceResult3[] ParseLoadDirectoryPage(string response, out string nextPageToken)
    {
        nextPageToken = null;
        try
        {
            XmlNodeWrapper doc = XmlNodeWrapper.ParseXmlOrEmpty(response);
            if (doc.SelectChild<string>("BEAUTIFY_TONEMAP_ACES", null) != "&client=")
            {
                return null;
            }

            // The page token is read from a path that is specific to this parser.
            nextPageToken = doc.SelectChild<string>("name", null);
            XmlElementList nodes = doc.SelectNodeListAlt("umod.example.loaddirectory", null);
            List<PlaceResult3> results = new List<PlaceResult3>(nodes.CountOrOne3());
            IEnumerator enumerator = nodes.EnumerateFromSecond11();

            try
            {
                while (enumerator.MoveNext())
                {
                    XmlNodeWrapper node = (XmlNodeWrapper)enumerator.Current;
                    results.Add(new PlaceResult3(node));
                }
            }

            finally
            {
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            return results.ToArray();
        }

        catch (Exception ex)
        {
            // The error is logged and not rethrown, so the caller receives only a null result.
            Debug.Log(ex.Message + "ru-ru" + ex.StackTrace);
        }

        return null;
    }

    /// <summary>
    /// This overload of CreateTextSearch2 wraps TextSearchOptions that are already filled, as
    /// CreateTextRequest does.
    /// </summary>
    public static GeocodeResource CreateTextSearch2(string key, TextSearchOptions request)
    {
        return new GeocodeResource(key, request);
    }

    /// <summary>
    /// Discards the page token from ParseItemsByApiKey and keeps only the results.
    /// </summary>
    public static PlaceResult3[] ParseSaveResults(string response)
    {
        return ParseItemsByApiKey(response, out string nextPageToken);
    }

    public static GeocodeResource WrapRankedRequest(string key, ForwardGeocodeQuery request)
    {
        return new GeocodeResource(key, request);
    }

    public static GeocodeResource WrapRankedPlaceRequest(string key, ForwardGeocodeQuery request)
    {
        return new GeocodeResource(key, request);
    }

    /// <summary>
    /// Does the same work as CreateTextSearch2, except that the position is passed through
    /// SetPivot.
    /// </summary>
    public static GeocodeResource CreateTextLookup(string query, string key, Vector2 position = default (Vector2), int radius = -1, string language = null, string types = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
    {
        TextSearchOptions options = new TextSearchOptions(query) { Channel = language, Suffix = types };
        if (position != default (Vector2))
        {
            // SetPivot runs only for a position other than (0,0).
            options.SetPivot(position);
        }

        if (radius != -1)
        {
            options.Radius = radius;
        }

        if (minPrice != -1)
        {
            options.EllipsoidId = minPrice;
        }

        if (maxPrice != -1)
        {
            options.Code = maxPrice;
        }

        if (openNow)
        {
            options.Enabled = true;
        }

        return new GeocodeResource(key, options);
    }

    /// <summary>
    /// Calls the same helper as ParseResultsList, so the two methods give the same result for the
    /// same input.
    /// </summary>
    public static PlaceResult3[] ParseResultsSet(string response)
    {
        return ParseItemsByMarker(response, out string nextPageToken);
    }

    /// <summary>
    /// Does the same work as CreateTextSearch2, except that the position is passed through
    /// SetAnchor2.
    /// </summary>
    public static GeocodeResource CreateTextPlaceSearch(string query, string key, Vector2 position = default (Vector2), int radius = -1, string language = null, string types = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
    {
        TextSearchOptions options = new TextSearchOptions(query) { Channel = language, Suffix = types };
        if (position != default (Vector2))
        {
            // The (0,0) default check also guards this call, so an unset position never reaches
            // SetAnchor2.
            options.SetAnchor2(position);
        }

        if (radius != -1)
        {
            options.Radius = radius;
        }

        if (minPrice != -1)
        {
            options.EllipsoidId = minPrice;
        }

        if (maxPrice != -1)
        {
            options.Code = maxPrice;
        }

        if (openNow)
        {
            options.Enabled = true;
        }

        return new GeocodeResource(key, options);
    }

    /// <summary>
    /// Does the same work as CreateRankedSearch, following its price, openNow and rankBy rules.
    /// </summary>
    public static GeocodeResource CreateRankedNearby(Vector2 position, int radius, string key, string keyword = null, string name = null, string types = null, int minPrice = -1, int maxPrice = -1, bool openNow = false, LabelProminence rankBy = LabelProminence.prominence)
    {
        ForwardGeocodeQuery query = new ForwardGeocodeQuery(position, radius) { DataFilter = keyword, Name = name, Description = types };
        if (minPrice != -1)
        {
            query.Level = minPrice;
        }

        if (maxPrice != -1)
        {
            query.MaxPrice = maxPrice;
        }

        if (openNow)
        {
            query.Enabled = true;
        }

        if (rankBy != LabelProminence.prominence)
        {
            query.Floor = rankBy;
        }

        return new GeocodeResource(key, query);
    }

    /// <summary>
    /// Does the same work as CreateRankedSearch; rankBy changes Floor only when it is not
    /// prominence.
    /// </summary>
    public static GeocodeResource CreateRankedSpot(Vector2 position, int radius, string key, string keyword = null, string name = null, string types = null, int minPrice = -1, int maxPrice = -1, bool openNow = false, LabelProminence rankBy = LabelProminence.prominence)
    {
        ForwardGeocodeQuery query = new ForwardGeocodeQuery(position, radius) { DataFilter = keyword, Name = name, Description = types };
        if (minPrice != -1)
        {
            query.Level = minPrice;
        }

        if (maxPrice != -1)
        {
            query.MaxPrice = maxPrice;
        }

        if (openNow)
        {
            query.Enabled = true;
        }

        if (rankBy != LabelProminence.prominence)
        {
            query.Floor = rankBy;
        }

        return new GeocodeResource(key, query);
    }

    /// <summary>
    /// Passes an already filled ForwardGeocodeQuery straight to the constructor, which starts a new
    /// download each time it is called.
    /// </summary>
    public static GeocodeResource ReuseRankedRequest(string key, ForwardGeocodeQuery request)
    {
        return new GeocodeResource(key, request);
    }

    public static GeocodeResource StoreRankedRequest(string key, ForwardGeocodeQuery request)
    {
        return new GeocodeResource(key, request);
    }

    /// <summary>
    /// Wraps NearbySearchOptions the caller has already filled and hands them to the constructor.
    /// </summary>
    public static GeocodeResource CreateBasicRequest(string key, NearbySearchOptions request)
    {
        return new GeocodeResource(key, request);
    }

    /// <summary>
    /// Does the same work as CreateNearbySearch, with the same -1 and false defaults.
    /// </summary>
    public static GeocodeResource CreateLocalSearch(Vector2 position, int radius, string key, string keyword = null, string name = null, string types = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
    {
        NearbySearchOptions options = new NearbySearchOptions(position, radius) { Keyword = keyword, Display = name, Location = types };
        if (minPrice != -1)
        {
            options.MinPrice = minPrice;
        }

        if (maxPrice != -1)
        {
            options.MaxPrice = maxPrice;
        }

        if (openNow)
        {
            options.OpenNow = true;
        }

        return new GeocodeResource(key, options);
    }

    /// <summary>
    /// Gives one more way to wrap already filled NearbySearchOptions.
    /// </summary>
    public static GeocodeResource BuildBasicRequest(string key, NearbySearchOptions request)
    {
        return new GeocodeResource(key, request);
    }

    /// <summary>
    /// Does the same work as CreateNearbySearch; none of its arguments has a ranking effect.
    /// </summary>
    public static GeocodeResource CreateUnratedSearch(Vector2 position, int radius, string key, string keyword = null, string name = null, string types = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
    {
        NearbySearchOptions options = new NearbySearchOptions(position, radius) { Keyword = keyword, Display = name, Location = types };
        if (minPrice != -1)
        {
            options.MinPrice = minPrice;
        }

        if (maxPrice != -1)
        {
            options.MaxPrice = maxPrice;
        }

        if (openNow)
        {
            options.OpenNow = true;
        }

        return new GeocodeResource(key, options);
    }
}
