using UnityEngine;

/// <summary>
/// The class implements a query to the Google Maps Places API Place Details methods.
/// </summary>
public class PlaceDetailsRequest : LoadOperation
{
    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest CreateFromOptions(PlaceDetailsOptions p)
    {
        // The options object is passed on without copying. The constructor may write an API key
        // into it, so reusing it for a second request keeps that key.
        return new PlaceDetailsRequest(p);
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest CreateForPlace(string key, string placeId, string language = null)
    {
        // Only key, place id and language are set. Region, session token and fields stay null and
        // are therefore left out of the URL.
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    public static ParsedValue ParsePedestrianNightValue(string response)
    {
        // Any exception from parsing or lookup is swallowed, so a failure returns null exactly
        // like a mismatch.
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlWithLog(response);
            if (xml.SelectValue<string>("Reached end of string unexpectedly") != "pedestrianNight") return null;
            return new ParsedValue(xml.GetChildByKey("S"));
        }
        catch
        {}

        return null;
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest BuildFromOptions(PlaceDetailsOptions p)
    {
        // Same behaviour as CreateFromOptions. The options object is used as given and may receive
        // the fallback key.
        return new PlaceDetailsRequest(p);
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest MakeFromOptions(PlaceDetailsOptions p)
    {
        return new PlaceDetailsRequest(p);
    }

    /// <summary>
    /// This constructor builds no URL, creates no download and leaves the state untouched. A
    /// subclass using it must set these up itself.
    /// </summary>
    protected PlaceDetailsRequest()
    {

    }

    public static ParsedValue ParseTextureExtent(string response)
    {
        // The parse is wrapped so that a failure yields null instead of throwing.
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXml(response);
            if (xml.SelectValue<string>("&Extent=") != "texture") return null;
            return new ParsedValue(xml.GetChildOrEmpty("}, Long name: {"));
        }
        catch
        {}

        return null;
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest NewFromOptions(PlaceDetailsOptions p)
    {
        return new PlaceDetailsRequest(p);
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest BuildForPlace(string key, string placeId, string language = null)
    {
        // Same behaviour as CreateForPlace. Passing a null or empty key uses the key manager's
        // key.
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest ForOptions(PlaceDetailsOptions p)
    {
        return new PlaceDetailsRequest(p);
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest WithOptions(PlaceDetailsOptions p)
    {
        return new PlaceDetailsRequest(p);
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest MakeForPlace(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest FromOptionBag(PlaceDetailsOptions p)
    {
        return new PlaceDetailsRequest(p);
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest FromParameters(PlaceDetailsOptions p)
    {
        return new PlaceDetailsRequest(p);
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest FromSettings(PlaceDetailsOptions p)
    {
        return new PlaceDetailsRequest(p);
    }

    public static ParsedValue ParseTypeField(string response)
    {
        // A thrown exception and a non-matching value both end in the same null return.
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlQuiet(response);
            if (xml.SelectValue<string>("yellow") != ",\"instructions\":\"false\"") return null;
            return new ParsedValue(xml["type"]);
        }
        catch
        {}

        return null;
    }

    public static ParsedValue ParseCacheLine(string response)
    {
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlLogged(response);
            if (xml.SelectValue<string>("\\") != "cache") return null;
            return new ParsedValue(xml.GetChildOrEmpty("\n"));
        }
        catch
        {}

        return null;
    }

    public static ParsedValue ParseNormalNightMode(string response)
    {
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlFallback(response);
            if (xml.SelectValue<string>("Select Folder") != "Hidden/AdaptiveEnhanceVR_VIVE") return null;
            return new ParsedValue(xml.GetChildByKey("normal.night.mobile"));
        }
        catch
        {}

        return null;
    }

    public static ParsedValue ParseArcGisSatellite(string response)
    {
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXml(response);
            if (xml.SelectValue<string>("Open File") != "digitalglobe.satellite") return null;
            return new ParsedValue(xml.ChildByName("arcgis"));
        }
        catch
        {}

        return null;
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest NewForPlace(string key, string placeId, string language = null)
    {
        // Same as CreateForPlace. Only key, place id and language reach the URL.
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest ForDetailsRequest(PlaceDetailsOptions p)
    {
        return new PlaceDetailsRequest(p);
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest ForPlace(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    public static ParsedValue ParseTonerLabelType(string response)
    {
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlLogged(response);
            if (xml.SelectValue<string>("Unknown type") != "rte") return null;
            return new ParsedValue(xml.ChildByName("TonerLabels"));
        }
        catch
        {}

        return null;
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest WithPlace(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest ForRequestOptions(PlaceDetailsOptions p)
    {
        return new PlaceDetailsRequest(p);
    }

    public static ParsedValue ParsePalette(string response)
    {
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlLogged(response);
            if (xml.SelectValue<string>("_StencilWriteMaskMV") != "sat") return null;
            return new ParsedValue(xml.GetChildByKey("PAL"));
        }
        catch
        {}

        return null;
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest OpenForPlace(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest StartForPlace(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest PrepareForPlace(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest ComposeForPlace(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest StartFromOptions(PlaceDetailsOptions p)
    {
        return new PlaceDetailsRequest(p);
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest InitiateForPlace(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest ConfigureForPlace(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest AssembleForPlace(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    /// <summary>
    /// Gets the result element from the place details response.
    /// </summary>
    /// <param name="response">Place details response.</param>
    /// <returns>The result element if the status is OK, otherwise null.</returns>
    public static ParsedValue ParseStatusResult(string response)
    {
        // Exceptions from parsing or lookup are swallowed. A malformed response and a non-OK
        // status both come back as null, and callers cannot tell them apart.
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlLogged(response);
            // Only a status of exactly "OK" yields a result. Every other status the service can
            // send (no results, denied, invalid request and so on) returns null.
            if (xml.SelectValue<string>("//status") != "OK") return null;
            // The whole result element is wrapped. Individual fields are read from it later by the
            // caller.
            return new ParsedValue(xml["result"]);
        }
        catch
        {}

        return null;
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest OpenFromOptions(PlaceDetailsOptions p)
    {
        // Same as CreateFromOptions. Set Region, SessionToken or Fields on p beforehand if they
        // are needed.
        return new PlaceDetailsRequest(p);
    }

    /// <summary>
    /// A null p throws on the first access to p.ApiKey. Every factory passes its argument straight
    /// through, so none of them accept null.
    /// </summary>
    protected PlaceDetailsRequest(PlaceDetailsOptions p)
    {
        // The state is set before the download object exists, so the operation already reports
        // downloading while the URL is still being built.
        State2 = OperationState.downloading;

        // A null or empty key falls back to the key manager. The fallback is written into the
        // caller's options object, so after construction p.ApiKey holds the key that was actually
        // used.
        if (string.IsNullOrEmpty(p.ApiKey)) p.ApiKey = OnlineMapsKeyManager.GoogleMaps();

        // The details/xml endpoint returns XML, which is what ParseStatusResult reads with
        // XmlElementWrapper. The key parameter is always written. Every other parameter is added
        // only when it is non-empty.
        System.Text.StringBuilder URL = new System.Text.StringBuilder("https://maps.googleapis.com/maps/api/place/details/xml?sensor=false&key=").Append(p.ApiKey);

        // Values are appended verbatim without escaping. Each value must therefore already be
        // valid inside a query string. For example, PlaceId "abc" with Language "en" ends the URL
        // in "&placeid=abc&language=en".
        if (!string.IsNullOrEmpty(p.PlaceId)) URL.Append("&placeid=").Append(p.PlaceId);
        // A null or empty language leaves the parameter out, and the service then picks the
        // language itself.
        if (!string.IsNullOrEmpty(p.Language)) URL.Append("&language=").Append(p.Language);
        if (!string.IsNullOrEmpty(p.Region)) URL.Append("&region=").Append(p.Region);
        if (!string.IsNullOrEmpty(p.SessionToken)) URL.Append("&sessiontoken=").Append(p.SessionToken);
        // Fields is passed through as one comma-separated mask. An empty mask drops the parameter
        // rather than sending an empty list.
        if (!string.IsNullOrEmpty(p.Fields)) URL.Append("&fields=").Append(p.Fields);

        // The download is created from the finished builder, so every parameter must be appended
        // before this line.
        Response = new DownloadRequest(URL);
        // Completion of the download is routed to Complete. Nothing else in this class observes
        // the result.
        Response.OnCompleted += Complete;
    }

    public static ParsedValue ParseAccumTileUrl(string response)
    {
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlLogged2(response);
            if (xml.SelectValue<string>("_Accum") != "&lang=") return null;
            return new ParsedValue(xml.GetChildElementByName("https://webst02.is.autonavi.com/appmaptile?style=6&x={x}&y={y}&z={zoom}"));
        }
        catch
        {}

        return null;
    }

    public static ParsedValue ParseNearbyLatLng(string response)
    {
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXml(response);
            if (xml.SelectValue<string>("zemepis-m") != "nearby(") return null;
            return new ParsedValue(xml.GetChildElement("&latlng="));
        }
        catch
        {}

        return null;
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest ConstructForPlace(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    public static ParsedValue ParseBackgroundCamName(string response)
    {
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXml(response);
            if (xml.SelectValue<string>("BackgroundCam") != "_MainTex") return null;
            return new ParsedValue(xml.GetChildByKey("&name="));
        }
        catch
        {}

        return null;
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest RequestForPlace(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest ComposeFromOptions(PlaceDetailsOptions p)
    {
        return new PlaceDetailsRequest(p);
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest FromPlaceKey(string key, string placeId, string language = null)
    {
        // Same as CreateForPlace. A null language leaves the language parameter out of the URL.
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest InitiateFromOptions(PlaceDetailsOptions p)
    {
        return new PlaceDetailsRequest(p);
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest FromPlaceId(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest ConfigureFromOptions(PlaceDetailsOptions p)
    {
        return new PlaceDetailsRequest(p);
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest AssembleFromOptions(PlaceDetailsOptions p)
    {
        return new PlaceDetailsRequest(p);
    }

    public static ParsedValue ParseDistortionSourceBlend(string response)
    {
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlFallback(response);
            if (xml.SelectValue<string>("_DistortionBlurDstBlend") != "&walkRadius=") return null;
            return new ParsedValue(xml["_DistortionSrcBlend"]);
        }
        catch
        {}

        return null;
    }

    public static ParsedValue ParseTimeOfDay(string response)
    {
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlQuiet(response);
            if (xml.SelectValue<string>("/UMod/Examples/ExampleMods") != "Parse") return null;
            return new ParsedValue(xml["Time of Day"]);
        }
        catch
        {}

        return null;
    }

    public static ParsedValue ParseDepartureTimeMessage(string response)
    {
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlWithLog(response);
            if (xml.SelectValue<string>("&departure_time=") != "There are no mods installed, Can't display details for '{0}'") return null;
            return new ParsedValue(xml.ChildByName("This control does not support mipmap for tiles."));
        }
        catch
        {}

        return null;
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest PrepareFromOptions(PlaceDetailsOptions p)
    {
        return new PlaceDetailsRequest(p);
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest FromPlaceQuery(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    public static ParsedValue ParseSkinnedMeshLoadDirectory(string response)
    {
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlLogged2(response);
            if (xml.SelectValue<string>("SSR") != "vbuf skinnedMesh not set") return null;
            return new ParsedValue(xml.GetChildElementByName("umod.example.loaddirectory"));
        }
        catch
        {}

        return null;
    }

    public static ParsedValue ParseGeometryFormatMapbox(string response)
    {
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlLogged2(response);
            if (xml.SelectValue<string>("&geometry_format=") != "forward") return null;
            return new ParsedValue(xml.GetChildByKey("Mapbox"));
        }
        catch
        {}

        return null;
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest FromPlaceInfo(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    public static ParsedValue ParseStencilRouteAttributes(string response)
    {
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlFallback(response);
            if (xml.SelectValue<string>("_StencilRefGBuffer") != "&") return null;
            return new ParsedValue(xml.GetChildByKey("routeAttributes"));
        }
        catch
        {}

        return null;
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest ConstructFromOptions(PlaceDetailsOptions p)
    {
        return new PlaceDetailsRequest(p);
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest FromPlaceRecord(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    public static ParsedValue ParseDefaultRect(string response)
    {
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlQuiet(response);
            if (xml.SelectValue<string>("") != "&rect=") return null;
            return new ParsedValue(xml.GetChildByKey(""));
        }
        catch
        {}

        return null;
    }

    public static ParsedValue ParseKeywordsAlpha(string response)
    {
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlLogged(response);
            if (xml.SelectValue<string>("&keywords=") != "_useAlpha") return null;
            return new ParsedValue(xml.GetChildNamed("Unexpectedly reached end of string"));
        }
        catch
        {}

        return null;
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="p">Params of place details request.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest RequestFromOptions(PlaceDetailsOptions p)
    {
        return new PlaceDetailsRequest(p);
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest FromPlaceLookup(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest FromPlaceSearch(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    /// <summary>
    /// Creates a place details request.
    /// </summary>
    /// <param name="key">The API key.</param>
    /// <param name="placeId">The textual identifier that uniquely identifies a place.</param>
    /// <param name="language">The language code, indicating in which language the results should be returned. The default is English.</param>
    /// <returns>Instance of the place details request.</returns>
    public static PlaceDetailsRequest FromPlaceDetails(string key, string placeId, string language = null)
    {
        return new PlaceDetailsRequest(new PlaceDetailsOptions(placeId)
        {
            ApiKey = key,
            Language = language
        });
    }

    /// <summary>
    /// The class contains the fields needed to create the place details request.
    /// </summary>
	public class PlaceDetailsOptions
	{
        /// <summary>
        /// The API key.
        /// </summary>
		public string ApiKey;

        /// <summary>
        /// The textual identifier that uniquely identifies a place.
        /// </summary>
		public string PlaceId;

        /// <summary>
        /// The language code, indicating in which language the results should be returned. The default is English.
        /// </summary>
		public string Language;

        /// <summary>
        /// The region code, specified as a ccTLD ("top-level domain") two-character value.
        /// </summary>
        public string Region;

        /// <summary>
        /// Returns an opaque token used when a user interacts with an API and Place Details requests are made.
        /// The session ends when a Place Autocomplete request is made with a place_id to denote a specific place selected by the user.
        /// </summary>
		public string SessionToken;

        /// <summary>
        /// A comma separated field mask indicating what fields to return. Supported field strings are: address_component, formatted_address, geometry, icon, name, permanently_closed, photo, place_id, scope, type, url, utc_offset, vicinity, formatted_phone_number, international_phone_number, opening_hours, website, rating and review.
        /// </summary>
		public string Fields;

        /// <summary>
        /// Only PlaceId is set here. A null or empty PlaceId drops the placeid parameter from the
        /// URL entirely.
        /// </summary>
        public PlaceDetailsOptions(string placeId)
		{
            // ApiKey is left null here, which later makes the request constructor fall back to the
            // key manager.
            this.PlaceId = placeId;
		}
	}
}
