/*
 * Builds download requests for a route service and turns its JSON replies into typed results. Two
 * obsolete factory methods each start from the shared base address, add an endpoint name and a
 * question mark, and pass the builder with the query to the private constructor. The constructor
 * lets the query add its authentication parameters, starts a DownloadRequest on the finished
 * address and hooks Complete to its completion event, with State2 set to downloading. The many
 * static Parse methods share no state and each only deserializes a reply string.
 */
using System;
using System.Text;

public partial class DirectionsApi : LoadOperation {
    /// <summary>
    /// The only root address in this class; both factory methods copy it into a new StringBuilder,
    /// so appending to a request's address never changes this constant.
    /// </summary>
    private const string baseUrl = "https://api.openrouteservice.org/";

    /// <summary>
    /// Every ParseRouteResponse method has this same body, so any of them turns a given reply
    /// string into the same GeoFeatureCollection; only the method name differs.
    /// </summary>
    public static GeoFeatureCollection ParseRouteResponse1(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse2(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    /// <summary>
    /// Every ParseGeocodeResponse method deserializes the whole reply into a GeoDataset in one
    /// call; none of them reads the string itself or checks it before handing it to JsonReader.
    /// </summary>
    public static GeoDataset ParseGeocodeResponse1(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse3(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse4(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoDataset ParseGeocodeResponse2(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseGeocodeResponse3(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseGeocodeResponse4(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseGeocodeResponse5(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse5(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse6(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoDataset ParseGeocodeResponse6(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseGeocodeResponse7(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse7(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoDataset ParseGeocodeResponse8(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse8(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    /// <summary>
    /// Starts a geocoding request.
    /// </summary>
    /// <param name="query">Request parameters.</param>
    [Obsolete("Use OnlineMapsOpenRouteServiceGeocode.Search instead")]
    public static DirectionsApi BuildQueryPart22(GeocodingQuery query) {
        // The builder holds the base address followed by geocoding? before the constructor runs,
        // so the trailing question mark opens the query string that the query's authentication
        // parameters then extend.
        return new DirectionsApi(new StringBuilder(baseUrl).Append("geocoding?"), query);
    }

    public static GeoDataset ParseGeocodeResponse9(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseGeocodeResponse10(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseGeocodeResponse11(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseGeocodeResponse12(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse9(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse10(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    /// <summary>
    /// Despite the obsolete notice, the body is the same one-line deserialization as the other
    /// route parsers, and its return type is GeoFeatureCollection.
    /// </summary>
    [Obsolete("Use OnlineMapsOpenRouteServiceGeocode.GetResults instead")]
    public static GeoFeatureCollection ParseRouteResponse11(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoDataset ParseGeocodeResponse13(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse12(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse13(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoDataset ParseGeocodeResponse14(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse14(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse15(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoDataset ParseGeocodeResponse15(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseGeocodeResponse16(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse16(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse17(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse18(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse19(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoDataset ParseGeocodeResponse17(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse20(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    /// <summary>
    /// Takes ownership of the builder passed in by a factory method and finishes it here; the query
    /// is typed as ApiKeyQueryBase, so both GeocodingQuery and LegacyRouteQuery reach this one
    /// path.
    /// </summary>
    private DirectionsApi(StringBuilder url, ApiKeyQueryBase query) {
        // The state is set to downloading before any request object exists, so the operation
        // already reports that it is in progress while the address is still being built.
        State2 = OperationState.downloading;
        // Authentication parameters must be written into the builder before the DownloadRequest is
        // created from it, so the request is started with the full address rather than just the
        // endpoint path.
        query.AppendAuthParams(url);
        // Response holds the request for the life of this operation; its completion event is the
        // only link back to this instance.
        Response = new DownloadRequest(url);
        // Complete is attached last, after Response has been assigned, so the handler can reach
        // the finished request through Response when the download ends.
        Response.OnCompleted += Complete;
    }

    public static GeoFeatureCollection ParseRouteResponse21(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoDataset ParseGeocodeResponse18(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseGeocodeResponse19(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseGeocodeResponse20(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse22(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse23(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse24(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse25(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    /// <summary>
    /// Although the obsolete notice names a directions type, the method returns a GeoDataset, the
    /// same as every other ParseGeocodeResponse method.
    /// </summary>
    [Obsolete("Use OnlineMapsOpenRouteServiceDirections.GetResults instead")]
    public static GeoDataset ParseGeocodeResponse21(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse26(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoDataset ParseGeocodeResponse22(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseGeocodeResponse23(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse27(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse28(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse29(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoDataset ParseGeocodeResponse29(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse30(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    /// <summary>
    /// Starts a route request.
    /// </summary>
    /// <param name="query">Request parameters.</param>
    [Obsolete("Use OnlineMapsOpenRouteServiceDirections.Find instead")]
    public static DirectionsApi BuildQueryPart37(LegacyRouteQuery query) {
        // Same construction as the geocoding factory, but the endpoint is directions?, so for a
        // route query the builder holds the base address plus directions? before the
        // authentication parameters are appended.
        return new DirectionsApi(new StringBuilder(baseUrl).Append("directions?"), query);
    }

    public static GeoDataset ParseGeocodeResponse24(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseGeocodeResponse25(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    /// <summary>
    /// Like the other route parsers, this one keeps no state between calls, so it can be called
    /// with any reply string at any time, whether or not a DirectionsApi request is running.
    /// </summary>
    public static GeoFeatureCollection ParseRouteResponse31(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse32(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoDataset ParseGeocodeResponse26(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseGeocodeResponse27(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse33(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoDataset ParseGeocodeResponse28(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse34(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse35(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoFeatureCollection ParseRouteResponse36(string response) {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    /// <summary>
    /// The last geocode parser gives the same GeoDataset for the same input as the first, so
    /// callers can use any of them.
    /// </summary>
    public static GeoDataset ParseGeocodeResponse30(string response) {
        return JsonReader.Deserialize<GeoDataset>(response);
    }
}
