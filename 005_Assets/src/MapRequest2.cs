/// <summary>
/// Turns route options into a Google Maps Directions XML query URL and hands it to a
/// DownloadRequest whose OnCompleted event is wired to the inherited Complete handler. Every
/// Create* factory goes through the private options constructor, which stores the options and then
/// calls BuildDirectionsUrl; the public three-argument constructor only fills Options. The static
/// TryWrap* helpers turn response text into a DirectionsResponse through one of several
/// XmlElementWrapper parsers, returning null when anything throws. RequestOptions carries the query
/// parameters, and its nested enums are written into the URL by member name.
/// </summary>
public class MapRequest2 : LoadOperation {
    /// <summary>
    /// Read by BuildDirectionsUrl; it must be non-null before that method runs while the state is
    /// Idle.
    /// </summary>
    public MapRequest2.RequestOptions Options;
    /// <summary>
    /// Identical to the other Create* factories: the private constructor stores the options and
    /// builds the URL at once.
    /// </summary>
    public static MapRequest2 CreateVideoExport(MapRequest2.RequestOptions options) {
        return new MapRequest2(options);
    }
    /// <summary>
    /// Parses with ParseXmlLogged and wraps the result; any exception from parsing or wrapping is
    /// swallowed and turns into a null return, so callers test for null rather than catch.
    /// </summary>
    public static DirectionsResponse TryWrapPlain(string response) {
        try {
            return new DirectionsResponse(XmlElementWrapper.ParseXmlLogged(response));
        } catch {
        }
        return null;
    }
    public static MapRequest2 CreateRenderStyle(MapRequest2.RequestOptions options) {
        return new MapRequest2(options);
    }
    /// <summary>
    /// Same null-on-failure pattern as TryWrapPlain, but parsing goes through ParseXmlLogged2.
    /// </summary>
    public static DirectionsResponse TryWrapEncoded(string response) {
        try {
            return new DirectionsResponse(XmlElementWrapper.ParseXmlLogged2(response));
        } catch {
        }
        return null;
    }
    public static MapRequest2 CreateAttributes(MapRequest2.RequestOptions options) {
        return new MapRequest2(options);
    }
    /// <summary>
    /// Null-on-failure wrapper over ParseXml.
    /// </summary>
    public static DirectionsResponse TryWrapEscaped(string response) {
        try {
            return new DirectionsResponse(XmlElementWrapper.ParseXml(response));
        } catch {
        }
        return null;
    }
    /// <summary>
    /// Same parser and same null-on-failure behaviour as TryWrapEscaped.
    /// </summary>
    public static DirectionsResponse TryWrapSigned(string response) {
        try {
            return new DirectionsResponse(XmlElementWrapper.ParseXml(response));
        } catch {
        }
        return null;
    }
    public static MapRequest2 CreateLongName(MapRequest2.RequestOptions options) {
        return new MapRequest2(options);
    }
    /// <summary>
    /// Leaves Options null, so a subclass must assign Options before BuildDirectionsUrl runs while
    /// the state is Idle.
    /// </summary>
    protected MapRequest2() {
    }
    public static MapRequest2 CreateCustomQuery(MapRequest2.RequestOptions options) {
        return new MapRequest2(options);
    }
    /// <summary>
    /// Null-on-failure wrapper over ParseXmlFallback.
    /// </summary>
    public static DirectionsResponse TryWrapHashed(string response) {
        try {
            return new DirectionsResponse(XmlElementWrapper.ParseXmlFallback(response));
        } catch {
        }
        return null;
    }
    public static MapRequest2 CreateDescriptor(MapRequest2.RequestOptions options) {
        return new MapRequest2(options);
    }
    /// <summary>
    /// Null-on-failure wrapper over ParseXmlQuiet.
    /// </summary>
    public static DirectionsResponse TryWrapPacked(string response) {
        try {
            return new DirectionsResponse(XmlElementWrapper.ParseXmlQuiet(response));
        } catch {
        }
        return null;
    }
    /// <summary>
    /// Target of every Create* factory; the options are stored first because BuildDirectionsUrl
    /// reads them through the Options field.
    /// </summary>
    private MapRequest2(MapRequest2.RequestOptions options) {
        Options = options;
        BuildDirectionsUrl();
    }
    /// <summary>
    /// Same parser and same null-on-failure behaviour as TryWrapHashed.
    /// </summary>
    public static DirectionsResponse TryWrapSealed(string response) {
        try {
            return new DirectionsResponse(XmlElementWrapper.ParseXmlFallback(response));
        } catch {
        }
        return null;
    }
    public static MapRequest2 CreateEmail(MapRequest2.RequestOptions options) {
        return new MapRequest2(options);
    }
    /// <summary>
    /// Builds options from the key and endpoints; the RequestOptions constructor rejects endpoint
    /// types it does not accept, and no URL is built here.
    /// </summary>
    public MapRequest2(string apiKey, object origin, object destination) {
        Options = new MapRequest2.RequestOptions(origin, destination){ApiKey = apiKey};
    }
    /// <summary>
    /// Same parser and same null-on-failure behaviour as TryWrapEncoded.
    /// </summary>
    public static DirectionsResponse TryWrapCompressed(string response) {
        try {
            return new DirectionsResponse(XmlElementWrapper.ParseXmlLogged2(response));
        } catch {
        }
        return null;
    }
    public static MapRequest2 CreateData(MapRequest2.RequestOptions options) {
        return new MapRequest2(options);
    }
    public static MapRequest2 CreateToner(MapRequest2.RequestOptions options) {
        return new MapRequest2(options);
    }
    public static MapRequest2 CreateDirections(MapRequest2.RequestOptions options) {
        return new MapRequest2(options);
    }
    /// <summary>
    /// Null-on-failure wrapper over ParseXmlFallback.
    /// </summary>
    public static DirectionsResponse TryWrapMapped(string response) {
        try {
            return new DirectionsResponse(XmlElementWrapper.ParseXmlFallback(response));
        } catch {
        }
        return null;
    }
    public static MapRequest2 CreateTransit(MapRequest2.RequestOptions options) {
        return new MapRequest2(options);
    }
    /// <summary>
    /// Null-on-failure wrapper over ParseXml.
    /// </summary>
    public static DirectionsResponse TryWrapSerialized(string response) {
        try {
            return new DirectionsResponse(XmlElementWrapper.ParseXml(response));
        } catch {
        }
        return null;
    }
    /// <summary>
    /// Builds the query URL from Options and attaches it to a new DownloadRequest; parameters left
    /// at their API default values are left out of the URL.
    /// </summary>
    public void BuildDirectionsUrl() {
        // The guard makes the method run at most once per instance: the state is moved off Idle
        // before any URL work, so later calls return at once.
        if (State2 != OperationState.Idle) {
            return;
        }
        State2 = OperationState.downloading;
        MapRequest2.RequestOptions options = Options;
        System.Text.StringBuilder url = new System.Text.StringBuilder();
        url.Append("https://maps.googleapis.com/maps/api/directions/xml?sensor=false");
        url.Append("&origin=");
        // Endpoint types are checked again here because Origin is a public field that can be
        // reassigned after the options constructor ran; a null value matches no branch and throws.
        if (options.Origin is string) {
            url.Append(DownloadRequest.EscapeUrlSegment(options.Origin as string));
        } else if (options.Origin is UnityEngine.Vector2) {
            UnityEngine.Vector2 originPoint = (UnityEngine.Vector2)options.Origin;
            // The y component is written before x, separated by a comma, so Vector2(30.5, 50.4)
            // yields the pair 50.4 then 30.5.
            url.Append(originPoint.y.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(originPoint.x.ToString(MapGeometry.InvariantNumberFormat));
        } else if (options.Origin is OnlineMapsVector2d) {
            OnlineMapsVector2d originPoint2d = (OnlineMapsVector2d)options.Origin;
            url.Append(originPoint2d.y.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(originPoint2d.x.ToString(MapGeometry.InvariantNumberFormat));
        } else {
            throw new System.Exception("Origin must be string, Vector2 or OnlineMapsVector2d.");
        }
        url.Append("&destination=");
        // Same three accepted types and the same y-before-x order as the origin.
        if (options.Destination is string) {
            url.Append(DownloadRequest.EscapeUrlSegment(options.Destination as string));
        } else if (options.Destination is UnityEngine.Vector2) {
            UnityEngine.Vector2 destinationPoint = (UnityEngine.Vector2)options.Destination;
            url.Append(destinationPoint.y.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(destinationPoint.x.ToString(MapGeometry.InvariantNumberFormat));
        } else if (options.Destination is OnlineMapsVector2d) {
            OnlineMapsVector2d destinationPoint2d = (OnlineMapsVector2d)options.Destination;
            url.Append(destinationPoint2d.y.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(destinationPoint2d.x.ToString(MapGeometry.InvariantNumberFormat));
        } else {
            throw new System.Exception("Destination must be string, Vector2 or OnlineMapsVector2d.");
        }
        // Driving is not written; any other mode is written by its member name, e.g.
        // "&mode=bicycling".
        if (options.TravelMode.HasValue && options.TravelMode.Value != MapRequest2.TravelMode.driving) {
            url.Append("&mode=").Append(System.Enum.GetName(typeof(MapRequest2.TravelMode), options.TravelMode.Value));
        }
        // Waypoints are collected in a separate builder so the parameter is added only if at least
        // one item was written.
        if (options.Waypoints != null) {
            System.Text.StringBuilder waypoints = new System.Text.StringBuilder();
            bool isFirst = true;
            int count = 0;
            foreach (object waypoint in options.Waypoints) {
                // Only the first eight items are used; on a ninth item a warning is logged and the
                // loop stops, so later items, even invalid ones, are never checked.
                if (count >= 8) {
                    UnityEngine.Debug.LogWarning("The maximum number of waypoints is 8.");
                    break;
                }
                // Puts a pipe between items but not before the first; e.g. "A" and Vector2(1,2)
                // give "A|2,1".
                if (!isFirst) {
                    waypoints = waypoints.Append("|");
                }
                if (waypoint is string) {
                    waypoints.Append(DownloadRequest.EscapeUrlSegment(waypoint as string));
                } else if (waypoint is UnityEngine.Vector2) {
                    UnityEngine.Vector2 point = (UnityEngine.Vector2)waypoint;
                    waypoints.Append(point.y.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(point.x.ToString(MapGeometry.InvariantNumberFormat));
                } else if (waypoint is OnlineMapsVector2d) {
                    OnlineMapsVector2d point2d = (OnlineMapsVector2d)waypoint;
                    waypoints.Append(point2d.y.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(point2d.x.ToString(MapGeometry.InvariantNumberFormat));
                } else {
                    throw new System.Exception("Waypoints must be string, Vector2 or OnlineMapsVector2d.");
                }
                count++;
                isFirst = false;
            }
            if (count > 0) {
                // The optimize:true prefix is always sent, so the service may reorder the
                // waypoints; the example above becomes "&waypoints=optimize:true|A|2,1".
                url.Append("&waypoints=optimize:true|").Append(waypoints);
            }
        }
        if (options.Alternatives) {
            url.Append("&alternatives=true");
        }
        // A value of none is treated like an unset value; otherwise one member name is written,
        // e.g. "&avoid=ferries".
        if (options.Avoid.HasValue && options.Avoid.Value != MapRequest2.RouteAvoid.none) {
            url.Append("&avoid=").Append(System.Enum.GetName(typeof(MapRequest2.RouteAvoid), options.Avoid.Value));
        }
        // Metric is not written; only imperial produces a units parameter.
        if (options.Units.HasValue && options.Units.Value != MapRequest2.UnitSystem.metric) {
            url.Append("&units=").Append(System.Enum.GetName(typeof(MapRequest2.UnitSystem), options.Units.Value));
        }
        if (!string.IsNullOrEmpty(options.Region)) {
            url.Append("&region=").Append(options.Region);
        }
        if (options.DepartureTime != null) {
            url.Append("&departure_time=").Append(options.DepartureTime);
        }
        // Zero or negative arrival times are not written.
        if (options.ArrivalTime.HasValue && options.ArrivalTime.Value > 0L) {
            url.Append("&arrival_time=").Append(options.ArrivalTime.Value);
        }
        if (!string.IsNullOrEmpty(options.Language)) {
            url.Append("&language=").Append(options.Language);
        }
        // A key in the options wins; otherwise the key manager's Google Maps key is used when
        // enabled, and with neither no key parameter is sent.
        if (!string.IsNullOrEmpty(options.ApiKey)) {
            url.Append("&key=").Append(options.ApiKey);
        } else if (OnlineMapsKeyManager.GoogleMapsEnabled) {
            url.Append("&key=").Append(OnlineMapsKeyManager.GoogleMaps());
        }
        // bestGuess is not written; other values are written by member name, e.g.
        // "&traffic_model=pessimistic".
        if (options.TrafficModel.HasValue && options.TrafficModel.Value != MapRequest2.TrafficModel.bestGuess) {
            url.Append("&traffic_model=").Append(System.Enum.GetName(typeof(MapRequest2.TrafficModel), options.TrafficModel.Value));
        }
        if (options.TransitModes.HasValue) {
            // The flags are passed as their int sum, e.g. bus | train gives 5, for
            // MapGeometry.AppendEnumFlags to write under transit_mode.
            MapGeometry.AppendEnumFlags(url, "transit_mode", typeof(MapRequest2.TransitMode), (int)options.TransitModes.Value);
        }
        if (options.TransitRoutingPreference.HasValue) {
            url.Append("&transit_routing_preference=").Append(System.Enum.GetName(typeof(MapRequest2.TransitRoutingPreference), options.TransitRoutingPreference.Value));
        }
        // Completion of this download is routed to Complete, which LoadOperation supplies.
        Response = new DownloadRequest(url);
        Response.OnCompleted += new System.Action<DownloadRequest>(Complete);
    }
    /// <summary>
    /// Null-on-failure wrapper over ParseXmlFallback.
    /// </summary>
    public static DirectionsResponse TryWrapRaw(string response) {
        try {
            return new DirectionsResponse(XmlElementWrapper.ParseXmlFallback(response));
        } catch {
        }
        return null;
    }
    public static MapRequest2 CreateXml(MapRequest2.RequestOptions options) {
        return new MapRequest2(options);
    }
    /// <summary>
    /// Query parameters for one directions request; nullable fields left null are left out of the
    /// URL.
    /// </summary>
    public class RequestOptions {
        public object Origin;
        public object Destination;
        public System.Nullable<MapRequest2.TravelMode> TravelMode;
        /// <summary>
        /// Each item must be a string, Vector2 or OnlineMapsVector2d; BuildDirectionsUrl throws on
        /// any other type within the first eight.
        /// </summary>
        public System.Collections.IEnumerable Waypoints;
        public bool Alternatives;
        public System.Nullable<MapRequest2.RouteAvoid> Avoid;
        public System.Nullable<MapRequest2.UnitSystem> Units;
        public string Region;
        public System.Nullable<long> ArrivalTime;
        public string Language;
        public string ApiKey;
        public System.Nullable<MapRequest2.TrafficModel> TrafficModel;
        public System.Nullable<MapRequest2.TransitMode> TransitModes;
        public System.Nullable<MapRequest2.TransitRoutingPreference> TransitRoutingPreference;
        private object payload;
        public object GetStoredValue() {
            return payload;
        }
        /// <summary>
        /// Endpoints are checked at construction, so options built here start with accepted types;
        /// null fails every type test and throws.
        /// </summary>
        public RequestOptions(object origin, object destination) {
            if (!(origin is string) && !(origin is UnityEngine.Vector2) && !(origin is OnlineMapsVector2d)) {
                throw new System.Exception("Origin must be string, Vector2 or OnlineMapsVector2d.");
            }
            if (!(destination is string) && !(destination is UnityEngine.Vector2) && !(destination is OnlineMapsVector2d)) {
                throw new System.Exception("Destination must be string, Vector2 or OnlineMapsVector2d.");
            }
            this.Origin = origin;
            this.Destination = destination;
        }
        public void SetStoredValue(object value) {
            payload = value;
        }
        public object GetCachedValue() {
            return payload;
        }
        public object GetPendingValue() {
            return payload;
        }
        public object GetRawValue() {
            return payload;
        }
        public object GetBackingValue() {
            return payload;
        }
        /// <summary>
        /// Exposes the shared payload field; a value stored through SetTag, SetMarker or any other
        /// setter becomes the departure time in the URL.
        /// </summary>
        public object DepartureTime {
            get {
                return payload;
            }
            set {
                payload = value;
            }
        }
        public void SetCachedValue(object value) {
            payload = value;
        }
        public void SetPendingValue(object value) {
            payload = value;
        }
        public void SetRawValue(object value) {
            payload = value;
        }
        public object GetTag() {
            return payload;
        }
        public object GetMarker() {
            return payload;
        }
        public object GetContext() {
            return payload;
        }
        public void SetBackingValue(object value) {
            payload = value;
        }
        public void SetTag(object value) {
            payload = value;
        }
        public void SetMarker(object value) {
            payload = value;
        }
    }
    /// <summary>
    /// Member names are written into the URL as they stand; driving, value 0, is never written.
    /// </summary>
    public enum TravelMode : int {
        driving = 0,
        walking = 1,
        bicycling = 2,
        transit = 3,
    }
    /// <summary>
    /// Whichever value is set is written by name, with no default left out.
    /// </summary>
    public enum TransitRoutingPreference : int {
        lessWalking = 0,
        fewerTransfers = 1,
    }
    public enum UnitSystem : int {
        metric = 0,
        imperial = 1,
    }
    public enum RouteAvoid : int {
        none = 0,
        tolls = 1,
        highways = 2,
        ferries = 3,
    }
    /// <summary>
    /// Bit values allow several transit modes at once; e.g. subway | tram is 10.
    /// </summary>
    [System.FlagsAttribute]
    public enum TransitMode : int {
        bus = 1,
        subway = 2,
        train = 4,
        tram = 8,
        rail = 16,
    }
    /// <summary>
    /// bestGuess, value 0, is never written into the URL.
    /// </summary>
    public enum TrafficModel : int {
        bestGuess = 0,
        pessimistic = 1,
        optimistic = 2,
    }
}
