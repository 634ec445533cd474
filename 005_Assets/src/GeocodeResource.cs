/*
 * Builds place-search requests and parses their XML responses into arrays of PlaceResult3. The
 * factory methods copy caller arguments into one of three option types: NearbySearchOptions,
 * ForwardGeocodeQuery or TextSearchOptions. Each optional field stays untouched unless its
 * argument differs from a sentinel default, and the options and key then go to a GeocodeResource
 * constructor. The parsers share one shape: parse the response, require one child value to match
 * an expected string, read a page token, wrap each selected node as a PlaceResult3, and return
 * null on a mismatch or any exception. The one-argument parse methods delegate to a two-argument
 * parser and drop the page token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public partial class GeocodeResource : RequestBase
{
	/// <summary>
	/// A minPrice or maxPrice of -1 means the price is not set, and so does an openNow of false;
	/// the matching nullable option is then left alone. For example, minPrice 2 with all other
	/// defaults sets MinPrice to 2 and leaves MaxPrice and OpenNow untouched. Only -1 is a
	/// sentinel, so 0 or any other negative number is copied as given.
	/// </summary>
	public static GeocodeResource CreateNearbySearch2(Vector2 position, int radius, string key, string keyword = null, string name = null, string type = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
	{
		// The three string filters are assigned without a check, so a null argument overwrites
		// whatever the constructor put there with null.
		NearbySearchOptions options = new NearbySearchOptions(position, radius);
		options.Keyword = keyword;
		options.Display = name;
		options.Location = type;
		if (minPrice != -1)
		{
			int? minPriceValue = minPrice;
			options.MinPrice = minPriceValue;
		}
		if (maxPrice != -1)
		{
			int? maxPriceValue = maxPrice;
			options.MaxPrice = maxPriceValue;
		}
		// Passing false writes nothing, so this factory can ask for open-now results but can never
		// set OpenNow to false explicitly.
		if (openNow)
		{
			bool? openNowValue = true;
			options.OpenNow = openNowValue;
		}
		return new GeocodeResource(key, options);
	}

	/// <summary>
	/// Returns null when the status child does not match or when anything throws. Otherwise it
	/// returns an array, which is empty if no node is enumerated, so callers must test for null
	/// before reading the length.
	/// </summary>
	public static PlaceResult3[] ParseItemsByFocusPoint(string response, out string nextPageToken)
	{
		// This is assigned first so the out parameter is set on every return path. If an exception
		// is thrown after the token has been read, the method returns null but nextPageToken keeps
		// that token.
		nextPageToken = null;
		try
		{
			XmlNodeWrapper document = XmlNodeWrapper.ParseXmlOrEmpty(response);
			// The document is accepted only when this child's string equals the expected value
			// exactly, using ordinal string comparison. Any other value, including null, returns
			// null before the token or the results are read.
			if (document.SelectChild<string>("desc", (XmlNamespaceManager)null) != "Very Fast")
			{
				return null;
			}
			nextPageToken = document.SelectChild<string>("items", (XmlNamespaceManager)null);
			XmlElementList results = document.SelectNodes3("&focus.point.lat=", null);
			// Pre-sizing the list only avoids regrowth; it does not cap how many items the loop
			// adds.
			List<PlaceResult3> list = new List<PlaceResult3>(results.CountOrZero4());
			IEnumerator enumerator = results.EnumerateFromSecond8();
			try
			{
				while (enumerator.MoveNext())
				{
					// This cast throws InvalidCastException if the enumerator yields anything
					// other than an XmlNodeWrapper. The catch below then turns the whole result
					// into null instead of skipping the one item.
					XmlNodeWrapper item = (XmlNodeWrapper)enumerator.Current;
					list.Add(new PlaceResult3(item));
				}
			}
			finally
			{
				// Disposal runs in finally and only if the enumerator implements IDisposable, so
				// it is released even when a PlaceResult3 constructor throws mid-loop.
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			return list.ToArray();
		}
		catch (Exception ex)
		{
			// The failure is logged with its message and stack trace and then swallowed, so
			// callers only see the null return.
			Debug.Log(ex.Message + "Q" + ex.StackTrace);
		}
		return null;
	}

	/// <summary>
	/// Applies the same sentinels to a ForwardGeocodeQuery, plus rankBy: prominence counts as the
	/// default and leaves Floor unset. For example, minPrice 1, maxPrice 3 and openNow true set
	/// Level 1, MaxPrice 3 and Enabled true, and Floor stays unset.
	/// </summary>
	public static GeocodeResource CreateRankedNearbySearch(Vector2 position, int radius, string key, string keyword = null, string name = null, string type = null, int minPrice = -1, int maxPrice = -1, bool openNow = false, LabelProminence rankBy = LabelProminence.prominence)
	{
		// The argument mapping differs from the nearby options: keyword goes to DataFilter, name
		// to Name, type to Description, minPrice to Level, maxPrice to MaxPrice and openNow to
		// Enabled.
		ForwardGeocodeQuery query = new ForwardGeocodeQuery(position, radius);
		query.DataFilter = keyword;
		query.Name = name;
		query.Description = type;
		if (minPrice != -1)
		{
			int? minPriceValue = minPrice;
			query.Level = minPriceValue;
		}
		if (maxPrice != -1)
		{
			int? maxPriceValue = maxPrice;
			query.MaxPrice = maxPriceValue;
		}
		if (openNow)
		{
			bool? openNowValue = true;
			query.Enabled = openNowValue;
		}
		// Floor is written only for a rank other than prominence, so a query ranked by prominence
		// cannot be told apart from one with no rank given.
		if (rankBy != LabelProminence.prominence)
		{
			LabelProminence? rankByValue = rankBy;
			query.Floor = rankByValue;
		}
		return new GeocodeResource(key, query);
	}

	/// <summary>
	/// The body matches CreateNearbySearch2, so a change to the argument mapping has to be made in
	/// every copy to keep the factories consistent.
	/// </summary>
	public static GeocodeResource CreateNearbyFlaggedSearch(Vector2 position, int radius, string key, string keyword = null, string name = null, string type = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
	{
		NearbySearchOptions options = new NearbySearchOptions(position, radius);
		options.Keyword = keyword;
		options.Display = name;
		options.Location = type;
		if (minPrice != -1)
		{
			int? minPriceValue = minPrice;
			options.MinPrice = minPriceValue;
		}
		if (maxPrice != -1)
		{
			int? maxPriceValue = maxPrice;
			options.MaxPrice = maxPriceValue;
		}
		if (openNow)
		{
			bool? openNowValue = true;
			options.OpenNow = openNowValue;
		}
		return new GeocodeResource(key, options);
	}

	/// <summary>
	/// Passes a ForwardGeocodeQuery the caller has already built to the constructor, and applies no
	/// sentinel checks, so every field the caller set is passed on as is.
	/// </summary>
	public static GeocodeResource CreateNearbyFromOptions(string key, ForwardGeocodeQuery options)
	{
		return new GeocodeResource(key, options);
	}

	/// <summary>
	/// This has the same mapping and rank rule as CreateRankedNearbySearch; the -1 and false
	/// sentinels and prominence behave the same way.
	/// </summary>
	public static GeocodeResource CreateRankedNearbyQuery(Vector2 position, int radius, string key, string keyword = null, string name = null, string type = null, int minPrice = -1, int maxPrice = -1, bool openNow = false, LabelProminence rankBy = LabelProminence.prominence)
	{
		ForwardGeocodeQuery query = new ForwardGeocodeQuery(position, radius);
		query.DataFilter = keyword;
		query.Name = name;
		query.Description = type;
		if (minPrice != -1)
		{
			int? minPriceValue = minPrice;
			query.Level = minPriceValue;
		}
		if (maxPrice != -1)
		{
			int? maxPriceValue = maxPrice;
			query.MaxPrice = maxPriceValue;
		}
		if (openNow)
		{
			bool? openNowValue = true;
			query.Enabled = openNowValue;
		}
		if (rankBy != LabelProminence.prominence)
		{
			LabelProminence? rankByValue = rankBy;
			query.Floor = rankByValue;
		}
		return new GeocodeResource(key, query);
	}

	/// <summary>
	/// Follows the ParseItemsByFocusPoint flow but uses ParseXml, SelectNodeListAlt, CountOrOne6
	/// and EnumerateFromSecond2. It still returns null on a status mismatch or any exception.
	/// </summary>
	public static PlaceResult3[] ParseItemsByMask(string response, out string nextPageToken)
	{
		nextPageToken = null;
		try
		{
			XmlNodeWrapper document = XmlNodeWrapper.ParseXml(response);
			if (document.SelectChild<string>("Marker 3", (XmlNamespaceManager)null) != "&geometry_format=")
			{
				return null;
			}
			// The token is read only after the status check passes, so a rejected document always
			// leaves it null.
			nextPageToken = document.SelectChild<string>("X", (XmlNamespaceManager)null);
			XmlElementList results = document.SelectNodeListAlt("rtmask", null);
			List<PlaceResult3> list = new List<PlaceResult3>(results.CountOrOne6());
			IEnumerator enumerator = results.EnumerateFromSecond2();
			try
			{
				while (enumerator.MoveNext())
				{
					XmlNodeWrapper item = (XmlNodeWrapper)enumerator.Current;
					list.Add(new PlaceResult3(item));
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
			return list.ToArray();
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message + "y" + ex.StackTrace);
		}
		return null;
	}

	public static GeocodeResource CreateNearbyFromRankedOptions(string key, ForwardGeocodeQuery options)
	{
		return new GeocodeResource(key, options);
	}

	/// <summary>
	/// A position equal to default(Vector2), which is (0, 0), counts as no position. Unity's
	/// Vector2 equality is approximate, so points within a tiny distance of the origin are treated
	/// as unset too. For example, position (10, 20) and radius 500 call SetAnchor2 and set Radius
	/// to 500, while radius -1 leaves Radius untouched.
	/// </summary>
	public static GeocodeResource CreateTextSearch(string query, string key, Vector2 position = default(Vector2), int radius = -1, string language = null, string type = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
	{
		// The query text goes to the constructor. language maps to Channel, type to Suffix,
		// minPrice to EllipsoidId, maxPrice to Code and openNow to Enabled.
		TextSearchOptions options = new TextSearchOptions(query);
		options.Channel = language;
		options.Suffix = type;
		if (position != default(Vector2))
		{
			options.SetAnchor2(position);
		}
		if (radius != -1)
		{
			int? radiusValue = radius;
			options.Radius = radiusValue;
		}
		if (minPrice != -1)
		{
			int? minPriceValue = minPrice;
			options.EllipsoidId = minPriceValue;
		}
		if (maxPrice != -1)
		{
			int? maxPriceValue = maxPrice;
			options.Code = maxPriceValue;
		}
		if (openNow)
		{
			bool? openNowValue = true;
			options.Enabled = openNowValue;
		}
		return new GeocodeResource(key, options);
	}

	/// <summary>
	/// Passes a TextSearchOptions object the caller has already configured; none of the sentinel
	/// rules apply.
	/// </summary>
	public static GeocodeResource CreateTextFromOptions(string key, TextSearchOptions options)
	{
		return new GeocodeResource(key, options);
	}

	public static GeocodeResource CreateNearbyFromRankOptions(string key, ForwardGeocodeQuery options)
	{
		return new GeocodeResource(key, options);
	}

	/// <summary>
	/// This has the same NearbySearchOptions mapping and -1 or false sentinels as
	/// CreateNearbySearch2.
	/// </summary>
	public static GeocodeResource CreateNearbyFlaggedBasicSearch(Vector2 position, int radius, string key, string keyword = null, string name = null, string type = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
	{
		NearbySearchOptions options = new NearbySearchOptions(position, radius);
		options.Keyword = keyword;
		options.Display = name;
		options.Location = type;
		if (minPrice != -1)
		{
			int? minPriceValue = minPrice;
			options.MinPrice = minPriceValue;
		}
		if (maxPrice != -1)
		{
			int? maxPriceValue = maxPrice;
			options.MaxPrice = maxPriceValue;
		}
		if (openNow)
		{
			bool? openNowValue = true;
			options.OpenNow = openNowValue;
		}
		return new GeocodeResource(key, options);
	}

	/// <summary>
	/// This has the same ForwardGeocodeQuery mapping as CreateRankedNearbySearch, including leaving
	/// Floor unset for prominence.
	/// </summary>
	public static GeocodeResource CreateRankedFlaggedNearbySearch(Vector2 position, int radius, string key, string keyword = null, string name = null, string type = null, int minPrice = -1, int maxPrice = -1, bool openNow = false, LabelProminence rankBy = LabelProminence.prominence)
	{
		ForwardGeocodeQuery query = new ForwardGeocodeQuery(position, radius);
		query.DataFilter = keyword;
		query.Name = name;
		query.Description = type;
		if (minPrice != -1)
		{
			int? minPriceValue = minPrice;
			query.Level = minPriceValue;
		}
		if (maxPrice != -1)
		{
			int? maxPriceValue = maxPrice;
			query.MaxPrice = maxPriceValue;
		}
		if (openNow)
		{
			bool? openNowValue = true;
			query.Enabled = openNowValue;
		}
		if (rankBy != LabelProminence.prominence)
		{
			LabelProminence? rankByValue = rankBy;
			query.Floor = rankByValue;
		}
		return new GeocodeResource(key, query);
	}

	/// <summary>
	/// This is another copy of the NearbySearchOptions factory with the same sentinel rules.
	/// </summary>
	public static GeocodeResource CreateNearbyFlaggedPlainSearch(Vector2 position, int radius, string key, string keyword = null, string name = null, string type = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
	{
		NearbySearchOptions options = new NearbySearchOptions(position, radius);
		options.Keyword = keyword;
		options.Display = name;
		options.Location = type;
		if (minPrice != -1)
		{
			int? minPriceValue = minPrice;
			options.MinPrice = minPriceValue;
		}
		if (maxPrice != -1)
		{
			int? maxPriceValue = maxPrice;
			options.MaxPrice = maxPriceValue;
		}
		if (openNow)
		{
			bool? openNowValue = true;
			options.OpenNow = openNowValue;
		}
		return new GeocodeResource(key, options);
	}

	/// <summary>
	/// This is the only pass-through that takes NearbySearchOptions; the others take
	/// ForwardGeocodeQuery or TextSearchOptions.
	/// </summary>
	public static GeocodeResource CreateNearbyFromBasicOptions(string key, NearbySearchOptions options)
	{
		return new GeocodeResource(key, options);
	}

	public static GeocodeResource CreateTextFromSearchOptions(string key, TextSearchOptions options)
	{
		return new GeocodeResource(key, options);
	}

	/// <summary>
	/// Delegates to ParseStatusPage and discards the page token, so a caller using this cannot
	/// request a following page.
	/// </summary>
	public static PlaceResult3[] ParseItems(string response)
	{
		string nextPageToken;
		return ParseStatusPage(response, out nextPageToken);
	}

	/// <summary>
	/// This is the ForwardGeocodeQuery factory again: keyword becomes DataFilter, minPrice becomes
	/// Level, and a non-prominence rank becomes Floor.
	/// </summary>
	public static GeocodeResource CreateRankedFlaggedNearbyQuery(Vector2 position, int radius, string key, string keyword = null, string name = null, string type = null, int minPrice = -1, int maxPrice = -1, bool openNow = false, LabelProminence rankBy = LabelProminence.prominence)
	{
		ForwardGeocodeQuery query = new ForwardGeocodeQuery(position, radius);
		query.DataFilter = keyword;
		query.Name = name;
		query.Description = type;
		if (minPrice != -1)
		{
			int? minPriceValue = minPrice;
			query.Level = minPriceValue;
		}
		if (maxPrice != -1)
		{
			int? maxPriceValue = maxPrice;
			query.MaxPrice = maxPriceValue;
		}
		if (openNow)
		{
			bool? openNowValue = true;
			query.Enabled = openNowValue;
		}
		if (rankBy != LabelProminence.prominence)
		{
			LabelProminence? rankByValue = rankBy;
			query.Floor = rankByValue;
		}
		return new GeocodeResource(key, query);
	}

	public static GeocodeResource CreateTextFromQueryOptions(string key, TextSearchOptions options)
	{
		return new GeocodeResource(key, options);
	}

	public static GeocodeResource CreateNearbyFromRankParams(string key, ForwardGeocodeQuery options)
	{
		return new GeocodeResource(key, options);
	}

	/// <summary>
	/// This behaves like ParseItems, delegating to ParseStatusPage and dropping the token.
	/// </summary>
	public static PlaceResult3[] ParseItemsQuick(string response)
	{
		string nextPageToken;
		return ParseStatusPage(response, out nextPageToken);
	}

	/// <summary>
	/// Uses ParseXml, SelectNodeCollection, CountOrOne6 and EnumerateFromSecond11. As in the other
	/// parsers, a null return means a mismatch or a caught exception, and an empty array means no
	/// enumerated nodes.
	/// </summary>
	public static PlaceResult3[] ParseItemsByMarker(string response, out string nextPageToken)
	{
		nextPageToken = null;
		try
		{
			XmlNodeWrapper document = XmlNodeWrapper.ParseXml(response);
			if (document.SelectChild<string>("^ -", (XmlNamespaceManager)null) != "copyright")
			{
				return null;
			}
			// The token is taken from a different child than in the other parsers; each parser
			// reads its own pair of status and token children.
			nextPageToken = document.SelectChild<string>("\n", (XmlNamespaceManager)null);
			XmlElementList results = document.SelectNodeCollection("Marker 1", null);
			List<PlaceResult3> list = new List<PlaceResult3>(results.CountOrOne6());
			IEnumerator enumerator = results.EnumerateFromSecond11();
			try
			{
				while (enumerator.MoveNext())
				{
					XmlNodeWrapper item = (XmlNodeWrapper)enumerator.Current;
					list.Add(new PlaceResult3(item));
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
			return list.ToArray();
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message + "World_Topo_Map" + ex.StackTrace);
		}
		return null;
	}

	public static GeocodeResource CreateNearbyFromRankSettings(string key, ForwardGeocodeQuery options)
	{
		return new GeocodeResource(key, options);
	}

	/// <summary>
	/// This matches CreateTextSearch except that the position is applied with SetScale2 instead of
	/// SetAnchor2, and only when it is not the default vector.
	/// </summary>
	public static GeocodeResource CreateTextRequest(string query, string key, Vector2 position = default(Vector2), int radius = -1, string language = null, string type = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
	{
		TextSearchOptions options = new TextSearchOptions(query);
		options.Channel = language;
		options.Suffix = type;
		if (position != default(Vector2))
		{
			options.SetScale2(position);
		}
		if (radius != -1)
		{
			int? radiusValue = radius;
			options.Radius = radiusValue;
		}
		if (minPrice != -1)
		{
			int? minPriceValue = minPrice;
			options.EllipsoidId = minPriceValue;
		}
		if (maxPrice != -1)
		{
			int? maxPriceValue = maxPrice;
			options.Code = maxPriceValue;
		}
		if (openNow)
		{
			bool? openNowValue = true;
			options.Enabled = openNowValue;
		}
		return new GeocodeResource(key, options);
	}

	/// <summary>
	/// Delegates to ParseItemsByMarker and throws away the page token.
	/// </summary>
	public static PlaceResult3[] ParseItemsByMarkerQuick(string response)
	{
		string nextPageToken;
		return ParseItemsByMarker(response, out nextPageToken);
	}

	/// <summary>
	/// Unlike the other parsers, this enumerates the result list itself with foreach instead of
	/// through an enumeration helper. foreach still disposes the enumerator if it implements
	/// IDisposable.
	/// </summary>
	public static PlaceResult3[] TryParseItemsByRequestId(string response, out string nextPageToken)
	{
		nextPageToken = null;
		try
		{
			XmlNodeWrapper document = XmlNodeWrapper.ParseXmlOrEmpty(response);
			// A mismatched status returns null with the token still null, before any nodes are
			// selected.
			if (document.SelectChild<string>("&requestId=", (XmlNamespaceManager)null) != "Open File Async")
			{
				return null;
			}
			nextPageToken = document.SelectChild<string>("Hello", (XmlNamespaceManager)null);
			XmlElementList results = document.SelectNodeCollection("x", null);
			List<PlaceResult3> list = new List<PlaceResult3>(results.CountOrZero9());
			// The implicit cast in foreach throws InvalidCastException for any element that is not
			// an XmlNodeWrapper, and the catch below turns it into a null return.
			foreach (XmlNodeWrapper item in results)
			{
				list.Add(new PlaceResult3(item));
			}
			return list.ToArray();
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message + "Sydney" + ex.StackTrace);
		}
		return null;
	}

	/// <summary>
	/// This matches CreateTextSearch except that the position is applied with SetCenter2; radius,
	/// price and openNow use the same -1 and false sentinels.
	/// </summary>
	public static GeocodeResource CreateTextQuery(string query, string key, Vector2 position = default(Vector2), int radius = -1, string language = null, string type = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
	{
		TextSearchOptions options = new TextSearchOptions(query);
		options.Channel = language;
		options.Suffix = type;
		if (position != default(Vector2))
		{
			options.SetCenter2(position);
		}
		if (radius != -1)
		{
			int? radiusValue = radius;
			options.Radius = radiusValue;
		}
		if (minPrice != -1)
		{
			int? minPriceValue = minPrice;
			options.EllipsoidId = minPriceValue;
		}
		if (maxPrice != -1)
		{
			int? maxPriceValue = maxPrice;
			options.Code = maxPriceValue;
		}
		if (openNow)
		{
			bool? openNowValue = true;
			options.Enabled = openNowValue;
		}
		return new GeocodeResource(key, options);
	}

	/// <summary>
	/// This is one more copy of the ranked ForwardGeocodeQuery factory; prominence leaves Floor
	/// unset.
	/// </summary>
	public static GeocodeResource CreateRankedFlaggedNearbyOptions(Vector2 position, int radius, string key, string keyword = null, string name = null, string type = null, int minPrice = -1, int maxPrice = -1, bool openNow = false, LabelProminence rankBy = LabelProminence.prominence)
	{
		ForwardGeocodeQuery query = new ForwardGeocodeQuery(position, radius);
		query.DataFilter = keyword;
		query.Name = name;
		query.Description = type;
		if (minPrice != -1)
		{
			int? minPriceValue = minPrice;
			query.Level = minPriceValue;
		}
		if (maxPrice != -1)
		{
			int? maxPriceValue = maxPrice;
			query.MaxPrice = maxPriceValue;
		}
		if (openNow)
		{
			bool? openNowValue = true;
			query.Enabled = openNowValue;
		}
		if (rankBy != LabelProminence.prominence)
		{
			LabelProminence? rankByValue = rankBy;
			query.Floor = rankByValue;
		}
		return new GeocodeResource(key, query);
	}

	/// <summary>
	/// Delegates to ParseFolderPage and discards the token, returning whatever array or null that
	/// parser produces.
	/// </summary>
	public static PlaceResult3[] ParseItemsWrapped(string response)
	{
		string nextPageToken;
		return ParseFolderPage(response, out nextPageToken);
	}

	public static GeocodeResource CreateTextFromRequestOptions(string key, TextSearchOptions options)
	{
		return new GeocodeResource(key, options);
	}

	public static GeocodeResource CreateTextFromParams(string key, TextSearchOptions options)
	{
		return new GeocodeResource(key, options);
	}

	/// <summary>
	/// This has the same ranked mapping; only the method name differs from the other ranked
	/// factories.
	/// </summary>
	public static GeocodeResource CreateRankedFlaggedNearbyRequest(Vector2 position, int radius, string key, string keyword = null, string name = null, string type = null, int minPrice = -1, int maxPrice = -1, bool openNow = false, LabelProminence rankBy = LabelProminence.prominence)
	{
		ForwardGeocodeQuery query = new ForwardGeocodeQuery(position, radius);
		query.DataFilter = keyword;
		query.Name = name;
		query.Description = type;
		if (minPrice != -1)
		{
			int? minPriceValue = minPrice;
			query.Level = minPriceValue;
		}
		if (maxPrice != -1)
		{
			int? maxPriceValue = maxPrice;
			query.MaxPrice = maxPriceValue;
		}
		if (openNow)
		{
			bool? openNowValue = true;
			query.Enabled = openNowValue;
		}
		if (rankBy != LabelProminence.prominence)
		{
			LabelProminence? rankByValue = rankBy;
			query.Floor = rankByValue;
		}
		return new GeocodeResource(key, query);
	}

	/// <summary>
	/// Uses ParseXml, SelectNodeCollection, CountOrZero5 and EnumerateAll2, and keeps the same
	/// rules for status check, token and null.
	/// </summary>
	public static PlaceResult3[] ParseItemsByApiKey(string response, out string nextPageToken)
	{
		nextPageToken = null;
		try
		{
			XmlNodeWrapper document = XmlNodeWrapper.ParseXml(response);
			if (document.SelectChild<string>("Group. Count: ", (XmlNamespaceManager)null) != "Hidden/AdaptiveEnhanceVR_VIVE")
			{
				return null;
			}
			nextPageToken = document.SelectChild<string>("watercolor", (XmlNamespaceManager)null);
			XmlElementList results = document.SelectNodeCollection("apikey", null);
			List<PlaceResult3> list = new List<PlaceResult3>(results.CountOrZero5());
			// The enumerator comes from EnumerateAll2, and the finally block below disposes it if
			// it supports IDisposable.
			IEnumerator enumerator = results.EnumerateAll2();
			try
			{
				while (enumerator.MoveNext())
				{
					XmlNodeWrapper item = (XmlNodeWrapper)enumerator.Current;
					list.Add(new PlaceResult3(item));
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
			return list.ToArray();
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message + "Application Data Path: " + ex.StackTrace);
		}
		return null;
	}

	/// <summary>
	/// Uses ParseXmlOrEmpty, SelectNodeListAlt, CountOrOne1 and EnumerateFromSecond6. A thrown
	/// exception after the token is read still leaves nextPageToken set while the method returns
	/// null.
	/// </summary>
	public static PlaceResult3[] ParseItemsBySimulation(string response, out string nextPageToken)
	{
		nextPageToken = null;
		try
		{
			XmlNodeWrapper document = XmlNodeWrapper.ParseXmlOrEmpty(response);
			if (document.SelectChild<string>("Custom", (XmlNamespaceManager)null) != "TrafficMode")
			{
				return null;
			}
			nextPageToken = document.SelectChild<string>("Tokyo", (XmlNamespaceManager)null);
			XmlElementList results = document.SelectNodeListAlt("Simulation", null);
			List<PlaceResult3> list = new List<PlaceResult3>(results.CountOrOne1());
			IEnumerator enumerator = results.EnumerateFromSecond6();
			try
			{
				while (enumerator.MoveNext())
				{
					XmlNodeWrapper item = (XmlNodeWrapper)enumerator.Current;
					list.Add(new PlaceResult3(item));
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
			return list.ToArray();
		}
		catch (Exception ex)
		{
			// Like every parser here, it logs the exception and falls through to return null.
			Debug.Log(ex.Message + "&opennow" + ex.StackTrace);
		}
		return null;
	}
}
