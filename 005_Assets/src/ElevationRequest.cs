// The elevation request of one point (Google Elevation API's XML: status, result/elevation, location, resolution):
// declared nowhere in 005; the elevation example starts it and parses its answer.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ElevationRequest : LoadOperation
{
    private ElevationRequest(string url)
    {
        State2 = OperationState.downloading;
        Response = new DownloadRequest(url);
        Response.OnCompleted += Complete;
    }

    /// <summary>Requests the elevation at a location (longitude, latitude).</summary>
    public static ElevationRequest CreateFromPointSingle(Vector2 location, string key, string client, string signature)
    {
        // An empty key falls back to the key manager's Google Maps key; if that is empty too, the
        // URL carries no key parameter.
        if (string.IsNullOrEmpty(key)) key = OnlineMapsKeyManager.GoogleMaps();
        StringBuilder url = new StringBuilder("https://maps.googleapis.com/maps/api/elevation/xml?locations=");
        // The API takes "latitude,longitude", so y goes before x; e.g. (13.4, 52.5) gives
        // "locations=52.5,13.4". The invariant format keeps the dot separator in any culture.
        url.Append(location.y.ToString(GeoUtils.InvariantNumberFormat)).Append(",").Append(location.x.ToString(GeoUtils.InvariantNumberFormat));
        if (!string.IsNullOrEmpty(key)) url.Append("&key=").Append(key);
        if (!string.IsNullOrEmpty(client)) url.Append("&client=").Append(client);
        if (!string.IsNullOrEmpty(signature)) url.Append("&signature=").Append(signature);
        return new ElevationRequest(url.ToString());
    }

    /// <summary>The results of an answer; null if its status is not OK.</summary>
    public static ApiResultItem[] ParseStatusResults(string response)
    {
        XmlNodeWrapper doc = XmlNodeWrapper.ParseXmlOrEmpty(response);
        // Any status other than "OK" gives null, not an empty array.
        if (doc.ReadString("status") != "OK") return null;
        List<ApiResultItem> results = new List<ApiResultItem>();
        foreach (XmlNodeWrapper node in doc)
        {
            // Only result children are kept; the status element is skipped.
            if (node.ElementName == "result") results.Add(new ApiResultItem(node));
        }
        return results.ToArray();
    }
}
