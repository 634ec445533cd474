/*
 * Builds a Places autocomplete query URL that asks for XML, hands it to a DownloadRequest, and
 * turns the XML reply into PlaceResult4 records. Every public Create method ends in the single
 * protected constructor. Each one either passes along a caller's RequestOptions or builds a new
 * one from loose arguments. The constructor sets the operation state, fills in a missing API key,
 * appends each optional parameter that is set, and routes the download's completion to the
 * inherited Complete handler. ParseEvents stands apart: it takes the response text and returns
 * null unless the reply's status is OK. RequestOptions stores the location as two nullable
 * doubles, and every location accessor reads or writes that pair.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

/// <summary>
/// Load operation for one autocomplete query. The DownloadRequest is created in the constructor,
/// and its completion goes to the inherited Complete method.
/// </summary>
public class PlacesAutocompleteRequest : LoadOperation
{

	/// <summary>
	/// Precondition: options must not be null, because its fields are read straight away. The
	/// options object is used as given, not copied, so a key filled in here is written into the
	/// caller's instance and stays there if that instance is reused.
	/// </summary>
	protected PlacesAutocompleteRequest(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		// The state is set before the URL is built, so the operation reports downloading from the
		// start of construction. The parameterless constructor further down never sets it.
		this.State = OperationState.downloading;
		// Null and empty both count as no key. Only then is a key fetched from
		// OnlineMapsKeyManager.GoogleMaps(), and it overwrites the field on the shared options
		// object.
		if (string.IsNullOrEmpty(options.ApiKey))
		{
			options.ApiKey = OnlineMapsKeyManager.GoogleMaps();
		}
		// The base path selects the XML form of the reply, which is the shape ParseEvents reads
		// through its status and prediction elements.
		StringBuilder stringBuilder = new StringBuilder("https://maps.googleapis.com/maps/api/place/autocomplete/xml?sensor=false");
		// Only the input text goes through DownloadRequest.EscapeUrlSegment. Every later value is
		// appended exactly as it is stored in the options.
		stringBuilder.Append("&input=").Append(DownloadRequest.EscapeUrlSegment(input));
		// The key is appended even if it is still empty after the lookup, which would leave a bare
		// key= in the URL.
		stringBuilder.Append("&key=").Append(options.ApiKey);
		// The session token is optional. A null or empty token leaves the parameter out entirely.
		if (!string.IsNullOrEmpty(options.SessionToken))
		{
			stringBuilder.Append("&sessiontoken=").Append(options.SessionToken);
		}
		// A location is sent when either coordinate is set, and the missing one is written as 0.
		// Latitude is written first, although the Location setter stores x as longitude. Latitude
		// 52.5 with Longitude 13.4 gives &location=52.5,13.4. Latitude 52.5 alone gives
		// &location=52.5,0.
		if (options.Longitude != null || options.Latitude != null)
		{
			// Passing MapGeometry.InvariantNumberFormat as the format provider means both doubles
			// are formatted with it instead of the current thread's culture.
			stringBuilder.AppendFormat(MapGeometry.InvariantNumberFormat, "&location={0},{1}", new object[]
			{
				options.Latitude.GetValueOrDefault(),
				options.Longitude.GetValueOrDefault()
			});
		}
		// -1 is the no-radius sentinel and matches the RequestOptions default. Any other value, 0
		// and other negatives included, is sent as given: 500 gives &radius=500.
		if (options.Radius != -1)
		{
			stringBuilder.Append("&radius=").Append(options.Radius);
		}
		// Same -1 sentinel as radius. With Offset 3 the URL gets &offset=3, and the default leaves
		// the parameter out.
		if (options.Offset != -1)
		{
			stringBuilder.Append("&offset=").Append(options.Offset);
		}
		// Types, components and language share one rule. Null or empty strings are skipped, and
		// anything else is appended unescaped, in this order.
		if (!string.IsNullOrEmpty(options.Types))
		{
			stringBuilder.Append("&types=").Append(options.Types);
		}
		if (!string.IsNullOrEmpty(options.Components))
		{
			stringBuilder.Append("&components=").Append(options.Components);
		}
		if (!string.IsNullOrEmpty(options.Language))
		{
			stringBuilder.Append("&language=").Append(options.Language);
		}
		// All parameters have been appended by this point. The builder is handed to the
		// DownloadRequest, and this class does not touch the URL again.
		this.Request = new DownloadRequest(stringBuilder);
		// Ties the download's completion to the inherited Complete handler. The handler is added
		// once per instance and not removed anywhere in this class.
		this.Request.OnCompleted += this.Complete;
	}

	
	/// <summary>
	/// Each CreateNear factory packs its arguments into a fresh RequestOptions, so a fetched key
	/// never lands in a caller-owned object. Assigning Location always sets both coordinates, so a
	/// location parameter is always sent. With the default location argument, the zero Vector2 is
	/// what reaches OnlineMapsVector2d.FromVectorConvert.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearPoint(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorConvert(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Differs from the factory above only in converting the Vector2 with
	/// OnlineMapsVector2d.FromVectorPlain. The -1 defaults for offset and radius keep those
	/// parameters out of the URL.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearLocation(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorPlain(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	/// <summary>
	/// Same body as CreateNearPoint, including the FromVectorConvert conversion and the always-sent
	/// location.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearCoordinates(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorConvert(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Converts the location with FromVectorSingle. A null types, language, components or
	/// sessionToken leaves the matching parameter out, while a null apiKey makes the constructor
	/// fetch a key.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearPosition(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorSingle(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	/// <summary>
	/// Converts the location with FromVectorRound. An empty string for types, language or
	/// components is treated exactly like null and omitted.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearCenter(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorRound(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Passes the caller's options straight to the constructor without copying. If ApiKey was null
	/// or empty, it holds the fetched key after this call returns. A null options argument fails
	/// inside the constructor.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromOptions(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	/// <summary>
	/// Converts the location with FromVectorCopy. Every string argument is stored unchanged and
	/// appended unescaped, except that the input is escaped.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearAnchor(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorCopy(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Same pass-through as CreateFromOptions. Reusing the options instance for a later request
	/// skips the key lookup, because the key is already stored.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromSettings(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	/// <summary>
	/// Converts the location with FromVectorFull. Radius and offset are sent only when they differ
	/// from -1.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearOrigin(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorFull(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	/// <summary>
	/// Same body as CreateNearAnchor: FromVectorCopy and the usual -1 defaults.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearPivot(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorCopy(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Pass-through to the constructor. The options object is shared, not copied.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromConfig(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	/// <summary>
	/// Converts the location with FromVectorRound, like CreateNearCenter.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearSource(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorRound(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Pass-through to the constructor. Any changes the constructor makes to options are visible to
	/// the caller.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromParameters(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	/// <summary>
	/// Converts the location with FromVectorImport. A radius of 0 is not the sentinel, so it would
	/// be sent as &amp;radius=0.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearDestination(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorImport(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	/// <summary>
	/// Converts the location with FromVectorPlain, like CreateNearLocation.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearReference(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorPlain(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	/// <summary>
	/// Converts the location with FromVectorConvert, like CreateNearPoint.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearMarker(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorConvert(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromRequest(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	
	/// <summary>
	/// Pass-through to the constructor. A null input reaches EscapeUrlSegment unchanged.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromArguments(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	/// <summary>
	/// Converts the location with FromVectorConvert. An empty sessionToken behaves like null.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearPath(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorConvert(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromSpec(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	/// <summary>
	/// Converts the location with FromVectorFull, like CreateNearOrigin.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearRoute(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorFull(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromDescriptor(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromBuilder(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromProfile(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	/// <summary>
	/// Converts the location with FromVectorPlain. The language argument is sent only when it is
	/// non-empty.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearStart(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorPlain(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	/// <summary>
	/// Converts the location with FromVectorFull. The components argument is sent only when it is
	/// non-empty.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearEnd(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorFull(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromSetup(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	
	/// <summary>
	/// Converts the location with OnlineMapsVector2d.FromVectorCast. The other fields follow the
	/// same rules as the factories above.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearTarget(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorCast(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromTemplate(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromPreset(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	
	/// <summary>
	/// Converts the location with FromVectorImport, like CreateNearDestination.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearRegion(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorImport(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	/// <summary>
	/// Converts the location with FromVectorSingle, like CreateNearPosition.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearBounds(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorSingle(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	/// <summary>
	/// Converts the location with FromVectorSingle, like CreateNearPosition.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearViewport(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorSingle(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Converts the location with FromVectorPlain, like CreateNearLocation.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearBorder(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorPlain(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Leaves State, Request and all other members at their defaults. No URL is built and no
	/// completion handler is attached.
	/// </summary>
	protected PlacesAutocompleteRequest()
	{
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromDefinition(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	/// <summary>
	/// Converts the location with FromVectorRound, like CreateNearCenter.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearEdge(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorRound(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	/// <summary>
	/// Converts the location with FromVectorSingle, like CreateNearPosition.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearCorner(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorSingle(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromBinding(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	/// <summary>
	/// Converts the location with FromVectorFull, like CreateNearOrigin.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearSite(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorFull(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	/// <summary>
	/// Converts the location with FromVectorCast, like CreateNearTarget.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearBeacon(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorCast(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromBundle(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromPayload(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	/// <summary>
	/// Converts the location with FromVectorRound, like CreateNearCenter.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearVertex(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorRound(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromRecord(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromPacket(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromEnvelope(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	/// <summary>
	/// Converts the location with FromVectorCopy, like CreateNearAnchor.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearLandmark(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorCopy(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromBlueprint(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	/// <summary>
	/// Converts the location with FromVectorCopy, like CreateNearAnchor.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearHub(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorCopy(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Returns null if parsing throws, if the status is anything but OK, or if any later step
	/// throws. An empty array is returned only when the status is OK and no prediction element is
	/// found. A non-null result therefore always comes from a reply whose status was OK.
	/// </summary>
	public static PlaceResult4[] ParseEvents(string response)
	{
		try
		{
			// The raw response text goes in as is. An exception from this call or any later step
			// is caught below.
			XmlElementWrapper xml = XmlElementWrapper.ParseXmlLogged(response);
			// Whatever SelectValue yields for //status, including its null default when nothing
			// matches, is compared to "OK" with ordinary case-sensitive string equality. Any other
			// status value returns null instead of an empty array.
			if (xml.SelectValue<string>("//status", null) != "OK")
			{
				return null;
			}
			List<PlaceResult4> list = new List<PlaceResult4>();
			// Each node that FindNodes returns for //prediction becomes one PlaceResult4 built
			// from that node.
			foreach (XmlElementWrapper node in xml.FindNodes("//prediction", null))
			{
				list.Add(new PlaceResult4(node));
			}
			// The list is copied into an array sized to the number of predictions found.
			return list.ToArray();
		}
		catch (Exception ex)
		{
			// The failure is only logged, with its message and stack trace. Execution falls
			// through to the null return, so callers never see the exception.
			Debug.Log(ex.Message + "\n" + ex.StackTrace);
		}
		return null;
	}

	/// <summary>
	/// Converts the location with OnlineMapsVector2d.FromVector2. The other arguments follow the
	/// same rules as every other CreateNear factory.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearStop(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVector2(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromSchema(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	
	/// <summary>
	/// Converts the location with FromVectorRound, like CreateNearCenter.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearWaypoint(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorRound(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	/// <summary>
	/// Converts the location with FromVector2, like CreateNearStop.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearGrid(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVector2(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Converts the location with FromVectorRound, like CreateNearCenter.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearTile(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorRound(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromOverrides(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	
	/// <summary>
	/// Converts the location with FromVectorPlain, like CreateNearLocation.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearSector(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorPlain(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromFilters(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	/// <summary>
	/// Converts the location with FromVector2, like CreateNearStop.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearZone(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVector2(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	/// <summary>
	/// Converts the location with FromVectorRound, like CreateNearCenter.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearArea(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorRound(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	/// <summary>
	/// Converts the location with FromVectorCopy, like CreateNearAnchor.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearLane(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorCopy(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromQuery(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromContext(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromModel(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromData(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	/// <summary>
	/// Converts the location with FromVectorFull, like CreateNearOrigin.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearPin(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorFull(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Converts the location with FromVectorImport, like CreateNearDestination.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearSpot(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorImport(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromSource(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	
	/// <summary>
	/// Pass-through to the constructor with the caller's options.
	/// </summary>
	public static PlacesAutocompleteRequest CreateFromState(string input, PlacesAutocompleteRequest.RequestOptions options)
	{
		return new PlacesAutocompleteRequest(input, options);
	}

	
	/// <summary>
	/// Converts the location with FromVectorConvert, like CreateNearPoint.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearPlace(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorConvert(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Converts the location with FromVectorFull, like CreateNearOrigin.
	/// </summary>
	public static PlacesAutocompleteRequest CreateNearCluster(string input, string apiKey = null, string types = null, int offset = -1, Vector2 location = default(Vector2), int radius = -1, string language = null, string components = null, string sessionToken = null)
	{
		return new PlacesAutocompleteRequest(input, new PlacesAutocompleteRequest.RequestOptions
		{
			ApiKey = apiKey,
			SessionToken = sessionToken,
			Types = types,
			Offset = offset,
			Location = OnlineMapsVector2d.FromVectorFull(location),
			Radius = radius,
			Language = language,
			Components = components
		});
	}

	
	/// <summary>
	/// Mutable settings for one query. Null or empty strings, and the -1 defaults of Offset and
	/// Radius, keep their parameters out of the URL. Because the coordinates are nullable, the
	/// location is left out too, but only while neither Latitude nor Longitude has been assigned.
	/// </summary>
	public class RequestOptions
	{
		
		/// <summary>
		/// Writes x to Longitude and y to Latitude, making both non-null. From then on the
		/// constructor will send a location.
		/// </summary>
		[SpecialName]
		public void SetLocationFromPoint(OnlineMapsVector2d value)
		{
			this.Longitude = new double?(value.x);
			this.Latitude = new double?(value.y);
		}

		
		/// <summary>
		/// Reads the pair back as (Longitude, Latitude), with an unset coordinate reading as 0. An
		/// unset location therefore looks the same as (0,0) here.
		/// </summary>
		[SpecialName]
		public OnlineMapsVector2d GetPoint()
		{
			return new OnlineMapsVector2d(this.Longitude.GetValueOrDefault(), this.Latitude.GetValueOrDefault());
		}

		
		/// <summary>
		/// Same read as GetPoint: a fresh value built from Longitude and Latitude, with nulls read
		/// as 0.
		/// </summary>
		[SpecialName]
		public OnlineMapsVector2d GetPosition()
		{
			return new OnlineMapsVector2d(this.Longitude.GetValueOrDefault(), this.Latitude.GetValueOrDefault());
		}

		
		/// <summary>
		/// Same read as GetPoint. Changing the returned value leaves the stored doubles untouched.
		/// </summary>
		[SpecialName]
		public OnlineMapsVector2d GetCoordinates()
		{
			return new OnlineMapsVector2d(this.Longitude.GetValueOrDefault(), this.Latitude.GetValueOrDefault());
		}

		
		/// <summary>
		/// Same read as GetPoint, (Longitude, Latitude) with nulls as 0.
		/// </summary>
		[SpecialName]
		public OnlineMapsVector2d GetExtent()
		{
			return new OnlineMapsVector2d(this.Longitude.GetValueOrDefault(), this.Latitude.GetValueOrDefault());
		}

		
		/// <summary>
		/// Same write as SetLocationFromPoint: x becomes Longitude and y becomes Latitude.
		/// </summary>
		[SpecialName]
		public void SetLocationFromCoordinates(OnlineMapsVector2d value)
		{
			this.Longitude = new double?(value.x);
			this.Latitude = new double?(value.y);
		}

		
		/// <summary>
		/// Same read as GetPoint.
		/// </summary>
		[SpecialName]
		public OnlineMapsVector2d GetOrigin()
		{
			return new OnlineMapsVector2d(this.Longitude.GetValueOrDefault(), this.Latitude.GetValueOrDefault());
		}

		
		/// <summary>
		/// Same write as SetLocationFromPoint. Both fields end up non-null.
		/// </summary>
		[SpecialName]
		public void SetLocationFromPosition(OnlineMapsVector2d value)
		{
			this.Longitude = new double?(value.x);
			this.Latitude = new double?(value.y);
		}

		
		/// <summary>
		/// Same read as GetPoint.
		/// </summary>
		[SpecialName]
		public OnlineMapsVector2d GetCenter()
		{
			return new OnlineMapsVector2d(this.Longitude.GetValueOrDefault(), this.Latitude.GetValueOrDefault());
		}

		
		/// <summary>
		/// Same read as GetPoint.
		/// </summary>
		[SpecialName]
		public OnlineMapsVector2d GetVector()
		{
			return new OnlineMapsVector2d(this.Longitude.GetValueOrDefault(), this.Latitude.GetValueOrDefault());
		}

		
		/// <summary>
		/// Same write as SetLocationFromPoint. Only the x and y of the value are stored.
		/// </summary>
		[SpecialName]
		public void SetLocationFromBounds(OnlineMapsVector2d value)
		{
			this.Longitude = new double?(value.x);
			this.Latitude = new double?(value.y);
		}

		
		/// <summary>
		/// Same read as GetPoint.
		/// </summary>
		[SpecialName]
		public OnlineMapsVector2d GetAnchor()
		{
			return new OnlineMapsVector2d(this.Longitude.GetValueOrDefault(), this.Latitude.GetValueOrDefault());
		}

		
		/// <summary>
		/// Same write as SetLocationFromPoint.
		/// </summary>
		[SpecialName]
		public void SetLocationFromVector(OnlineMapsVector2d value)
		{
			this.Longitude = new double?(value.x);
			this.Latitude = new double?(value.y);
		}

		
		/// <summary>
		/// Same read as GetPoint.
		/// </summary>
		[SpecialName]
		public OnlineMapsVector2d GetBounds()
		{
			return new OnlineMapsVector2d(this.Longitude.GetValueOrDefault(), this.Latitude.GetValueOrDefault());
		}

		
		/// <summary>
		/// Same read as GetPoint.
		/// </summary>
		[SpecialName]
		public OnlineMapsVector2d GetTarget()
		{
			return new OnlineMapsVector2d(this.Longitude.GetValueOrDefault(), this.Latitude.GetValueOrDefault());
		}

		
		/// <summary>
		/// The property that every CreateNear factory assigns. The getter builds a new value on
		/// each read, so changing what it returns does not touch the options. The setter always
		/// fills both nullable fields, so the location is sent from then on.
		/// </summary>
		public OnlineMapsVector2d Location
		{
			get
			{
				return new OnlineMapsVector2d(this.Longitude.GetValueOrDefault(), this.Latitude.GetValueOrDefault());
			}
			set
			{
				this.Longitude = new double?(value.x);
				this.Latitude = new double?(value.y);
			}
		}

		
		/// <summary>
		/// Same read as GetPoint.
		/// </summary>
		[SpecialName]
		public OnlineMapsVector2d GetSize()
		{
			return new OnlineMapsVector2d(this.Longitude.GetValueOrDefault(), this.Latitude.GetValueOrDefault());
		}

		
		/// <summary>
		/// Same read as GetPoint. Despite the name, it does not read the Offset field.
		/// </summary>
		[SpecialName]
		public OnlineMapsVector2d GetOffset()
		{
			return new OnlineMapsVector2d(this.Longitude.GetValueOrDefault(), this.Latitude.GetValueOrDefault());
		}

		
		/// <summary>
		/// Same write as SetLocationFromPoint.
		/// </summary>
		[SpecialName]
		public void SetLocationFromOrigin(OnlineMapsVector2d value)
		{
			this.Longitude = new double?(value.x);
			this.Latitude = new double?(value.y);
		}

		
		/// <summary>
		/// Same write as SetLocationFromPoint.
		/// </summary>
		[SpecialName]
		public void SetLocationFromCenter(OnlineMapsVector2d value)
		{
			this.Longitude = new double?(value.x);
			this.Latitude = new double?(value.y);
		}

		
		/// <summary>
		/// A null or empty value makes the constructor fetch a key and store it back into this
		/// field.
		/// </summary>
		public string ApiKey;

		
		public string Input;

		
		/// <summary>
		/// Sent as sessiontoken only when non-empty, and not escaped.
		/// </summary>
		public string SessionToken;

		
		/// <summary>
		/// Appended after &amp;types= without escaping, and only when non-empty.
		/// </summary>
		public string Types;

		
		/// <summary>
		/// Written first in the location parameter. Setting only this field still sends a location,
		/// with longitude 0.
		/// </summary>
		public double? Latitude;

		
		/// <summary>
		/// Written second in the location parameter. Setting only this field sends latitude 0.
		/// </summary>
		public double? Longitude;

		
		/// <summary>
		/// -1 means leave the parameter out. Any other value, 0 included, is sent as &amp;offset=.
		/// </summary>
		public int Offset = -1;

		
		/// <summary>
		/// -1 means leave the parameter out. Any other value is sent as &amp;radius=, for example
		/// 1000 gives &amp;radius=1000.
		/// </summary>
		public int Radius = -1;

		
		/// <summary>
		/// Appended after &amp;language= without escaping, and only when non-empty.
		/// </summary>
		public string Language;

		
		/// <summary>
		/// Appended after &amp;components= without escaping, and only when non-empty.
		/// </summary>
		public string Components;
	}
}
