/*
 * Provides static factories that each build a MapUrlBuilder and return it as a LoadOperation, plus
 * static parsers that turn a response string into a RoutingResponse. Every factory replaces a null
 * LayerSpec with a new default one. It then forwards its arguments to the constructor in the fixed
 * order login, password, url, parameters, layerSpec, options. The factories differ only in which
 * of login, password and url they pass as null. Every parser parses the text with one
 * XmlElementWrapper method, picks one child by name, returns null when that child fails a check,
 * and otherwise wraps it in a RoutingResponse; exceptions are logged and also end in null.
 */
using System;

public partial class MapUrlBuilder : LoadOperation
{
     /// <summary>
     /// Url-only form: login and password go to the constructor as null. Only layerSpec is
     /// defaulted, so an omitted options argument reaches the constructor as null.
     /// </summary>
     public static LoadOperation CreateRequest(string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       // Because of this fallback, the constructor never gets a null LayerSpec from this factory.
       // A spec supplied by the caller is passed on as given.
       layerSpec = new LayerSpec();

	}
	// Example: CreateRequest("u", p) calls new MapUrlBuilder(null, null, "u", p, <new LayerSpec>,
	// null). The position of each argument matters, because login, password and url are all
	// strings.
	return new MapUrlBuilder(null, null, url, parameters,layerSpec, options);
}
    /// <summary>
    /// Full form: login, password and url are all forwarded, in that order, so swapping two string
    /// arguments at the call site compiles but sends the wrong values.
    /// </summary>
    public static LoadOperation CreateHostedRequest(string login, string password, string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, url, parameters,layerSpec, options);
}
    /// <summary>
    /// Credentials-without-address form: url is passed as null, so the builder gets login and
    /// password but no url from this call.
    /// </summary>
    public static LoadOperation CreateKeyedRequest(string login, string password,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, null, parameters,layerSpec, options);
}
    /// <summary>
    /// Passes exactly the same arguments as CreateRequest. Nothing in this factory sets a request
    /// method, so the name alone does not change what gets built.
    /// </summary>
    public static LoadOperation CreatePostRequest(string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(null, null, url, parameters,layerSpec, options);
}
    /// <summary>
    /// Same forwarding as CreateHostedRequest. All three strings are passed through unchecked, so
    /// null or empty values reach the constructor as they are.
    /// </summary>
    public static LoadOperation CreateSecureRequest(string login, string password, string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, url, parameters,layerSpec, options);
}
    /// <summary>
    /// Uses ParseXmlFallback to read the document and GetChildElementByName to pick the child. The
    /// parse and the lookup both sit inside the try, so a throw from either is logged and turned
    /// into null.
    /// </summary>
    public static RoutingResponse ParseModEntry(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXmlFallback(response).GetChildElementByName("Failed to load the mod");

            // When IsNotAttached is true the method stops here. A RoutingResponse is therefore
            // only built from an element that passed this check.
            if(element.IsNotAttached)
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (Exception ex)
        {
            // The message, the fixed text and the stack trace are joined with no separator. The
            // exception is not rethrown, so control falls through to the null return below.
            UnityEngine.Debug.Log(ex.Message + "USGSImageryOnly" + ex.StackTrace);
        }
        return null;
    }
    /// <summary>
    /// Parses with ParseXml, selects the child with ChildByName and rejects it through
    /// HasDocumentNoElement. A null result cannot tell the caller whether the child was absent or
    /// parsing threw.
    /// </summary>
    public static RoutingResponse ParseSettingsNode(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXml(response).ChildByName("AnonType");

            // Rejecting here keeps RoutingResponse from receiving an element that failed
            // HasDocumentNoElement.
            if(element.HasDocumentNoElement())
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.Log(ex.Message + "settings" + ex.StackTrace);
        }
        return null;
    }
    /// <summary>
    /// Same argument shape as the other full-form factories. The name has no effect on what is
    /// passed to the constructor.
    /// </summary>
    public static LoadOperation CreateProxiedRequest(string login, string password, string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, url, parameters,layerSpec, options);
}
    /// <summary>
    /// This is the only parser that rejects through IsIncomplete rather than through an attachment
    /// or document check. Keep that in mind before unifying the parsers.
    /// </summary>
    public static RoutingResponse ParseSemicolonList(string response)
    {
        try
        {
            // ParseXmlLogged reads the text and GetChildNamed selects the child named by the
            // literal passed here.
            XmlElementWrapper element = XmlElementWrapper.ParseXmlLogged(response).GetChildNamed(";");

            if(element.IsIncomplete())
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.Log(ex.Message + "," + ex.StackTrace);
        }
        return null;
    }
    /// <summary>
    /// Credentials-only form with url null, the same call as CreateKeyedRequest.
    /// </summary>
    public static LoadOperation CreateBoundRequest(string login, string password,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, null, parameters,layerSpec, options);
}
    /// <summary>
    /// Identical to CreateBoundRequest. login and password are forwarded and url is fixed to null.
    /// </summary>
    public static LoadOperation CreateSessionRequest(string login, string password,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, null, parameters,layerSpec, options);
}
    public static LoadOperation CreateCachedRequest(string login, string password, string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, url, parameters,layerSpec, options);
}
    /// <summary>
    /// Url-only form with the same arguments as CreateRequest. The layerSpec default still applies
    /// when the caller passes null explicitly.
    /// </summary>
    public static LoadOperation CreateGetRequest(string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(null, null, url, parameters,layerSpec, options);
}
    /// <summary>
    /// Credentials-only form. Any parameters array, including null or empty, is passed on without
    /// inspection.
    /// </summary>
    public static LoadOperation CreateQueryRequest(string login, string password,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, null, parameters,layerSpec, options);
}
    /// <summary>
    /// Uses ParseXml with GetChildElementByName and the HasDocumentNoElement check. The lookup key
    /// is used exactly as written.
    /// </summary>
    public static RoutingResponse ParseSkipSegments(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXml(response).GetChildElementByName(",\"skip_segments\":[");

            if(element.HasDocumentNoElement())
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (Exception ex)
        {
            // Same log-and-swallow pattern as the other parsers; the only difference is the fixed
            // text placed between message and stack trace.
            UnityEngine.Debug.Log(ex.Message + "customcacheatlas.dat" + ex.StackTrace);
        }
        return null;
    }
    /// <summary>
    /// Full form that forwards all six values unchanged apart from the layerSpec default.
    /// </summary>
    public static LoadOperation CreateTimedRequest(string login, string password, string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, url, parameters,layerSpec, options);
}
    public static LoadOperation CreateStreamedRequest(string login, string password, string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, url, parameters,layerSpec, options);
}
    /// <summary>
    /// Credentials-only form; url is fixed to null regardless of the caller.
    /// </summary>
    public static LoadOperation CreateAccountRequest(string login, string password,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, null, parameters,layerSpec, options);
}
    public static LoadOperation CreateTokenRequest(string login, string password,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, null, parameters,layerSpec, options);
}
    /// <summary>
    /// Full form, identical in behaviour to CreateHostedRequest.
    /// </summary>
    public static LoadOperation CreateSignedRequest(string login, string password, string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, url, parameters,layerSpec, options);
}
    /// <summary>
    /// ParseXmlQuiet reads the document and GetChildWrapper picks the child. A null return covers
    /// both a failed HasDocumentNoElement check and any exception.
    /// </summary>
    public static RoutingResponse ParseColonPair(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXmlQuiet(response).GetChildWrapper(":");

            if(element.HasDocumentNoElement())
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.Log(ex.Message + "Mapnik" + ex.StackTrace);
        }
        return null;
    }
    /// <summary>
    /// Full form; only layerSpec receives a default, while options stays whatever the caller
    /// passed.
    /// </summary>
    public static LoadOperation CreateVersionedRequest(string login, string password, string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, url, parameters,layerSpec, options);
}
    /// <summary>
    /// Credentials-only form, the same call as CreateKeyedRequest.
    /// </summary>
    public static LoadOperation CreateFormDataRequest(string login, string password,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, null, parameters,layerSpec, options);
}
    /// <summary>
    /// Url-only form; login and password are always null here.
    /// </summary>
    public static LoadOperation CreateTraceRequest(string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(null, null, url, parameters,layerSpec, options);
}
    public static LoadOperation CreateRetryRequest(string login, string password, string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, url, parameters,layerSpec, options);
}
    /// <summary>
    /// Credentials-only form with url null.
    /// </summary>
    public static LoadOperation CreateMultipartRequest(string login, string password,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, null, parameters,layerSpec, options);
}
    public static LoadOperation CreateCompressedRequest(string login, string password, string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, url, parameters,layerSpec, options);
}
    /// <summary>
    /// Credentials-only form. Its arguments match CreateMultipartRequest exactly.
    /// </summary>
    public static LoadOperation CreateUploadRequest(string login, string password,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, null, parameters,layerSpec, options);
}
    /// <summary>
    /// ParseXmlLogged2 reads the text and ChildByName selects the child. It rejects through
    /// HasDocumentNoElement before wrapping.
    /// </summary>
    public static RoutingResponse ParseShadowDistance(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXmlLogged2(response).ChildByName("Shadow Distance");

            if(element.HasDocumentNoElement())
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (Exception ex)
        {
            // The exception is logged, then the method falls through to return null.
            UnityEngine.Debug.Log(ex.Message + "OK" + ex.StackTrace);
        }
        return null;
    }
    /// <summary>
    /// Url-only form with the same arguments as CreateRequest; no request method is set here.
    /// </summary>
    public static LoadOperation CreatePutRequest(string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(null, null, url, parameters,layerSpec, options);
}
    /// <summary>
    /// Uses ParseXmlLogged and GetChildElement, and rejects through IsNotAttached, which is the
    /// same check as ParseModEntry but after a different parse method.
    /// </summary>
    public static RoutingResponse ParseTitleNode(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXmlLogged(response).GetChildElement("Title");

            if(element.IsNotAttached)
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.Log(ex.Message + ".jpg" + ex.StackTrace);
        }
        return null;
    }
    /// <summary>
    /// Full form that forwards login, password and url in order.
    /// </summary>
    public static LoadOperation CreateTaggedRequest(string login, string password, string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, url, parameters,layerSpec, options);
}
    /// <summary>
    /// Url-only form, identical in arguments to CreateRequest.
    /// </summary>
    public static LoadOperation CreateDeleteRequest(string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(null, null, url, parameters,layerSpec, options);
}
    /// <summary>
    /// Selects the child through the wrapper's string indexer rather than a named method. Otherwise
    /// it follows the same check, wrap and log pattern.
    /// </summary>
    public static RoutingResponse ParseResponseNode(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXmlLogged(response)["Response"];

            if(element.IsNotAttached)
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (Exception ex)
        {
            // Here the message and stack trace are separated by a newline; the caller still only
            // sees null.
            UnityEngine.Debug.Log(ex.Message + "\n" + ex.StackTrace);

        }
        return null;
    }
    /// <summary>
    /// ParseXmlQuiet with GetChildOrEmpty, rejected through HasDocumentWithoutElement. A null
    /// result means either the check failed or something threw.
    /// </summary>
    public static RoutingResponse ParseNationalMapEntry(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXmlQuiet(response).GetChildOrEmpty("nationalmap");

            // Returning null here means RoutingResponse only receives elements that pass
            // HasDocumentWithoutElement.
            if(element.HasDocumentWithoutElement())
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (Exception ex)
        {
            // The logged text is the message, this fixed string and the stack trace joined
            // directly. The string is only written to the log and is not used as a request
            // address.
            UnityEngine.Debug.Log(ex.Message +
                "https://mt{rnd0-3}.googleapis.com/vt?pb=!1m4!1m3!1i{zoom}!2i{x}!3i{y}!2m3!1e0!2sm!3i295124088!3m9!2s{lng}!3sUS!5e18!12m1!1e47!12m3!1e37!2m1!1ssmartmaps!4e0" + ex.StackTrace);
        }
        return null;
    }
    /// <summary>
    /// Url-only form; same constructor call as CreateRequest.
    /// </summary>
    public static LoadOperation CreatePatchRequest(string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(null, null, url, parameters,layerSpec, options);
}
    /// <summary>
    /// ParseXml with GetChildNamed, rejected through IsNotAttached.
    /// </summary>
    public static RoutingResponse ParseColorCopy(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXml(response).GetChildNamed("Color Copy1");

            if(element.IsNotAttached)
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.Log(ex.Message + "accesstoken" + ex.StackTrace);
        }
        return null;
    }
    /// <summary>
    /// Full form; all values except a null layerSpec are forwarded untouched.
    /// </summary>
    public static LoadOperation CreateAuthorizedRequest(string login, string password, string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, url, parameters,layerSpec, options);
}
    public static LoadOperation CreateEncodedRequest(string login, string password, string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, url, parameters,layerSpec, options);
}
    /// <summary>
    /// ParseXmlLogged2 with GetChildOrEmpty and the HasDocumentWithoutElement check.
    /// </summary>
    public static RoutingResponse ParseMoscowEntry(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXmlLogged2(response).GetChildOrEmpty("Moscow");

            if(element.HasDocumentWithoutElement())
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.Log(ex.Message + "," + ex.StackTrace);
        }
        return null;
    }
    /// <summary>
    /// ParseXmlWithLog with ChildByName. A null return covers both a failed check and a caught
    /// exception.
    /// </summary>
    public static RoutingResponse ParseDarkAllEntry(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXmlWithLog(response).ChildByName("dark_all");

            if(element.HasDocumentWithoutElement())
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.Log(ex.Message + "" + ex.StackTrace);
        }
        return null;
    }
    /// <summary>
    /// Looks up the child through the string indexer with a key that contains quote and colon
    /// characters. The key is passed exactly as written, with no trimming.
    /// </summary>
    public static RoutingResponse ParseShareFactor(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXmlWithLog(response)["\"share_factor\":"];

            if(element.HasDocumentWithoutElement())
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (Exception ex)
        {
            // Same log-and-swallow handling: log the exception, then fall through to return null.
            UnityEngine.Debug.Log(ex.Message + "AMap Satellite" + ex.StackTrace);
        }
        return null;
    }
    public static LoadOperation CreateLoggedRequest(string login, string password, string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, url, parameters,layerSpec, options);
}
    /// <summary>
    /// Url-only form; the same call as CreateRequest.
    /// </summary>
    public static LoadOperation CreateHeadRequest(string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(null, null, url, parameters,layerSpec, options);
}
    /// <summary>
    /// Url-only form with no credentials. options is forwarded as given.
    /// </summary>
    public static LoadOperation CreateOptionsRequest(string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(null, null, url, parameters,layerSpec, options);
}
    /// <summary>
    /// ParseXmlFallback with the indexer lookup, rejected through HasDocumentWithoutElement.
    /// </summary>
    public static RoutingResponse ParseOkNode(string response)
    {
        try
        {
            XmlElementWrapper element = XmlElementWrapper.ParseXmlFallback(response)["OK"];

            if(element.HasDocumentWithoutElement())
            {
                return null;
            }

            return new RoutingResponse(element);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.Log(ex.Message + "name" + ex.StackTrace);
        }
        return null;
    }
    /// <summary>
    /// Full form; login, password and url are forwarded, and only a null layerSpec is replaced by a
    /// new default.
    /// </summary>
    public static LoadOperation CreateBatchRequest(string login, string password, string url,FormattableBase[] parameters, LayerSpec layerSpec = null, RequestOptions options = null)
    {if (layerSpec == null)
    {
       layerSpec = new LayerSpec();

	}
	return new MapUrlBuilder(login, password, url, parameters,layerSpec, options);
}
}
