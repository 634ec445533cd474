/*
 * Builds GET URLs for a web geocoding service and wraps each one in a download that starts when
 * the request object is constructed. Every static Build method resolves the key, appends a
 * JSON-format path and query to the shared endpoint, and adds optional parameters only when they
 * differ from their defaults. It then hands the finished StringBuilder to the private constructor.
 * Callers turn the returned body into typed results with the static Parse methods. RequestOptions
 * encodes the clip parameter for autosuggest, and DisplayMode sets the display parameter.
 */
using System;
using System.Text;

public partial class MapServiceRequest : LoadOperation
{
    /// <summary>
    /// Base of every URL; each builder appends its path segment straight after it, so the trailing
    /// slash is required.
    /// </summary>
    private const string Endpoint = "https://api.what3words.com/v2/";

    /// <summary>
    /// Deserializes a JSON response body into a MapItem; like the other Parse methods it keeps no
    /// state and only maps text to a type.
    /// </summary>
    public static MapItem ParsePlaceResponse(string response)
    {
        return JsonReader.Deserialize<MapItem>(response);
    }

    public static SuggestionResponse ParseRouteResponse(string response)
    {
        return JsonReader.Deserialize<SuggestionResponse>(response);
    }

    public static BoundsResponse ParseElevationResponse(string response)
    {
        return JsonReader.Deserialize<BoundsResponse>(response);
    }

    public static TagResponse ParseTileResponse(string response)
    {
        return JsonReader.Deserialize<TagResponse>(response);
    }

    /// <summary>
    /// The only constructor, so every request starts in the downloading state with its download
    /// already created; Complete is subscribed here so the operation learns when the download
    /// finishes.
    /// </summary>
    private MapServiceRequest(StringBuilder url)
    {
        State2 = OperationState.downloading;
        Response = new DownloadRequest(url);
        Response.OnCompleted += Complete;
    }

    public static MapServiceRequest BuildLanguagesRequest(string key)
    {
        // A null or empty key falls back to the key manager's stored key; every builder opens with
        // the same fallback.
        if (string.IsNullOrEmpty(key))
        {
            key = OnlineMapsKeyManager.What3Words();
        }

        StringBuilder url = new StringBuilder(Endpoint);
        // Languages takes no parameters beyond format and key.
        url.Append("languages?format=json&key=").Append(key);
        return new MapServiceRequest(url);
    }

    public static MapServiceRequest BuildForwardGeocodeRequest(string key, string addr, string lang = null, DisplayMode display = DisplayMode.full2)
    {
        if (string.IsNullOrEmpty(key))
        {
            key = OnlineMapsKeyManager.What3Words();
        }

        StringBuilder url = new StringBuilder(Endpoint).Append("forward");
        url.Append("?format=json&key=").Append(key);
        // Only the address is escaped, so "a b" becomes "a%20b"; a null address sends an empty
        // addr value, and lang is appended as given.
        url.Append("&addr=").Append(Uri.EscapeDataString(addr ?? string.Empty));
        if (!string.IsNullOrEmpty(lang))
        {
            url.Append("&lang=").Append(lang);
        }
        // full2 is the default and is left out of the URL; other modes are appended by enum member
        // name, for example &display=terse.
        if (display != DisplayMode.full2)
        {
            url.Append("&display=").Append(display);
        }
        return new MapServiceRequest(url);
    }

    public static MapServiceRequest BuildAutoSuggestRequest(string key, string addr, bool multilingual = false, string lang = "en", OnlineMapsVector2d? focus = null, RequestOptions clip = null, int? count = null, DisplayMode display = DisplayMode.full2)
    {
        if (string.IsNullOrEmpty(key))
        {
            key = OnlineMapsKeyManager.What3Words();
        }

        StringBuilder url = new StringBuilder(Endpoint).Append("autosuggest");
        // The multilingual option only changes the path, giving autosuggest-ml; the query that
        // follows is the same.
        if (multilingual)
        {
            url.Append("-ml");
        }
        url.Append("?format=json&key=").Append(key);
        url.Append("&addr=").Append(Uri.EscapeDataString(addr ?? string.Empty));
        if (!string.IsNullOrEmpty(lang))
        {
            url.Append("&lang=").Append(lang);
        }
        if (focus.HasValue)
        {
            OnlineMapsVector2d point = focus.Value;
            // Focus is written as y then x with invariant formatting, so a point with x 13.4 and y
            // 52.5 gives &focus=52.5,13.4 whatever the current culture's decimal separator.
            url.Append("&focus=").Append(point.y.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(point.x.ToString(MapGeometry.InvariantNumberFormat));
        }
        if (clip != null)
        {
            clip.AppendClipParams(url);
        }
        if (count.HasValue)
        {
            url.Append("&count=").Append(count.Value);
        }
        if (display != DisplayMode.full2)
        {
            // AutoSuggest rejects minimal by throwing before the constructor runs, so no download
            // is started.
            if (display == DisplayMode.minimal)
            {
                throw new Exception("AutoSuggest does not support Display.minimal.");
            }
            url.Append("&display=").Append(display);
        }
        return new MapServiceRequest(url);
    }

    public static MapServiceRequest BuildBlendRequest(string key, string addr, bool multilingual = false, string lang = "en", OnlineMapsVector2d? focus = null)
    {
        if (string.IsNullOrEmpty(key))
        {
            key = OnlineMapsKeyManager.What3Words();
        }

        // Builds the same query as autosuggest without clip, count or display; multilingual again
        // switches the path, to standardblend-ml.
        StringBuilder url = new StringBuilder(Endpoint).Append("standardblend");
        if (multilingual)
        {
            url.Append("-ml");
        }
        url.Append("?format=json&key=").Append(key);
        url.Append("&addr=").Append(Uri.EscapeDataString(addr ?? string.Empty));
        if (!string.IsNullOrEmpty(lang))
        {
            url.Append("&lang=").Append(lang);
        }
        if (focus.HasValue)
        {
            OnlineMapsVector2d point = focus.Value;
            url.Append("&focus=").Append(point.y.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(point.x.ToString(MapGeometry.InvariantNumberFormat));
        }
        return new MapServiceRequest(url);
    }

    public static MapServiceRequest BuildGridBoundsRequest(string key, Bounds2 bounds)
    {
        if (string.IsNullOrEmpty(key))
        {
            key = OnlineMapsKeyManager.What3Words();
        }

        StringBuilder url = new StringBuilder(Endpoint);
        url.Append("grid?format=json&key=").Append(key);
        // The box is written as Y, Width, Height, X in that order, so bounds with X 1, Y 2, Width
        // 3 and Height 4 give &bbox=2,3,4,1.
        url.Append("&bbox=").Append(bounds.Y.ToString(MapGeometry.InvariantNumberFormat))
            .Append(",").Append(bounds.Width.ToString(MapGeometry.InvariantNumberFormat))
            .Append(",").Append(bounds.Height.ToString(MapGeometry.InvariantNumberFormat))
            .Append(",").Append(bounds.X.ToString(MapGeometry.InvariantNumberFormat));
        return new MapServiceRequest(url);
    }

    public static MapServiceRequest BuildReverseGeocodeRequest(string key, OnlineMapsVector2d coords, string lang = null, DisplayMode display = DisplayMode.full2)
    {
        if (string.IsNullOrEmpty(key))
        {
            key = OnlineMapsKeyManager.What3Words();
        }

        StringBuilder url = new StringBuilder(Endpoint).Append("reverse");
        url.Append("?format=json&key=").Append(key);
        // Coordinates follow the same y-then-x order as focus.
        url.Append("&coords=").Append(coords.y.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(coords.x.ToString(MapGeometry.InvariantNumberFormat));
        if (!string.IsNullOrEmpty(lang))
        {
            url.Append("&lang=").Append(lang);
        }
        if (display != DisplayMode.full2)
        {
            url.Append("&display=").Append(display);
        }
        return new MapServiceRequest(url);
    }

    /// <summary>
    /// Holds one of three clip shapes, chosen by the constructor used; _kind records which one so
    /// AppendClipParams knows which fields are set and in what order to write them.
    /// </summary>
    public class RequestOptions
    {
        private double _value1;
        private double _value2;
        private double _value3;
        private double _value4;
        private int _kind;

        public RequestOptions(double lng, double lat, double km)
        {
            _value1 = lng;
            _value2 = lat;
            _value3 = km;
            _kind = 0;
        }

        /// <summary>
        /// Only _value1 is set; the other fields stay zero and are not written for this kind.
        /// </summary>
        public RequestOptions(double distance)
        {
            _value1 = distance;
            _kind = 1;
        }

        public RequestOptions(double value1, double value2, double value3, double value4)
        {
            _value1 = value1;
            _value2 = value2;
            _value3 = value3;
            _value4 = value4;
            _kind = 2;
        }

        /// <summary>
        /// Appends the clip parameter for the stored kind, writing each number with invariant
        /// formatting.
        /// </summary>
        public void AppendClipParams(StringBuilder url)
        {
            url.Append("&clip=");
            if (_kind == 0)
            {
                // Radius writes the second, first and third values, so new RequestOptions(13.4,
                // 52.5, 5) gives radius(52.5,13.4,5).
                url.Append("radius(").Append(_value2.ToString(MapGeometry.InvariantNumberFormat))
                    .Append(",").Append(_value1.ToString(MapGeometry.InvariantNumberFormat))
                    .Append(",").Append(_value3.ToString(MapGeometry.InvariantNumberFormat)).Append(")");
                return;
            }
            if (_kind == 1)
            {
                url.Append("focus(").Append(_value1.ToString(MapGeometry.InvariantNumberFormat)).Append(")");
                return;
            }
            if (_kind == 2)
            {
                // Box writes the second, third and fourth values before the first, so values 1, 2,
                // 3, 4 give bbox(2,3,4,1).
                url.Append("bbox(").Append(_value2.ToString(MapGeometry.InvariantNumberFormat))
                    .Append(",").Append(_value3.ToString(MapGeometry.InvariantNumberFormat))
                    .Append(",").Append(_value4.ToString(MapGeometry.InvariantNumberFormat))
                    .Append(",").Append(_value1.ToString(MapGeometry.InvariantNumberFormat)).Append(")");
            }
        }
    }

    /// <summary>
    /// Values of the display parameter; the builders append the member name itself, so renaming a
    /// member changes the text sent.
    /// </summary>
    public enum DisplayMode
    {
        full2 = 0,
        terse = 1,
        minimal = 2
    }
}
