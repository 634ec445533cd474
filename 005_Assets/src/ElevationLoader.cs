/*
 * Builds ElevationLoader instances and turns response strings into Document objects. Each factory
 * wraps one of four source types (EnumeratedGeoidSource, CountedGeoidSource, ConfiguredItemSource,
 * BoundedGeoidSource), passing along the API key, a vertical datum and a response format that
 * defaults to json. Several groups of factories have identical bodies and differ only in name, so
 * they build the same kind of loader. The two static parsers pick a JSON or XML path from the
 * format and return null instead of throwing when parsing fails. No state is shared, so any method
 * can be called on its own in any order.
 */
using UnityEngine;

public partial class ElevationLoader : LoadOperation {
    /// <summary>
    /// The datum is fixed to sealevel and the caller cannot change it. The points enumerable is
    /// handed to EnumeratedGeoidSource as is, so any enumeration happens later inside the source.
    /// </summary>
    public static ElevationLoader CreateSealevelSource(string apiKey, System.Collections.IEnumerable points, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json) {
        return new ElevationLoader(new ElevationLoader.EnumeratedGeoidSource(apiKey, ElevationLoader.VerticalDatum.sealevel, responseFormat, points));
    }
    /// <summary>
    /// Despite the name, the caller can set heightReference to ellipsoid. The index goes to
    /// CountedGeoidSource after the points. This body matches CreateSealevelIndexedSourceWithFormat
    /// and CreateIndexedSource.
    /// </summary>
    public static ElevationLoader CreateSealevelIndexedSource(string apiKey, System.Collections.IEnumerable points, int index, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json) {
        return new ElevationLoader(new ElevationLoader.CountedGeoidSource(apiKey, heightReference, responseFormat, points, index));
    }
    /// <summary>
    /// Fixed to the ellipsoid datum. This body matches CreateEllipsoidSourceWithFormat and
    /// CreateEllipsoidSourceByFormat, so changing one without the others makes them drift apart.
    /// </summary>
    public static ElevationLoader CreateEllipsoidSource(string apiKey, System.Collections.IEnumerable points, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json) {
        return new ElevationLoader(new ElevationLoader.EnumeratedGeoidSource(apiKey, ElevationLoader.VerticalDatum.ellipsoid, responseFormat, points));
    }
    public static ElevationLoader CreateSealevelIndexedSourceWithFormat(string apiKey, System.Collections.IEnumerable points, int index, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json) {
        return new ElevationLoader(new ElevationLoader.CountedGeoidSource(apiKey, heightReference, responseFormat, points, index));
    }
    public static ElevationLoader CreateEllipsoidSourceWithFormat(string apiKey, System.Collections.IEnumerable points, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json) {
        return new ElevationLoader(new ElevationLoader.EnumeratedGeoidSource(apiKey, ElevationLoader.VerticalDatum.ellipsoid, responseFormat, points));
    }
    /// <summary>
    /// One of five factories with this exact body (with the ByKind, ByName, ByPath and ByUrl
    /// variants). All of them build a ConfiguredItemSource with the caller's datum and format.
    /// </summary>
    public static ElevationLoader CreateProjectedSource(string apiKey, System.Collections.IEnumerable points, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json) {
        return new ElevationLoader(new ElevationLoader.ConfiguredItemSource(apiKey, heightReference, responseFormat, points));
    }
    /// <summary>
    /// With json, the whole string goes to JsonReader. Any other format value is treated as XML.
    /// Any exception on either path is swallowed and the method returns null.
    /// </summary>
    public static Document DeserializeDocument(string response, ElevationLoader.ResponseFormat format) {
        try {
            if (format == ElevationLoader.ResponseFormat.json) {
                return JsonReader.Deserialize<Document>(response);
            }
            // Uses the quiet XML parse. This is the only difference from ParseDocumentFast.
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlQuiet(response);
            // A wrapper reporting IsNotAttached skips Document construction and falls through to
            // the null return.
            if (!xml.IsNotAttached) {
                return new Document(xml);
            }
        } catch {
        }
        // Reached both after a caught exception and after an unattached XML result, so callers
        // cannot tell these cases apart and must check for null.
        return null;
    }
    public static ElevationLoader CreateProjectedSourceByKind(string apiKey, System.Collections.IEnumerable points, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json) {
        return new ElevationLoader(new ElevationLoader.ConfiguredItemSource(apiKey, heightReference, responseFormat, points));
    }
    public static ElevationLoader CreateProjectedSourceByName(string apiKey, System.Collections.IEnumerable points, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json) {
        return new ElevationLoader(new ElevationLoader.ConfiguredItemSource(apiKey, heightReference, responseFormat, points));
    }
    /// <summary>
    /// The source constructor takes the datum and format before the coordinates, the reverse of
    /// this method's parameter order. For example, a call with origin 10, 20, east 1, north 2, rows
    /// 3 and columns 4 reaches BoundedGeoidSource as (key, datum, format, 10, 20, 1, 2, 3, 4). The
    /// ByKind and ByName variants have the same body.
    /// </summary>
    public static ElevationLoader CreateBoundedSource(string apiKey, double originLatitude, double originLongitude, double east, double north, int rows, int columns, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json) {
        return new ElevationLoader(new ElevationLoader.BoundedGeoidSource(apiKey, heightReference, responseFormat, originLatitude, originLongitude, east, north, rows, columns));
    }
    public static ElevationLoader CreateBoundedSourceByKind(string apiKey, double originLatitude, double originLongitude, double east, double north, int rows, int columns, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json) {
        return new ElevationLoader(new ElevationLoader.BoundedGeoidSource(apiKey, heightReference, responseFormat, originLatitude, originLongitude, east, north, rows, columns));
    }
    public static ElevationLoader CreateProjectedSourceByPath(string apiKey, System.Collections.IEnumerable points, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json) {
        return new ElevationLoader(new ElevationLoader.ConfiguredItemSource(apiKey, heightReference, responseFormat, points));
    }
    public static ElevationLoader CreateBoundedSourceByName(string apiKey, double originLatitude, double originLongitude, double east, double north, int rows, int columns, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json) {
        return new ElevationLoader(new ElevationLoader.BoundedGeoidSource(apiKey, heightReference, responseFormat, originLatitude, originLongitude, east, north, rows, columns));
    }
    /// <summary>
    /// Matches DeserializeDocument except that it calls ParseXml instead of ParseXmlQuiet. Because
    /// the surrounding catch takes every exception, a parse error still comes back as null rather
    /// than propagating.
    /// </summary>
    public static Document ParseDocumentFast(string response, ElevationLoader.ResponseFormat format) {
        try {
            if (format == ElevationLoader.ResponseFormat.json) {
                return JsonReader.Deserialize<Document>(response);
            }
            XmlElementWrapper xml = XmlElementWrapper.ParseXml(response);
            if (!xml.IsNotAttached) {
                return new Document(xml);
            }
        } catch {
        }
        return null;
    }
    public static ElevationLoader CreateProjectedSourceByUrl(string apiKey, System.Collections.IEnumerable points, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json) {
        return new ElevationLoader(new ElevationLoader.ConfiguredItemSource(apiKey, heightReference, responseFormat, points));
    }
    public static ElevationLoader CreateEllipsoidSourceByFormat(string apiKey, System.Collections.IEnumerable points, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json) {
        return new ElevationLoader(new ElevationLoader.EnumeratedGeoidSource(apiKey, ElevationLoader.VerticalDatum.ellipsoid, responseFormat, points));
    }
    /// <summary>
    /// Same construction as CreateSealevelIndexedSource, with the same defaults of sealevel and
    /// json.
    /// </summary>
    public static ElevationLoader CreateIndexedSource(string apiKey, System.Collections.IEnumerable points, int index, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json) {
        return new ElevationLoader(new ElevationLoader.CountedGeoidSource(apiKey, heightReference, responseFormat, points, index));
    }
}
