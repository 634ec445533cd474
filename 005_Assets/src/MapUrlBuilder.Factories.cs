/*
 * Builds MapUrlBuilder load operations through static factories and turns XML reply strings into
 * RoutingResponse objects. Each Create method first replaces a missing LayerSpec with a new one.
 * It then passes name, title, url, parts, spec and options to the MapUrlBuilder constructor and
 * returns the result typed as the LoadOperation base. The factories come in three shapes: name,
 * title and url all supplied; url only, with name and title passed as null; or name and title
 * only, with url passed as null. Each Parse method reads the XML through one XmlElementWrapper
 * parse entry point and selects one child by a fixed key. It returns null, never throwing, when
 * the child check fails or anything in the try block raises an exception.
 */
using System;

public partial class MapUrlBuilder : LoadOperation
{
	/// <summary>
	/// Full shape: all three identifying strings reach the constructor as given, including null if
	/// the caller passes null for them.
	/// </summary>
	public static LoadOperation CreateFull(string name, string title, string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		// Only spec gets a default; options is forwarded untouched, so calling with four arguments
		// hands the constructor a new LayerSpec and a null options.
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		// The caller's own spec object, when one is given, is the same reference passed on here;
		// nothing in this method copies it.
		return new MapUrlBuilder(name, title, url, parts, spec, options);
	}

	/// <summary>
	/// Url-only shape: name and title are always null for operations built here, so the built
	/// builder carries no name or title from this call.
	/// </summary>
	public static LoadOperation CreateFromQuery(string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(null, null, url, parts, spec, options);
	}

	/// <summary>
	/// Same url-only shape and the same argument order as CreateFromQuery; only the method name
	/// differs.
	/// </summary>
	public static LoadOperation CreateFromRequest(string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(null, null, url, parts, spec, options);
	}

	public static LoadOperation CreateFromEndpoint(string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(null, null, url, parts, spec, options);
	}

	/// <summary>
	/// Returns a RoutingResponse wrapping one child element, or null in two distinct cases. The
	/// first is when the child is reported incomplete. The second is when any call in the try block
	/// throws. Callers cannot tell these cases apart from the return value.
	/// </summary>
	public static RoutingResponse ParseAlternatives(string result)
	{
		try
		{
			// If GetChildOrEmpty ever returned null, the IsIncomplete call would throw
			// NullReferenceException, which the catch turns into the same null result.
			XmlElementWrapper element = XmlElementWrapper.ParseXmlLogged(result).GetChildOrEmpty("&alternatives=");
			if (element.IsIncomplete())
			{
				return null;
			}
			return new RoutingResponse(element);
		}
		catch (Exception ex)
		{
			// Logs the exception message, a fixed separator literal and the stack trace through
			// Unity's Debug.Log at normal log level; the exception is swallowed, and control falls
			// through to the final return null.
			UnityEngine.Debug.Log((object)(ex.Message + "number" + ex.StackTrace));
		}
		return null;
	}

	/// <summary>
	/// Name-and-title shape: url is always null here, so the operation is identified by name and
	/// title alone.
	/// </summary>
	public static LoadOperation CreateNamed(string name, string title, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, null, parts, spec, options);
	}

	/// <summary>
	/// Same pattern as ParseAlternatives, but it parses with ParseXmlWithLog, selects the child
	/// with GetChildNamed, and rejects the element when HasDocumentWithoutElement is true.
	/// </summary>
	public static RoutingResponse ParseCurrentViewport(string result)
	{
		try
		{
			// Parsing and child lookup are chained in one expression, so a throw from either one
			// skips straight to the catch.
			XmlElementWrapper element = XmlElementWrapper.ParseXmlWithLog(result).GetChildNamed("_CurrVP");
			if (element.HasDocumentWithoutElement())
			{
				return null;
			}
			return new RoutingResponse(element);
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.Log((object)(ex.Message + "type" + ex.StackTrace));
		}
		return null;
	}

	/// <summary>
	/// Full shape, with the same argument order as CreateFull: name, title, url, parts, then the
	/// optional spec and options.
	/// </summary>
	public static LoadOperation CreateWithStyle(string name, string title, string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, url, parts, spec, options);
	}

	/// <summary>
	/// Uses ParseXmlQuiet and GetChildNamed; a true HasDocumentWithoutElement yields null,
	/// otherwise the child is wrapped in a new RoutingResponse.
	/// </summary>
	public static RoutingResponse ParseSearchResults(string result)
	{
		try
		{
			XmlElementWrapper element = XmlElementWrapper.ParseXmlQuiet(result).GetChildNamed("No results");
			if (element.HasDocumentWithoutElement())
			{
				return null;
			}
			return new RoutingResponse(element);
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.Log((object)(ex.Message + ",\"options\":{" + ex.StackTrace));
		}
		return null;
	}

	/// <summary>
	/// Uses the plain ParseXml entry point together with GetChildWrapper; the rejection test and
	/// the error path match the other Parse methods.
	/// </summary>
	public static RoutingResponse ParseColorFilter(string result)
	{
		try
		{
			XmlElementWrapper element = XmlElementWrapper.ParseXml(result).GetChildWrapper("gray");
			if (element.HasDocumentWithoutElement())
			{
				return null;
			}
			return new RoutingResponse(element);
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.Log((object)(ex.Message + "_StencilWriteMaskMV" + ex.StackTrace));
		}
		return null;
	}

	/// <summary>
	/// Name-and-title shape; note that url is not a parameter, so these calls cannot set one.
	/// </summary>
	public static LoadOperation CreateWithDimensions(string name, string title, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, null, parts, spec, options);
	}

	public static LoadOperation CreateFromUrl(string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(null, null, url, parts, spec, options);
	}

	/// <summary>
	/// Unlike most Parse methods, the rejection test here is the IsNotAttached property rather than
	/// a method call; when it is true the result is null.
	/// </summary>
	public static RoutingResponse ParseDescription(string result)
	{
		try
		{
			XmlElementWrapper element = XmlElementWrapper.ParseXmlQuiet(result).ChildByName("desc");
			if (element.IsNotAttached)
			{
				return null;
			}
			return new RoutingResponse(element);
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.Log((object)(ex.Message + "_AEXCTAA" + ex.StackTrace));
		}
		return null;
	}

	/// <summary>
	/// Url-only shape, passing null for both name and title.
	/// </summary>
	public static LoadOperation CreateFromPath(string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(null, null, url, parts, spec, options);
	}

	public static LoadOperation CreateWithTimeRange(string name, string title, string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, url, parts, spec, options);
	}

	/// <summary>
	/// Combines ParseXmlWithLog with GetChildElementByName and rejects on IsIncomplete, returning a
	/// RoutingResponse only for an element that passes that check.
	/// </summary>
	public static RoutingResponse ParseInputTexture(string result)
	{
		try
		{
			XmlElementWrapper element = XmlElementWrapper.ParseXmlWithLog(result).GetChildElementByName("_InputTexture");
			if (element.IsIncomplete())
			{
				return null;
			}
			return new RoutingResponse(element);
		}
		catch (Exception ex)
		{
			// The separator literal between message and stack trace is the only thing that differs
			// in this catch from the other Parse methods.
			UnityEngine.Debug.Log((object)(ex.Message + "\"" + ex.StackTrace));
		}
		return null;
	}

	public static LoadOperation CreateWithLegend(string name, string title, string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, url, parts, spec, options);
	}

	public static LoadOperation CreateFromSource(string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(null, null, url, parts, spec, options);
	}

	/// <summary>
	/// Looks up its child by a fixed key through GetChildElementByName on a ParseXml result, and
	/// returns null when the element reports IsNotAttached.
	/// </summary>
	public static RoutingResponse ParseGoogleMapsUrl(string result)
	{
		try
		{
			XmlElementWrapper element = XmlElementWrapper.ParseXml(result).GetChildElementByName("maps.googleapis.com/maps/api");
			if (element.IsNotAttached)
			{
				return null;
			}
			return new RoutingResponse(element);
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.Log((object)(ex.Message + "Point Light" + ex.StackTrace));
		}
		return null;
	}

	/// <summary>
	/// Parses with ParseXmlLogged2 and takes GetChildOrEmpty of its key; IsIncomplete decides
	/// between null and a new RoutingResponse.
	/// </summary>
	public static RoutingResponse ParseVersion(string result)
	{
		try
		{
			XmlElementWrapper element = XmlElementWrapper.ParseXmlLogged2(result).GetChildOrEmpty("V");
			if (element.IsIncomplete())
			{
				return null;
			}
			return new RoutingResponse(element);
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.Log((object)(ex.Message + " km^2" + ex.StackTrace));
		}
		return null;
	}

	/// <summary>
	/// ParseXml followed by GetChildNamed; the key is handed to GetChildNamed as an ordinary string
	/// argument, exactly as written.
	/// </summary>
	public static RoutingResponse ParseXmlResult(string result)
	{
		try
		{
			XmlElementWrapper element = XmlElementWrapper.ParseXml(result).GetChildNamed("//result");
			if (element.HasDocumentWithoutElement())
			{
				return null;
			}
			return new RoutingResponse(element);
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.Log((object)(ex.Message + "_ZTestDepthEqualForOpaque" + ex.StackTrace));
		}
		return null;
	}

	public static LoadOperation CreateWithAttribution(string name, string title, string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, url, parts, spec, options);
	}

	/// <summary>
	/// Uses ParseXmlFallback and GetChildByKey, and tests HasDocumentNoElement, a different member
	/// from the HasDocumentWithoutElement test used elsewhere.
	/// </summary>
	public static RoutingResponse ParseCustomLayer(string result)
	{
		try
		{
			XmlElementWrapper element = XmlElementWrapper.ParseXmlFallback(result).GetChildByKey("Custom");
			if (element.HasDocumentNoElement())
			{
				return null;
			}
			return new RoutingResponse(element);
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.Log((object)(ex.Message + "," + ex.StackTrace));
		}
		return null;
	}

	/// <summary>
	/// Name-and-title shape with url forced to null.
	/// </summary>
	public static LoadOperation CreateWithBounds(string name, string title, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, null, parts, spec, options);
	}

	public static LoadOperation CreateWithCrs(string name, string title, string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, url, parts, spec, options);
	}

	public static LoadOperation CreateWithSize(string name, string title, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, null, parts, spec, options);
	}

	public static LoadOperation CreateWithFormat(string name, string title, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, null, parts, spec, options);
	}

	/// <summary>
	/// Url-only shape; whatever the options carry reaches the constructor unchanged.
	/// </summary>
	public static LoadOperation CreateWithCache(string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(null, null, url, parts, spec, options);
	}

	public static LoadOperation CreateWithProjection(string name, string title, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, null, parts, spec, options);
	}

	public static LoadOperation CreateWithHandler(string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(null, null, url, parts, spec, options);
	}

	public static LoadOperation CreateWithVersion(string name, string title, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, null, parts, spec, options);
	}

	/// <summary>
	/// ParseXmlLogged with GetChildElementByName; a true HasDocumentWithoutElement gives null.
	/// </summary>
	public static RoutingResponse ParseGroupName(string result)
	{
		try
		{
			XmlElementWrapper element = XmlElementWrapper.ParseXmlLogged(result).GetChildElementByName("g ");
			if (element.HasDocumentWithoutElement())
			{
				return null;
			}
			return new RoutingResponse(element);
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.Log((object)(ex.Message + "f347" + ex.StackTrace));
		}
		return null;
	}

	/// <summary>
	/// ParseXmlLogged with GetChildElementByName; rejection is on IsIncomplete, so the same lookup
	/// as ParseGroupName can accept elements that method rejects, and the reverse.
	/// </summary>
	public static RoutingResponse ParseBaseTile(string result)
	{
		try
		{
			XmlElementWrapper element = XmlElementWrapper.ParseXmlLogged(result).GetChildElementByName("basetile");
			if (element.IsIncomplete())
			{
				return null;
			}
			return new RoutingResponse(element);
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.Log((object)(ex.Message + "https://{s}.tile.openstreetmap.se/hydda/{variant}/{z}/{x}/{y}.png" + ex.StackTrace));
		}
		return null;
	}

	public static LoadOperation CreateWithOpacity(string name, string title, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, null, parts, spec, options);
	}

	public static LoadOperation CreateWithTransparency(string name, string title, string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, url, parts, spec, options);
	}

	public static LoadOperation CreateWithCustomParams(string name, string title, string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, url, parts, spec, options);
	}

	/// <summary>
	/// ParseXmlQuiet with GetChildOrEmpty, rejecting on HasDocumentNoElement.
	/// </summary>
	public static RoutingResponse ParseCommaList(string result)
	{
		try
		{
			XmlElementWrapper element = XmlElementWrapper.ParseXmlQuiet(result).GetChildOrEmpty(",");
			if (element.HasDocumentNoElement())
			{
				return null;
			}
			return new RoutingResponse(element);
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.Log((object)(ex.Message + "Grass" + ex.StackTrace));
		}
		return null;
	}

	public static LoadOperation CreateWithLayerList(string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(null, null, url, parts, spec, options);
	}

	public static LoadOperation CreateWithStyles(string name, string title, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, null, parts, spec, options);
	}

	public static LoadOperation CreateWithTileMatrix(string name, string title, string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, url, parts, spec, options);
	}

	public static LoadOperation CreateWithLayers(string name, string title, string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, url, parts, spec, options);
	}

	public static LoadOperation CreateWithServiceUrl(string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(null, null, url, parts, spec, options);
	}

	/// <summary>
	/// ParseXmlFallback with GetChildByKey, rejecting on IsIncomplete; on success the element goes
	/// straight into the RoutingResponse constructor.
	/// </summary>
	public static RoutingResponse ParseEnhanceShader(string result)
	{
		try
		{
			XmlElementWrapper element = XmlElementWrapper.ParseXmlFallback(result).GetChildByKey("Hidden/CTAA_Enhance_PC");
			if (element.IsIncomplete())
			{
				return null;
			}
			return new RoutingResponse(element);
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.Log((object)(ex.Message + "&language=" + ex.StackTrace));
		}
		return null;
	}

	/// <summary>
	/// Url-only shape; every factory of this shape builds an identical operation for identical
	/// arguments.
	/// </summary>
	public static LoadOperation CreateWithTimeout(string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(null, null, url, parts, spec, options);
	}

	public static LoadOperation CreateWithHeaders(string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(null, null, url, parts, spec, options);
	}

	public static LoadOperation CreateWithCookies(string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(null, null, url, parts, spec, options);
	}

	public static LoadOperation CreateWithRetries(string url, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(null, null, url, parts, spec, options);
	}

	/// <summary>
	/// Name-and-title shape and the last factory here; like every other Create method, it defaults
	/// only a null spec.
	/// </summary>
	public static LoadOperation CreateWithLanguage(string name, string title, FormattableBase[] parts, LayerSpec spec = null, RequestOptions options = null)
	{
		if (spec == null)
		{
			spec = new LayerSpec();
		}
		return new MapUrlBuilder(name, title, null, parts, spec, options);
	}
}
