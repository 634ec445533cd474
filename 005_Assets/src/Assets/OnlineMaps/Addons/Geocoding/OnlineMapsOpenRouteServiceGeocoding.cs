/*
 * Builds OpenRouteService geocoding URLs for a free-text search or a reverse lookup at a
 * coordinate, starts a download for each, and deserializes the JSON reply into a feature
 * collection. The public static factories call one of two private constructors. Each constructor
 * appends the path and an API key, using the options' key when it is set and the key manager's
 * otherwise. It then appends the required query fields, followed by any option fields through
 * AppendQuery. The resulting DownloadRequest is stored in Response, with Complete subscribed to
 * its OnCompleted event.
 */
using System;
using System.Text;

/// <summary>
/// OpenRouteService geocoding
/// </summary>
public class GeocodeRequest2 : LoadOperation
{
    private const string BaseURL = "https://api.openrouteservice.org/geocode/";

    /// <summary>
    /// Null or empty text throws from the constructor. With null parameters, only api_key and text
    /// are sent.
    /// </summary>
    public static GeocodeRequest2 SearchGeocode1(string text, SearchOptions parameters = null)
    {
        return new GeocodeRequest2(text, parameters);
    }

    public static GeoFeatureCollection ParseResponse1(string response)
    {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeocodeRequest2 ReverseGeocode1(OnlineMapsVector2d position, ReverseOptions parameters = null)
    {
        return new GeocodeRequest2(position, parameters);
    }

    /// <summary>
    /// Identical to ParseResponse1, so either can parse search or reverse replies.
    /// </summary>
    public static GeoFeatureCollection ParseResponse2(string response)
    {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    private GeocodeRequest2(OnlineMapsVector2d position, GeocodeOptions parameters = null)
    {
        StringBuilder url = new StringBuilder(BaseURL);
        url.Append("reverse?");

        string defaultKey = OnlineMapsKeyManager.OpenRouteService();

        url.Append("api_key=");
        if (parameters != null && !string.IsNullOrEmpty(parameters.ApiKey)) url.Append(parameters.ApiKey);
        else url.Append(defaultKey);

        // x is sent as longitude and y as latitude, formatted with the invariant format so no
        // decimal comma enters the URL. For example, (13.4, 52.5) gives
        // point.lon=13.4&point.lat=52.5.
        url.Append("&point.lon=").Append(position.x.ToString(MapGeometry.InvariantNumberFormat));
        url.Append("&point.lat=").Append(position.y.ToString(MapGeometry.InvariantNumberFormat));
        // Every option field is written with a leading '&', so options must come after api_key,
        // which directly follows the '?'.
        if (parameters != null) parameters.AppendQuery(url);

        Response = new DownloadRequest(url.ToString());
        Response.OnCompleted += Complete;
    }

    private GeocodeRequest2(string text, GeocodeOptions parameters = null)
    {
        // The check runs before any URL is built, so no request is created for empty text.
        if (String.IsNullOrEmpty(text)) throw new Exception("Text cannot be null or empty.");

        StringBuilder url = new StringBuilder(BaseURL);
        url.Append("search?");

        string defaultKey = OnlineMapsKeyManager.OpenRouteService();

        url.Append("api_key=");
        if (parameters != null && !string.IsNullOrEmpty(parameters.ApiKey)) url.Append(parameters.ApiKey);
        else url.Append(defaultKey);

        // The user's text is escaped, but option strings in AppendQuery are appended as given.
        url.Append("&text=").Append(DownloadRequest.EscapeUrlSegment(text));
        if (parameters != null) parameters.AppendQuery(url);

        Response = new DownloadRequest(url.ToString());
        Response.OnCompleted += Complete;
    }

    public abstract class GeocodeOptions
    {
        public string ApiKey;

        public string Sources;
        public string Layers;
        public string BoundaryCountry;
        public int? Size;
        public string BoundaryGid;

        /// <summary>
        /// Null or empty strings and a null Size are skipped, so a new options object adds nothing
        /// to the query.
        /// </summary>
        public virtual void AppendQuery(StringBuilder str)
        {
            if (!string.IsNullOrEmpty(Sources)) str.Append("&sources=").Append(Sources);
            if (!string.IsNullOrEmpty(Layers)) str.Append("&layers=").Append(Layers);
            if (!string.IsNullOrEmpty(BoundaryCountry)) str.Append("&boundary.country=").Append(BoundaryCountry);
            if (Size.HasValue) str.Append("&size=").Append(Size.Value);
            if (!string.IsNullOrEmpty(BoundaryGid)) str.Append("&boundary.gid=").Append(BoundaryGid);
        }
    }

    public class SearchOptions : GeocodeOptions
    {
        /// <summary>
        /// DefaultRadius is sent only when BoundsCircle is set, since BoundsCircle supplies the
        /// circle's center.
        /// </summary>
        public float DefaultRadius = 50f;
        public OnlineMapsVector2d? FocusPoint;
        public OnlineMapsVector2d? BoundsMin;
        public OnlineMapsVector2d? BoundsMax;
        public OnlineMapsVector2d? BoundsCircle;

        public override void AppendQuery(StringBuilder str)
        {
            base.AppendQuery(str);

            // Here latitude (y) comes before longitude (x), unlike the reverse constructor's point
            // order.
            if (FocusPoint.HasValue) str.Append("&focus.point.lat=").Append(FocusPoint.Value.y.ToString(MapGeometry.InvariantNumberFormat)).Append("&focus.point.lon=").Append(FocusPoint.Value.x.ToString(MapGeometry.InvariantNumberFormat));
            if (BoundsMin.HasValue) str.Append("&boundary.rect.min_lat=").Append(BoundsMin.Value.y.ToString(MapGeometry.InvariantNumberFormat)).Append("&boundary.rect.min_lon=").Append(BoundsMin.Value.x.ToString(MapGeometry.InvariantNumberFormat));
            if (BoundsMax.HasValue) str.Append("&boundary.rect.max_lat=").Append(BoundsMax.Value.y.ToString(MapGeometry.InvariantNumberFormat)).Append("&boundary.rect.max_lon=").Append(BoundsMax.Value.x.ToString(MapGeometry.InvariantNumberFormat));
            if (BoundsCircle.HasValue) str.Append("&boundary.circle.lat=").Append(BoundsCircle.Value.y.ToString(MapGeometry.InvariantNumberFormat)).Append("&boundary.circle.lon=").Append(BoundsCircle.Value.x.ToString(MapGeometry.InvariantNumberFormat)).Append("&boundary.circle.radius=").Append(DefaultRadius.ToString(MapGeometry.InvariantNumberFormat));
        }
    }

    public class ReverseOptions : GeocodeOptions
    {
        /// <summary>
        /// When set, Radius adds boundary.circle.radius around the reverse point; when null, the
        /// parameter is omitted.
        /// </summary>
        public float? Radius;

        public override void AppendQuery(StringBuilder str)
        {
            base.AppendQuery(str);

            if (Radius.HasValue) str.Append("&boundary.circle.radius=").Append(Radius.Value.ToString(MapGeometry.InvariantNumberFormat));
        }
    }
}
