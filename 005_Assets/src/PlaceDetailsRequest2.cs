/*
 * Builds a Google Places Details XML request URL from an API key, a place id or reference, and an
 * optional language, then hands it to a WebResourceLoader whose completion calls
 * OnRequestComplete; ParseStatusResult turns a response into the result node.
 */
using System;
using System.Text;
public class PlaceDetailsRequest2 : RequestBase {
    /// <summary>
    /// Passing null for the reference means the constructor appends only the placeid parameter.
    /// </summary>
    public static PlaceDetailsRequest2 CreateByPlaceId(string key, string placeId, string language = null) {
        return new PlaceDetailsRequest2(key, placeId, null, language);
    }
    public static PlaceDetailsRequest2 CreateByReference(string key, string reference, string language = null) {
        return new PlaceDetailsRequest2(key, null, reference, language);
    }
    /// <summary>
    /// Yields null when the status is not OK or when parsing throws; otherwise it wraps the
    /// "result" node.
    /// </summary>
    public static ExtractedValue ParseStatusResult(string response) {
        try {
            XmlNodeWrapper doc = XmlNodeWrapper.ParseXmlOrEmpty(response);
            // The "//status" path matches a status element at any depth.
            if (doc.SelectChild<string>("//status") != "OK") {
                return null;
            }
            return new ExtractedValue(doc["result"]);
        } catch {
        }
        return null;
    }
    protected PlaceDetailsRequest2(string key, string placeId, string reference, string language) {
        state = DownloadTask.DownloadState.downloading;
        StringBuilder url = new StringBuilder("https://maps.googleapis.com/maps/api/place/details/xml?sensor=false&key=").Append(key);
        // Empty strings count as absent, and if both identifiers are given both are appended.
        if (!string.IsNullOrEmpty(placeId)) {
            url.Append("&placeid=").Append(placeId);
        }
        if (!string.IsNullOrEmpty(reference)) {
            url.Append("&reference=").Append(reference);
        }
        if (!string.IsNullOrEmpty(language)) {
            url.Append("&language=").Append(language);
        }
        context = new WebResourceLoader(url.ToString());
        // The handler is attached after the loader is built.
        context.OnComplete += new System.Action<WebResourceLoader>(OnRequestComplete);
    }
}
