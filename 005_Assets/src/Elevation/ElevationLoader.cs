using System.Collections;

public partial class ElevationLoader : LoadOperation
{
    /// <summary>
    /// Wraps the points in an EnumeratedGeoidSource with the height reference fixed to sea level;
    /// FromPointsAboveEllipsoid differs only by fixing it to ellipsoid.
    /// </summary>
    public static ElevationLoader FromPoints(string apiKey, IEnumerable points, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new EnumeratedGeoidSource(apiKey, VerticalDatum.sealevel, responseFormat, points));
    }

    /// <summary>
    /// Unlike FromPoints, the caller chooses the height reference, and the points go to a
    /// ConfiguredItemSource.
    /// </summary>
    public static ElevationLoader FromItems(string apiKey, IEnumerable points, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new ConfiguredItemSource(apiKey, heightReference, responseFormat, points));
    }

    /// <summary>
    /// The index goes unchanged to CountedGeoidSource along with the points.
    /// </summary>
    public static ElevationLoader FromIndexedPoints(string apiKey, IEnumerable points, int index, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new CountedGeoidSource(apiKey, heightReference, responseFormat, points, index));
    }

    /// <summary>
    /// All grid arguments (origin, east, north, rows, columns) pass straight to BoundedGeoidSource.
    /// </summary>
    public static ElevationLoader FromBounds(string apiKey, double originLatitude, double originLongitude, double east, double north, int rows, int columns, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new BoundedGeoidSource(apiKey, heightReference, responseFormat, originLatitude, originLongitude, east, north, rows, columns));
    }

    public static ElevationLoader FromPointsAboveEllipsoid(string apiKey, IEnumerable points, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new EnumeratedGeoidSource(apiKey, VerticalDatum.ellipsoid, responseFormat, points));
    }

    /// <summary>
    /// Returns null instead of throwing when parsing fails, so callers must check the result.
    /// </summary>
    public static Document ParseResponse(string response, ResponseFormat format)
    {
        try
        {
            if (format == ResponseFormat.json)
            {
                // For JSON the result is returned directly; the XML path below runs only for other
                // formats.
                return JsonReader.Deserialize<Document>(response);
            }
            XmlElementWrapper element = XmlElementWrapper.ParseXml(response);
            // When HasDocumentWithoutElement is true, control falls through to the null return.
            if (!element.HasDocumentWithoutElement())
            {
                return new Document(element);
            }
        }
        catch
        {
        }
        // Reached after any caught exception and after a rejected XML element.
        return null;
    }
}
