/*
 * Static helpers that build GeocodeResource requests and turn response text into PlaceResult3
 * arrays. Three families of builders each create an options object (ForwardGeocodeQuery from a
 * position and index, TextSearchOptions from search text, NearbySearchOptions from a position and
 * radius), copy optional arguments onto it, and pass it with the key to the GeocodeResource
 * constructor. Optional numbers use -1, flags use false, the position uses default(Vector2) and
 * the prominence uses LabelProminence.prominence to mean "not given", and such values are never
 * written to the options. The pass-through methods take an options object the caller has already
 * built. The parse helpers either forward to another parse routine and drop its error text, or
 * read the XML directly.
 */
using System.Collections;
using System.Collections.Generic;
using System;

public partial class GeocodeResource : RequestBase 
{

	/// <summary>
	/// Builds a ForwardGeocodeQuery around the required position and index, then copies only the
	/// optional values that differ from their sentinels. For example, level=3 with maxPrice=-1 sets
	/// Level to 3 and leaves MaxPrice as the constructor made it, so -1 can never be sent as a real
	/// value.
	/// </summary>
	public static GeocodeResource CreateForwardQuery (UnityEngine.Vector2 position, int index, string key, 
	                                             string dataFilter = null, string name = null, string description = null,
	                                             int level = -1, int maxPrice = -1, bool enabled = false,
	                                             LabelProminence floor = LabelProminence.prominence)
	{
		// The three string options are assigned in the initializer whether or not they are null,
		// so a null argument is written as null, unlike the numeric and flag options below.
		ForwardGeocodeQuery options = new ForwardGeocodeQuery (position, index) {
			DataFilter = dataFilter,
			Name = name,
			Description = description
		};
		
		// -1 means "not given"; any other value, including 0 or a negative other than -1, is
		// copied as is.
		if (level != -1)
			options.Level = level;
		if (maxPrice != -1)
			options.MaxPrice = maxPrice;
		// Only true is ever written, so passing false cannot switch Enabled off if the constructor
		// turned it on.
		if (enabled)
			options.Enabled = true;
		// The default enum value counts as "not given", so explicitly asking for
		// LabelProminence.prominence leaves Floor at whatever the constructor set.
		if (floor != LabelProminence.prominence)
			options.Floor = floor;
		
		// The options object is handed to the resource as built; later changes to it by the caller
		// are not copied here.
		return new GeocodeResource (key, options);
	}
	
	/// <summary>
	/// Forwards to ParseItemsByFocusPoint and throws away its error text, so a caller only sees the
	/// returned array; use the underlying method to get the message.
	/// </summary>
	public static PlaceResult3[] ParseFeatures (string response)
	{
		string error;
		return ParseItemsByFocusPoint (response, out error);
	}
	
	/// <summary>
	/// Same pattern as ParseFeatures, but forwarding to ParseSavePage.
	/// </summary>
	public static PlaceResult3[] ParseFeaturesLenient (string response)
	{
		string error;
		return ParseSavePage (response, out error);
	}
	
	/// <summary>
	/// Pass-through: no sentinel filtering happens, so every field on the given options is used as
	/// the caller set it.
	/// </summary>
	public static GeocodeResource CreateFromForwardQuery (string key,GeocodeResource.ForwardGeocodeQuery options)
	{
		return new GeocodeResource (key, options);
	}
	
	public static GeocodeResource WrapForwardQuery (string key,GeocodeResource.ForwardGeocodeQuery options)
	{
		return new GeocodeResource (key, options);
	}

	/// <summary>
	/// Builds TextSearchOptions from the search text; the position, when given, goes through
	/// SetOrigin. The sibling text builders differ from this one only in which setter receives the
	/// position.
	/// </summary>
	public static GeocodeResource CreateReverseQuery (string text, string key, UnityEngine.Vector2 position = default(UnityEngine.Vector2), int radius = -1, 
	                                             string channel = null, string suffix = null,
	                                             int ellipsoidId = -1, int code = -1, bool enabled = false)
		
	{
		TextSearchOptions options = new TextSearchOptions (text) {
			Channel = channel,
			Suffix = suffix
		};

		// default(Vector2) is (0, 0), so a real position at exactly (0, 0) is treated as "not
		// given" and SetOrigin is skipped.
		if (position != default(UnityEngine.Vector2))
			options.SetOrigin (position);
		// Radius is optional here, unlike the nearby builders where it is a required constructor
		// argument.
		if (radius != -1)
			options.Radius = radius;
		if (ellipsoidId != -1)
			options.EllipsoidId = ellipsoidId;
		if (code != -1)
			options.Code = code;
		if (enabled)
			options.Enabled = true;
		
		return new GeocodeResource (key, options);
	}
	
	public static GeocodeResource CreateFromProximityQuery (string key,GeocodeResource.NearbySearchOptions options)
	{
		return new GeocodeResource (key, options);
	}
	
	public static GeocodeResource CreateFromReverseQuery (string key,GeocodeResource.TextSearchOptions options)
	{
		return new GeocodeResource (key, options);
	}
	
	/// <summary>
	/// Forwards to ParseMeshLinks and drops the error text; ParseFeaturesQuiet does the same.
	/// </summary>
	public static PlaceResult3[] ParseFeaturesStrict (string response)
	{
		string error;
		return ParseMeshLinks (response, out error);
	}
	
	/// <summary>
	/// Forwards to ParseItemsByApiKey and drops the error text.
	/// </summary>
	public static PlaceResult3[] ParseFeaturesRaw (string response)
	{
		string error;
		return ParseItemsByApiKey (response, out error);
	}

	public static GeocodeResource WrapProximityQuery (string key,GeocodeResource.NearbySearchOptions options)
	{
		return new GeocodeResource (key, options);
	}
	
	/// <summary>
	/// Same steps as CreateReverseQuery, except the position is applied with SetViewport.
	/// </summary>
	public static GeocodeResource CreateReverseQueryNear (string text, string key, UnityEngine.Vector2 position = default(UnityEngine.Vector2), int radius = -1, 
	                                             string channel = null, string suffix = null,
	                                             int ellipsoidId = -1, int code = -1, bool enabled = false)
		
	{
		TextSearchOptions options = new TextSearchOptions (text) {
			Channel = channel,
			Suffix = suffix
		};
		
		if (position != default(UnityEngine.Vector2))
			options.SetViewport (position);
		if (radius != -1)
			options.Radius = radius;
		if (ellipsoidId != -1)
			options.EllipsoidId = ellipsoidId;
		if (code != -1)
			options.Code = code;
		if (enabled)
			options.Enabled = true;
		
		return new GeocodeResource (key, options);
	}
	
	public static GeocodeResource RouteProximityQuery (string key,GeocodeResource.NearbySearchOptions options)
	{
		return new GeocodeResource (key, options);
	}
	
	/// <summary>
	/// Same call as ParseFeatures: ParseItemsByFocusPoint with the error text dropped.
	/// </summary>
	public static PlaceResult3[] ParseFeaturesCompact (string response)
	{
		string error;
		return ParseItemsByFocusPoint (response, out error);
	}
	
	/// <summary>
	/// Same steps as CreateReverseQuery, except the position is applied with SetScale.
	/// </summary>
	public static GeocodeResource CreateReverseQueryAll (string text, string key, UnityEngine.Vector2 position = default(UnityEngine.Vector2), int radius = -1, 
	                                             string channel = null, string suffix = null,
	                                             int ellipsoidId = -1, int code = -1, bool enabled = false)
		
	{
		TextSearchOptions options = new TextSearchOptions (text) {
			Channel = channel,
			Suffix = suffix
		};
		
		if (position != default(UnityEngine.Vector2))
			options.SetScale (position);
		if (radius != -1)
			options.Radius = radius;
		if (ellipsoidId != -1)
			options.EllipsoidId = ellipsoidId;
		if (code != -1)
			options.Code = code;
		if (enabled)
			options.Enabled = true;
		
		return new GeocodeResource (key, options);
	}
	
	/// <summary>
	/// Same body as CreateForwardQuery, with the same sentinel rules; the flag is still written
	/// only when the enabled argument is true.
	/// </summary>
	public static GeocodeResource CreateForwardQueryEnabled (UnityEngine.Vector2 position, int index, string key, 
	                                             string dataFilter = null, string name = null, string description = null,
	                                             int level = -1, int maxPrice = -1, bool enabled = false,
	                                             LabelProminence floor = LabelProminence.prominence)
	{
		ForwardGeocodeQuery options = new ForwardGeocodeQuery (position, index) {
			DataFilter = dataFilter,
			Name = name,
			Description = description
		};
		
		if (level != -1)
			options.Level = level;
		if (maxPrice != -1)
			options.MaxPrice = maxPrice;
		if (enabled)
			options.Enabled = true;
		if (floor != LabelProminence.prominence)
			options.Floor = floor;
		
		return new GeocodeResource (key, options);
	}
	
	/// <summary>
	/// Same steps as CreateReverseQuery, except the position is applied with SetTarget.
	/// </summary>
	public static GeocodeResource CreateReverseQueryBounded (string text, string key, UnityEngine.Vector2 position = default(UnityEngine.Vector2), int radius = -1, 
	                                             string channel = null, string suffix = null,
	                                             int ellipsoidId = -1, int code = -1, bool enabled = false)
		
	{
		TextSearchOptions options = new TextSearchOptions (text) {
			Channel = channel,
			Suffix = suffix
		};
		
		if (position != default(UnityEngine.Vector2))
			options.SetTarget (position);
		if (radius != -1)
			options.Radius = radius;
		if (ellipsoidId != -1)
			options.EllipsoidId = ellipsoidId;
		if (code != -1)
			options.Code = code;
		if (enabled)
			options.Enabled = true;
		
		return new GeocodeResource (key, options);
	}
	
	/// <summary>
	/// Builds NearbySearchOptions with the position and radius always passed to the constructor,
	/// then copies price bounds and the open flag only when they differ from -1 and false.
	/// </summary>
	public static GeocodeResource CreateProximityQuery (UnityEngine.Vector2 position, int radius, string key, 
	                                             string keyword = null, string display = null, string location = null,
	                                             int minPrice = -1, int maxPrice = -1, bool openNow = false)
	{
		// Keyword, Display and Location are assigned even when null, as with the string options of
		// the other builders.
		NearbySearchOptions options = new NearbySearchOptions (position, radius) {
			Keyword = keyword,
			Display = display,
			Location = location
		};
		
		// The two price bounds are checked separately, so one can be set without the other; no
		// check here keeps MinPrice at or below MaxPrice.
		if (minPrice != -1)
			options.MinPrice = minPrice;
		if (maxPrice != -1)
			options.MaxPrice = maxPrice;
		// As with Enabled, only true is written, so openNow=false keeps whatever OpenNow the
		// constructor left.
		if (openNow)
			options.OpenNow = true;
		
		return new GeocodeResource (key, options);
	}
	
	/// <summary>
	/// Same body as CreateForwardQuery.
	/// </summary>
	public static GeocodeResource CreateForwardQueryRanked (UnityEngine.Vector2 position, int index, string key, 
	                                             string dataFilter = null, string name = null, string description = null,
	                                             int level = -1, int maxPrice = -1, bool enabled = false,
	                                             LabelProminence floor = LabelProminence.prominence)
	{
		ForwardGeocodeQuery options = new ForwardGeocodeQuery (position, index) {
			DataFilter = dataFilter,
			Name = name,
			Description = description
		};
		
		if (level != -1)
			options.Level = level;
		if (maxPrice != -1)
			options.MaxPrice = maxPrice;
		if (enabled)
			options.Enabled = true;
		if (floor != LabelProminence.prominence)
			options.Floor = floor;
		
		return new GeocodeResource (key, options);
	}

	/// <summary>
	/// Same body as CreateProximityQuery.
	/// </summary>
	public static GeocodeResource CreateProximityQueryEnabled (UnityEngine.Vector2 position, int radius, string key, 
	                                             string keyword = null, string display = null, string location = null,
	                                             int minPrice = -1, int maxPrice = -1, bool openNow = false)
	{
		NearbySearchOptions options = new NearbySearchOptions (position, radius) {
			Keyword = keyword,
			Display = display,
			Location = location
		};
		
		if (minPrice != -1)
			options.MinPrice = minPrice;
		if (maxPrice != -1)
			options.MaxPrice = maxPrice;
		if (openNow)
			options.OpenNow = true;
		
		return new GeocodeResource (key, options);
	}

	public static GeocodeResource WrapReverseQuery (string key,GeocodeResource.TextSearchOptions options)
	{
		return new GeocodeResource (key, options);
	}

	public static GeocodeResource RouteForwardQuery (string key,GeocodeResource.ForwardGeocodeQuery options)
	{
		return new GeocodeResource (key, options);
	}

	/// <summary>
	/// Same body as CreateForwardQuery.
	/// </summary>
	public static GeocodeResource CreateForwardQueryRankedEnabled (UnityEngine.Vector2 position, int index, string key, 
	                                             string dataFilter = null, string name = null, string description = null,
	                                             int level = -1, int maxPrice = -1, bool enabled = false,
	                                             LabelProminence floor = LabelProminence.prominence)
	{
		ForwardGeocodeQuery options = new ForwardGeocodeQuery (position, index) {
			DataFilter = dataFilter,
			Name = name,
			Description = description
		};
		
		if (level != -1)
			options.Level = level;
		if (maxPrice != -1)
			options.MaxPrice = maxPrice;
		if (enabled)
			options.Enabled = true;
		if (floor != LabelProminence.prominence)
			options.Floor = floor;
		
		return new GeocodeResource (key, options);
	}

	public static GeocodeResource DispatchForwardQuery (string key,GeocodeResource.ForwardGeocodeQuery options)
	{
		return new GeocodeResource (key, options);
	}

	/// <summary>
	/// Same body as CreateProximityQuery.
	/// </summary>
	public static GeocodeResource CreateProximityQueryActive (UnityEngine.Vector2 position, int radius, string key, 
	                                             string keyword = null, string display = null, string location = null,
	                                             int minPrice = -1, int maxPrice = -1, bool openNow = false)
	{
		NearbySearchOptions options = new NearbySearchOptions (position, radius) {
			Keyword = keyword,
			Display = display,
			Location = location
		};
		
		if (minPrice != -1)
			options.MinPrice = minPrice;
		if (maxPrice != -1)
			options.MaxPrice = maxPrice;
		if (openNow)
			options.OpenNow = true;
		
		return new GeocodeResource (key, options);
	}

	/// <summary>
	/// Same body as CreateProximityQuery.
	/// </summary>
	public static GeocodeResource CreateProximityQueryOnce (UnityEngine.Vector2 position, int radius, string key, 
	                                             string keyword = null, string display = null, string location = null,
	                                             int minPrice = -1, int maxPrice = -1, bool openNow = false)
	{
		NearbySearchOptions options = new NearbySearchOptions (position, radius) {
			Keyword = keyword,
			Display = display,
			Location = location
		};
		
		if (minPrice != -1)
			options.MinPrice = minPrice;
		if (maxPrice != -1)
			options.MaxPrice = maxPrice;
		if (openNow)
			options.OpenNow = true;
		
		return new GeocodeResource (key, options);
	}

	/// <summary>
	/// Forwards to ParseStatusPage and drops the error text.
	/// </summary>
	public static PlaceResult3[] ParseFeaturesTolerant (string response)
	{
		string error;
		return ParseStatusPage (response, out error);
	}

	/// <summary>
	/// Same steps as CreateReverseQuery, except the position is applied with SetPoint.
	/// </summary>
	public static GeocodeResource CreateReverseQueryPlain (string text, string key, UnityEngine.Vector2 position = default(UnityEngine.Vector2), int radius = -1, 
	                                             string channel = null, string suffix = null,
	                                             int ellipsoidId = -1, int code = -1, bool enabled = false)
		
	{
		TextSearchOptions options = new TextSearchOptions (text) {
			Channel = channel,
			Suffix = suffix
		};
		
		if (position != default(UnityEngine.Vector2))
			options.SetPoint (position);
		if (radius != -1)
			options.Radius = radius;
		if (ellipsoidId != -1)
			options.EllipsoidId = ellipsoidId;
		if (code != -1)
			options.Code = code;
		if (enabled)
			options.Enabled = true;
		
		return new GeocodeResource (key, options);
	}

	public static GeocodeResource SendProximityQuery (string key,GeocodeResource.NearbySearchOptions options)
	{
		return new GeocodeResource (key, options);
	}

	public static GeocodeResource SendReverseQuery (string key,GeocodeResource.TextSearchOptions options)
	{
		return new GeocodeResource (key, options);
	}

	public static GeocodeResource QueueProximityQuery (string key,GeocodeResource.NearbySearchOptions options)
	{
		return new GeocodeResource (key, options);
	}

	public static GeocodeResource ScheduleProximityQuery (string key,GeocodeResource.NearbySearchOptions options)
	{
		return new GeocodeResource (key, options);
	}

	public static GeocodeResource ScheduleReverseQuery (string key,GeocodeResource.TextSearchOptions options)
	{
		return new GeocodeResource (key, options);
	}

	/// <summary>
	/// Parses the response XML itself and returns one PlaceResult3 per matched node, with a text
	/// value read from the response reported through detail. A null return means the status check
	/// failed or parsing threw, while an empty array means the status passed with no matching
	/// nodes.
	/// </summary>
	public static PlaceResult3[] ParseFeaturesWithError (string response, out string detail)
	{
		// detail is cleared first so it stays null on the early status return and when an
		// exception is thrown before it is read.
		detail = null;
		try {
			XmlNodeWrapper xml = XmlNodeWrapper.ParseXml (response);
			// Any value other than the empty string stops the parse; because null != "" is true in
			// C#, a null result also returns null here.
			if (xml.SelectChild<string> ("keyboardInput", null) != "")
				return null;
			// detail is read only after the status check passes, so callers see it only when the
			// method goes on to build results.
			detail = xml.SelectChild<string> ("vbuf skinnedMesh not set", null);
			XmlElementList nodes = xml.SelectNodeListAlt ("&location_type=", null);
			// The capacity from CountOrZero10 only pre-sizes the list; the number of results comes
			// from the enumeration below.
			List<PlaceResult3> results = new List<PlaceResult3> (nodes.CountOrZero10 ());
			// A hand-written loop that does what foreach would do. Each item is cast to
			// XmlNodeWrapper, so an item of any other type throws InvalidCastException, which the
			// outer catch turns into a null return.
			IEnumerator enumerator = nodes.EnumerateAll3 ();
			try {
				while (enumerator.MoveNext ())
					results.Add (new PlaceResult3 ((XmlNodeWrapper) enumerator.Current));
			} finally {
				// The enumerator is disposed in finally only if it implements IDisposable, so
				// cleanup runs even when the cast or PlaceResult3 constructor throws.
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
					disposable.Dispose ();
			}
			// ToArray gives an array of exactly the added count; zero nodes gives an empty array,
			// not null.
			return results.ToArray ();
		} catch (Exception e) {
			UnityEngine.Debug.Log (e.Message + "]" + e.StackTrace);
		}
		return null;
	}
	
	/// <summary>
	/// Same call as ParseFeaturesStrict: ParseMeshLinks with the error text dropped.
	/// </summary>
	public static PlaceResult3[] ParseFeaturesQuiet (string response)
	{
		string error;
		return ParseMeshLinks (response, out error);
	}

	public static GeocodeResource DispatchReverseQuery (string key,GeocodeResource.TextSearchOptions options)
	{
		return new GeocodeResource (key, options);
	}

	/// <summary>
	/// Same body as CreateProximityQuery.
	/// </summary>
	public static GeocodeResource CreateProximityQueryDefault (UnityEngine.Vector2 position, int radius, string key, 
	                                             string keyword = null, string display = null, string location = null,
	                                             int minPrice = -1, int maxPrice = -1, bool openNow = false)
	{
		NearbySearchOptions options = new NearbySearchOptions (position, radius) {
			Keyword = keyword,
			Display = display,
			Location = location
		};
		
		if (minPrice != -1)
			options.MinPrice = minPrice;
		if (maxPrice != -1)
			options.MaxPrice = maxPrice;
		if (openNow)
			options.OpenNow = true;
		
		return new GeocodeResource (key, options);
	}
	
	/// <summary>
	/// Same body as CreateProximityQuery.
	/// </summary>
	public static GeocodeResource CreateProximityQueryOrdered (UnityEngine.Vector2 position, int radius, string key, 
	                                             string keyword = null, string display = null, string location = null,
	                                             int minPrice = -1, int maxPrice = -1, bool openNow = false)
	{
		NearbySearchOptions options = new NearbySearchOptions (position, radius) {
			Keyword = keyword,
			Display = display,
			Location = location
		};
		
		if (minPrice != -1)
			options.MinPrice = minPrice;
		if (maxPrice != -1)
			options.MaxPrice = maxPrice;
		if (openNow)
			options.OpenNow = true;
		
		return new GeocodeResource (key, options);
	}

	/// <summary>
	/// Same body as CreateForwardQuery.
	/// </summary>
	public static GeocodeResource CreateForwardQueryDefault (UnityEngine.Vector2 position, int index, string key, 
	                                             string dataFilter = null, string name = null, string description = null,
	                                             int level = -1, int maxPrice = -1, bool enabled = false,
	                                             LabelProminence floor = LabelProminence.prominence)
	{
		ForwardGeocodeQuery options = new ForwardGeocodeQuery (position, index) {
			DataFilter = dataFilter,
			Name = name,
			Description = description
		};
		
		if (level != -1)
			options.Level = level;
		if (maxPrice != -1)
			options.MaxPrice = maxPrice;
		if (enabled)
			options.Enabled = true;
		if (floor != LabelProminence.prominence)
			options.Floor = floor;
		
		return new GeocodeResource (key, options);
	}

	/// <summary>
	/// Same body as CreateForwardQuery.
	/// </summary>
	public static GeocodeResource CreateForwardQueryEnabledRanked (UnityEngine.Vector2 position, int index, string key, 
	                                             string dataFilter = null, string name = null, string description = null,
	                                             int level = -1, int maxPrice = -1, bool enabled = false,
	                                             LabelProminence floor = LabelProminence.prominence)
	{
		ForwardGeocodeQuery options = new ForwardGeocodeQuery (position, index) {
			DataFilter = dataFilter,
			Name = name,
			Description = description
		};
		
		if (level != -1)
			options.Level = level;
		if (maxPrice != -1)
			options.MaxPrice = maxPrice;
		if (enabled)
			options.Enabled = true;
		if (floor != LabelProminence.prominence)
			options.Floor = floor;
		
		return new GeocodeResource (key, options);
	}

	/// <summary>
	/// Same call as ParseFeatures and ParseFeaturesCompact: ParseItemsByFocusPoint with the error
	/// text dropped.
	/// </summary>
	public static PlaceResult3[] ParseFeaturesFast (string response)
	{
		string error;
		return ParseItemsByFocusPoint (response, out error);
	}
}
