/*
 * Builds geocoding requests for the Google Maps geocode XML endpoint and parses the XML it
 * returns. Option objects, a text query or a position query that share one base, append their
 * parameters to a base URL. A constructor or StartGeocodeRequest then wraps that URL in a
 * DownloadRequest and hooks its completion to Complete. The public option constructors only store
 * options, and StartGeocodeRequest sends them later. The protected and private constructors start
 * the download at once. Static helpers turn a response string into a location vector or an array
 * of results, and can move the shared map to a parsed location.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class MapRequest : LoadOperation
{
    /// <summary>
    /// Each constructor sets at most one of these two fields. When both are set,
    /// StartGeocodeRequest uses TextQuery.
    /// </summary>
    public readonly TextQueryOptions TextQuery;
    public readonly PositionQueryOptions PositionQuery;

    public static MapRequest CreateGeocodeRequest(RequestOptions requestParams) => new MapRequest(requestParams);

    /// <summary>
    /// Vector2.zero means the parse failed, so a location of exactly (0,0) never moves the map.
    /// </summary>
    public static void NavigateToLocation(string response)
    {
        Vector2 position = ParseGeometryLocation(response);
        if (position != Vector2.zero)
        {
            OnlineMaps.instance.position = position;
        }
    }

    /// <summary>
    /// Reads the first //geometry/location node. It returns Vector2.zero when that node is missing
    /// or when any exception is thrown while parsing.
    /// </summary>
    public static Vector2 ParseGeometryLocation(string response)
    {
        try
        {
            XmlElementWrapper locationNode = XmlElementWrapper.ParseXmlLogged(response).SelectValue("//geometry/location");
            if (locationNode.IsNotAttached) return Vector2.zero;
            return XmlElementWrapper.ReadLngLatVector(locationNode);
        }
        catch
        {
        }

        return Vector2.zero;
    }

	public MapRequest(Vector2 location, string apiKey = null)
    {
        PositionQuery = new PositionQueryOptions(location) { ApiKey = apiKey };
    }

    public void StartGeocodeRequest()
    {
        // The request only starts from Idle, so a second call after the download has started does
        // nothing.
        if (State2 != OperationState.Idle) return;
        State2 = OperationState.downloading;
        StringBuilder url = new StringBuilder("https://maps.googleapis.com/maps/api/geocode/xml?sensor=false");
        // If neither option object is set, the URL keeps only the sensor parameter, and the
        // download still starts.
        if (TextQuery != null) TextQuery.AppendCommonParams(url);
        else if (PositionQuery != null) PositionQuery.AppendCommonParams(url);
        Response = new DownloadRequest(url);
        Response.OnCompleted += Complete;
    }

    /// <summary>
    /// Returns null when the status is not OK or when parsing throws, and logs the exception in
    /// that case. Otherwise it returns an array with one entry per //result node, which may be
    /// empty.
    /// </summary>
    public static LocationNameResult[] ParseGeocodeStatusResults(string response)
    {
        try
        {
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlLogged(response);
            if (xml.SelectValue<string>("//status") != "OK")
            {
                return null;
            }

            List<LocationNameResult> results = new List<LocationNameResult>();
            foreach (XmlElementWrapper node in xml.FindNodes("//result"))
            {
                results.Add(new LocationNameResult(node));
            }
            return results.ToArray();
        }
        catch (Exception exception)
        {
            Debug.Log(exception.Message + "\n" + exception.StackTrace);

        }
        return null;
    }

    /// <summary>
    /// Builds the URL straight from raw strings and takes the key only from the key manager. Only
    /// the address is escaped. The latlng value has its spaces removed, so "40.7, -74.0" becomes
    /// "40.7,-74.0".
    /// </summary>
    protected MapRequest(string address = null, string latlng = null, string lang = null)
    {
        State2 = OperationState.downloading;
        StringBuilder url = new StringBuilder("https://maps.googleapis.com/maps/api/geocode/xml?sensor=false");

        if (!string.IsNullOrEmpty(address))
        {
            url.Append("&address=").Append(DownloadRequest.EscapeUrlSegment(address));
        }
        if (!string.IsNullOrEmpty(latlng))
        {
            url.Append("&latlng=").Append(latlng.Replace(" ", ""));
        }
        if (!string.IsNullOrEmpty(lang))
        {
            url.Append("&language=").Append(lang);
        }
        if (OnlineMapsKeyManager.GoogleMapsEnabled)
        {
            url.Append("&key=").Append(OnlineMapsKeyManager.GoogleMaps());
        }

        Response = new DownloadRequest(url);
        Response.OnCompleted += Complete;
    }

    public MapRequest(string address, string apiKey = null)
    {
        TextQuery = new TextQueryOptions(address) { ApiKey = apiKey };
    }

    /// <summary>
    /// Does the same as NavigateToLocation, including treating a zero vector as no result.
    /// </summary>
    public static void SetPositionFromDistance(string response)
    {
        Vector2 position = ParseGeometryLocation(response);
        if (position != Vector2.zero)
        {
            OnlineMaps.instance.position = position;
        }
    }

    public MapRequest(double latitude, double longitude, string apiKey = null)
    {
        PositionQuery = new PositionQueryOptions(latitude, longitude) { ApiKey = apiKey };
    }

    /// <summary>
    /// Reached through CreateGeocodeRequest. A null argument throws at the AppendCommonParams call.
    /// A PositionQueryOptions with neither coordinates nor a place id also throws there, after
    /// State2 has already been set to downloading.
    /// </summary>
    private MapRequest(RequestOptions requestParams)
    {
        State2 = OperationState.downloading;

        if (requestParams is TextQueryOptions)
        {
            TextQuery = (TextQueryOptions)requestParams;
        }
        else if (requestParams is PositionQueryOptions)
        {
            PositionQuery = (PositionQueryOptions)requestParams;
        }

        StringBuilder url = new StringBuilder("https://maps.googleapis.com/maps/api/geocode/xml?sensor=false");
        requestParams.AppendCommonParams(url);

        Response = new DownloadRequest(url);
        Response.OnCompleted += Complete;
    }

	public abstract class RequestOptions
	{
		public string ApiKey;
		public string Language;
		public string ClientId;
		public string Signature;

		/// <summary>
		/// An explicit ApiKey takes priority over the key manager's key. Language, client and
		/// signature are appended unescaped.
		/// </summary>
		internal virtual void AppendCommonParams(StringBuilder url)
		{
			if (!string.IsNullOrEmpty(ApiKey)) url.Append("&key=").Append(ApiKey);
			else if (OnlineMapsKeyManager.GoogleMapsEnabled) url.Append("&key=").Append(OnlineMapsKeyManager.GoogleMaps());

			if (!string.IsNullOrEmpty(Language)) url.Append("&language=").Append(Language);
			if (!string.IsNullOrEmpty(ClientId)) url.Append("&client=").Append(ClientId);
			if (!string.IsNullOrEmpty(Signature)) url.Append("&signature=").Append(Signature);
		}
	}

	public class TextQueryOptions : RequestOptions
	{
		public string Address;
		public string Components;
		public Bounds2 Bounds;
		public string Region;

		public TextQueryOptions()
		{
		}

		public TextQueryOptions(string address)
		{
			Address = address;
		}

		internal override void AppendCommonParams(StringBuilder url)
		{
			base.AppendCommonParams(url);

			if (!string.IsNullOrEmpty(Address)) url.Append("&address=").Append(DownloadRequest.EscapeUrlSegment(Address));
			if (!string.IsNullOrEmpty(Components)) url.Append("&components=").Append(Components);
			// Writes the bounds in the order Height,X|Y,Width, formatting each number with the
			// shared InvariantNumberFormat.
			if (Bounds != null) url.Append("&bounds=").Append(Bounds.Height.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(Bounds.X.ToString(MapGeometry.InvariantNumberFormat)).Append("|").Append(Bounds.Y.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(Bounds.Width.ToString(MapGeometry.InvariantNumberFormat));
			if (!string.IsNullOrEmpty(Region)) url.Append("&region=").Append(Region);
		}
	}

	public class PositionQueryOptions : RequestOptions
	{
		public double? Latitude;
		public double? Longitude;
		public string PlaceId;
		public string ResultType;
		public string LocationType;

		/// <summary>
		/// The vector's x is stored as longitude and its y as latitude, going from float to double.
		/// </summary>
		public PositionQueryOptions(Vector2 position)
		{
			Position = position;
		}

		public PositionQueryOptions(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public PositionQueryOptions(string placeId)
		{
			PlaceId = placeId;
		}

		internal override void AppendCommonParams(StringBuilder url)
		{
			base.AppendCommonParams(url);

			// Coordinates take priority over PlaceId, and both latitude and longitude must be
			// present. If neither coordinates nor a place id are given, this throws before any
			// result_type or location_type is added.
			if (Latitude.HasValue && Longitude.HasValue) url.Append("&latlng=").Append(Latitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(Longitude.Value.ToString(MapGeometry.InvariantNumberFormat));
			else if (!string.IsNullOrEmpty(PlaceId)) url.Append("&place_id=").Append(PlaceId);
			else throw new Exception("You must specify latitude and longitude, location, or placeId.");

			if (!string.IsNullOrEmpty(ResultType)) url.Append("&result_type=").Append(ResultType);
			if (!string.IsNullOrEmpty(LocationType)) url.Append("&location_type=").Append(LocationType);
		}

		/// <summary>
		/// The getter always returns a vector and uses 0 for a missing part, for example a latitude
		/// of 51.5 with no longitude gives (0, 51.5). Setting null clears both coordinates.
		/// </summary>
		public Vector2? Position { get { return new Vector2(Longitude.HasValue ? (float)Longitude.Value : 0, Latitude.HasValue ? (float)Latitude.Value : 0); } set { if (value.HasValue) { Longitude = value.Value.x; Latitude = value.Value.y; } else { Latitude = null; Longitude = null; } } }
	}
}
