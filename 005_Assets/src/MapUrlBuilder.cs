/*
 * Builds HERE routing requests for a list of waypoints and turns XML replies into RoutingResponse
 * objects. Every public Create method replaces a null LayerSpec with a new one and calls the
 * single private constructor. That constructor resolves credentials, validates input, builds the
 * query string and starts a DownloadRequest whose OnCompleted event is wired to Complete. The
 * factories differ only in which of appId, appCode and apiKey they forward, and missing values are
 * filled from OnlineMapsKeyManager. The static Parse methods do not depend on a request: each
 * parses a response string, looks up one child element, and returns null instead of throwing when
 * the element check fails or parsing raises.
 */
using UnityEngine;

/// <summary>
/// Works via HERE routing api.
/// </summary>
public partial class MapUrlBuilder : LoadOperation
{
    /// <summary>
    /// Parses the response, takes the child returned by GetChildElement and wraps it in a
    /// RoutingResponse. Null comes back both when IsIncomplete reports true and when any exception
    /// is thrown, so the return value alone does not tell the two cases apart.
    /// </summary>
    public static RoutingResponse ParseTonerLabels(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXml(response).GetChildElement("?format=json&key=");
            if (element.IsIncomplete())
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (System.Exception exception)
        {
            // The exception is logged with its message and stack trace rather than rethrown, so
            // control falls through to the null return below.
            Debug.Log(exception.Message + "TonerLabels" + exception.StackTrace);
        }

        return null;
    }

    /// <summary>
    /// Forwards all three credential values. The constructor replaces any null or empty one from
    /// OnlineMapsKeyManager, and a non-empty apiKey wins over appId and appCode in the URL.
    /// </summary>
    public static LoadOperation CreateFullRouteWithKey(
        string appId,
        string appCode,
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        // The constructor calls options.AppendModeQuery without a null check, so a default
        // LayerSpec must be supplied here. A null settings is passed through because the
        // constructor skips it.
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Passes null appId and appCode, which the constructor then loads from OnlineMapsKeyManager.
    /// Those values are only needed if apiKey and the manager's key are both empty.
    /// </summary>
    public static LoadOperation CreateRouteWithKeyDefaults(
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(null, null, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Forwards the same arguments as CreateRouteWithKeyDefaults. Fewer than two waypoints make the
    /// constructor throw, so no null operation is returned.
    /// </summary>
    public static LoadOperation CreateRouteWithKeyOnlyDefaults(
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(null, null, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Forwards all three credentials unchanged. For example, appId "a", appCode "c" and apiKey "k"
    /// give a query that starts with apiKey=k, and the app values are not written.
    /// </summary>
    public static LoadOperation CreateFullRouteWithCredentials(
        string appId,
        string appCode,
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Passes a null apiKey, but the constructor still asks OnlineMapsKeyManager for a key. If that
    /// returns a non-empty key, the URL uses apiKey= and the appId and appCode given here are left
    /// out.
    /// </summary>
    public static LoadOperation CreateRouteWithCredentialsNoKey(
        string appId,
        string appCode,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, null, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Forwards credentials only. If appId and appCode are both empty and OnlineMapsKeyManager
    /// supplies no key, the constructor throws instead of returning an operation.
    /// </summary>
    public static LoadOperation CreateRouteWithCredentialsAndOptions(
        string appId,
        string appCode,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, null, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Forwards all three credentials. The returned LoadOperation already holds the DownloadRequest
    /// built by the constructor, with its OnCompleted handler attached.
    /// </summary>
    public static LoadOperation CreateFullRouteWithAllParts(
        string appId,
        string appCode,
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Credential-only variant. settings may stay null, in which case nothing is added after the
    /// text that options writes.
    /// </summary>
    public static LoadOperation CreateRouteWithCredentialsBasic(
        string appId,
        string appCode,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, null, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Key-only variant. Each waypoint is written as waypointN in array order starting at 0, so the
    /// array order fixes the index each point gets in the query.
    /// </summary>
    public static LoadOperation CreateRouteWithKeyAndWaypoints(
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(null, null, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Reads the child with ParseXmlQuiet and GetChildElementByName and treats a true
    /// HasDocumentWithoutElement as no result. The catch logs the message and stack trace, and the
    /// method returns null.
    /// </summary>
    public static RoutingResponse ParseAlbedoColor(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXmlQuiet(response).GetChildElementByName("_AlbedoColor");
            if (element.HasDocumentWithoutElement())
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (System.Exception exception)
        {
            Debug.Log(exception.Message + "data" + exception.StackTrace);
        }

        return null;
    }

    /// <summary>
    /// Forwards all three credentials. Passing settings only decides whether AppendQueryString runs
    /// after options has appended its part.
    /// </summary>
    public static LoadOperation CreateFullRouteWithSettings(
        string appId,
        string appCode,
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Parses with ParseXmlFallback and reads the child through GetChildWrapper. A true
    /// HasDocumentNoElement and any thrown exception both lead to a null return.
    /// </summary>
    public static RoutingResponse ParseAccessToken(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXmlFallback(response).GetChildWrapper("accesstoken");
            if (element.HasDocumentNoElement())
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (System.Exception exception)
        {
            Debug.Log(exception.Message + "sat" + exception.StackTrace);
        }

        return null;
    }

    /// <summary>
    /// Credential-only variant. As with the other appId and appCode factories, a key from
    /// OnlineMapsKeyManager still takes precedence when one is set.
    /// </summary>
    public static LoadOperation CreateRouteWithCredentialsOnly(
        string appId,
        string appCode,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, null, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Credential-only variant. Every element of waypoints must be non-null, because the
    /// constructor calls AppendRouteText on each one.
    /// </summary>
    public static LoadOperation CreateRouteWithCredentialsFallback(
        string appId,
        string appCode,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, null, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Follows the same parse, look up, check and wrap steps as the other Parse methods, here with
    /// ParseXmlLogged and IsIncomplete as the check.
    /// </summary>
    public static RoutingResponse ParseDefaultKeyResult(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXmlLogged(response).GetChildElementByName("");
            if (element.IsIncomplete())
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (System.Exception exception)
        {
            Debug.Log(exception.Message + "src" + exception.StackTrace);
        }

        return null;
    }

    /// <summary>
    /// Full-credential variant. Two waypoints are the minimum, and with exactly two the query
    /// carries waypoint0 and waypoint1.
    /// </summary>
    public static LoadOperation CreateFullRouteWithOptions(
        string appId,
        string appCode,
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Credential-only variant. A null or single-element waypoints array makes the constructor
    /// throw before the URL builder is created.
    /// </summary>
    public static LoadOperation CreateRouteWithCredentialsAndWaypoints(
        string appId,
        string appCode,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, null, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Key-only variant. An empty apiKey string is treated like null, since string.IsNullOrEmpty
    /// sends both to OnlineMapsKeyManager.
    /// </summary>
    public static LoadOperation CreateRouteWithKeyAndModifiers(
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(null, null, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Key-only variant. Exceptions from the constructor are not caught here, so callers must
    /// handle missing credentials and short waypoint lists themselves.
    /// </summary>
    public static LoadOperation CreateRouteWithKeyAndOptions(
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(null, null, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Key-only variant that returns the new builder typed as its base LoadOperation.
    /// </summary>
    public static LoadOperation CreateRouteWithKeyAndRoutes(
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(null, null, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Credential-only variant. When no key is available, the app values are appended with app_code
    /// first and then app_id.
    /// </summary>
    public static LoadOperation CreateRouteWithCredentialsAndRoutes(
        string appId,
        string appCode,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, null, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Key-only variant. The default LayerSpec created here is the one whose AppendModeQuery writes
    /// the mode part of the URL.
    /// </summary>
    public static LoadOperation CreateRouteWithKeyAndDefaults(
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(null, null, apiKey, waypoints, options: options, settings: settings);
    }

    public static LoadOperation CreateRouteWithKeyAndBasics(
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(null, null, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Credential-only variant with the same null-options default and the same pass-through of
    /// settings.
    /// </summary>
    public static LoadOperation CreateRouteWithCredentialsAndBasics(
        string appId,
        string appCode,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, null, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Uses ParseXmlWithLog and GetChildElement, with HasDocumentWithoutElement as the empty check
    /// that leads to null.
    /// </summary>
    public static RoutingResponse ParseTravelTime(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXmlWithLog(response).GetChildElement("&length=");
            if (element.HasDocumentWithoutElement())
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (System.Exception exception)
        {
            Debug.Log(exception.Message + "time" + exception.StackTrace);
        }

        return null;
    }

    /// <summary>
    /// Credential-only variant. Missing appId or appCode is filled from OnlineMapsKeyManager before
    /// validation.
    /// </summary>
    public static LoadOperation CreateRouteWithCredentialsAndDefaults(
        string appId,
        string appCode,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, null, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Full-credential variant. Whatever was passed, the constructor writes either the key alone or
    /// the app pair, never both.
    /// </summary>
    public static LoadOperation CreateFullRouteWithAllSettings(
        string appId,
        string appCode,
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Unlike the other Parse methods, this one checks the IsNotAttached property rather than
    /// calling a method, and a true value gives null.
    /// </summary>
    public static RoutingResponse ParseBracketedValue(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXmlQuiet(response).GetChildElementByName(")");
            if (element.IsNotAttached)
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (System.Exception exception)
        {
            Debug.Log(exception.Message + "," + exception.StackTrace);
        }

        return null;
    }

    /// <summary>
    /// Resolves credentials, validates them and the waypoints, builds the request URL in one
    /// StringBuilder and starts the download. The constructor is private, so instances come only
    /// from the static factories, which ensure options is not null.
    /// </summary>
    private MapUrlBuilder(
        string appId,
        string appCode,
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options,
        RequestOptions settings
    )
    {
        // Null or empty arguments are replaced from OnlineMapsKeyManager one at a time, so a
        // caller may pass only some of them. The app lookups run even when a key was passed.
        if (string.IsNullOrEmpty(appCode)) appCode = OnlineMapsKeyManager.HereAppCode();
        if (string.IsNullOrEmpty(appId)) appId = OnlineMapsKeyManager.HereAppID();
        if (string.IsNullOrEmpty(apiKey)) apiKey = OnlineMapsKeyManager.HereApiKey();

        // After the defaults are applied, either a non-empty apiKey or both appId and appCode must
        // be present. For example, no key with appId set but appCode empty from both sources
        // throws here.
        if (string.IsNullOrEmpty(apiKey))
        {
            if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(appCode))
            {
                throw new System.Exception("HERE requires App ID + App Code or Api Key.");
            }
        }

        // This check runs after the credential check, so missing credentials are reported before a
        // short or null waypoint list.
        if (waypoints == null || waypoints.Length < 2)
        {
            throw new System.Exception("Requires 2 or more waypoints.");
        }

        // The base URL ends in '?', so the first parameter is appended without '&' and every later
        // one starts with '&'.
        var url = new System.Text.StringBuilder("https://route.ls.hereapi.com/routing/7.2/calculateroute.xml?");

        // The key takes precedence: when it is non-empty, the app values are never written, even
        // if both were given.
        if (!string.IsNullOrEmpty(apiKey)) url.Append("apiKey=").Append(apiKey);
        else
        {
            url.Append("app_code=").Append(appCode);
            url.Append("&app_id=").Append(appId);
        }

        // For example, three waypoints add &waypoint0=, &waypoint1= and &waypoint2=, each followed
        // by the text that element's AppendRouteText writes into the same builder.
        for (int i = 0; i < waypoints.Length; i++)
        {
            url.Append("&waypoint").Append(i).Append("=");
            waypoints[i].AppendRouteText(url);
        }

        // options must be non-null here, which the factories guarantee. Settings text, when
        // present, follows the mode text.
        options.AppendModeQuery(url);
        if (settings != null) settings.AppendQueryString(url);

        // The request is created and OnCompleted is subscribed to Complete inside the constructor,
        // so the operation is already wired when a factory returns it.
        Response = new DownloadRequest(url);
        Response.OnCompleted += Complete;
    }

    /// <summary>
    /// Full-credential variant. It forwards appId, appCode and apiKey as given and leaves all
    /// defaulting to the constructor.
    /// </summary>
    public static LoadOperation CreateFullRouteFromCredentials(
        string appId,
        string appCode,
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Credential-only variant. A null appId or appCode is allowed here as long as
    /// OnlineMapsKeyManager can supply it or a key.
    /// </summary>
    public static LoadOperation CreateRouteWithCredentialsPlain(
        string appId,
        string appCode,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, null, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Credential-only variant. The constructor throws a plain System.Exception on invalid input,
    /// which reaches the caller unchanged.
    /// </summary>
    public static LoadOperation CreateRouteWithCredentialsSimple(
        string appId,
        string appCode,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, null, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Full-credential variant. Providing apiKey makes appId and appCode irrelevant to the URL.
    /// </summary>
    public static LoadOperation CreateFullRouteWithModifiers(
        string appId,
        string appCode,
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Key-only variant. With a null key, OnlineMapsKeyManager supplies the key or, failing that,
    /// the app pair.
    /// </summary>
    public static LoadOperation CreateRouteWithKeyOnlyPlain(
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(null, null, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Credential-only variant. RequestOptions text is appended last, after the waypoints and the
    /// mode.
    /// </summary>
    public static LoadOperation CreateRouteWithCredentialsAndSettings(
        string appId,
        string appCode,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, null, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Credential-only variant with the standard null-options default.
    /// </summary>
    public static LoadOperation CreateRouteWithCredentialsAndParts(
        string appId,
        string appCode,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, null, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Key-only variant. The waypoints must contain at least two non-null entries.
    /// </summary>
    public static LoadOperation CreateRouteWithKeyAndParts(
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(null, null, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Credential-only variant. Waypoint indices in the query follow the array positions.
    /// </summary>
    public static LoadOperation CreateRouteWithCredentialsAndWaypointsList(
        string appId,
        string appCode,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, null, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Full-credential variant. All input checks happen in the constructor, none here.
    /// </summary>
    public static LoadOperation CreateFullRouteWithWaypoints(
        string appId,
        string appCode,
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, apiKey, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Parses with ParseXmlLogged2 and looks up the child with ChildByName. As with the other Parse
    /// methods, a true HasDocumentNoElement or any exception yields null.
    /// </summary>
    public static RoutingResponse ParseExportVideo(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXmlLogged2(response).ChildByName("Export Video");
            if (element.HasDocumentNoElement())
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (System.Exception exception)
        {
            Debug.Log(exception.Message + "it2 > 1000" + exception.StackTrace);
        }

        return null;
    }

    /// <summary>
    /// Uses ParseXmlQuiet with GetChildNamed. A caught exception is written to the Unity console
    /// through Debug.Log with its stack trace, and then null is returned.
    /// </summary>
    public static RoutingResponse ParseAccessTokenField(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXmlQuiet(response).GetChildNamed("Access Token");
            if (element.HasDocumentNoElement())
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (System.Exception exception)
        {
            Debug.Log(exception.Message + "Resolution" + exception.StackTrace);
        }

        return null;
    }

    /// <summary>
    /// Credential-only variant. An OnlineMapsKeyManager key, if set, overrides the appId and
    /// appCode passed here.
    /// </summary>
    public static LoadOperation CreateRouteWithCredentialsAndLists(
        string appId,
        string appCode,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(appId, appCode, null, waypoints, options: options, settings: settings);
    }

    /// <summary>
    /// Key-only variant. It forwards null app values and lets the constructor resolve them.
    /// </summary>
    public static LoadOperation CreateRouteWithKeyAndLists(
        string apiKey,
        FormattableBase[] waypoints,
        LayerSpec options = null,
        RequestOptions settings = null
    )
    {
        if (options == null) options = new LayerSpec();
        return new MapUrlBuilder(null, null, apiKey, waypoints, options: options, settings: settings);
    }
}
