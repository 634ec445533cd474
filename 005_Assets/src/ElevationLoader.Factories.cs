/*
 * Builds ElevationLoader instances, each wrapping one of four source types: EnumeratedGeoidSource,
 * ConfiguredItemSource, CountedGeoidSource or BoundedGeoidSource. Each source is constructed from
 * an API key, a vertical datum, a response format, and either a point sequence or a grid
 * description. Many factories have identical bodies and differ only in name, so callers choosing
 * among them get the same source type with the same arguments. Four Try*Document methods turn
 * response text into a Document: JSON goes to JsonReader.Deserialize, and every other format is
 * parsed as XML through a different XmlElementWrapper parse call and check in each method. Any
 * exception or failed check yields null instead of propagating.
 */
using System.Collections;

public partial class ElevationLoader : LoadOperation
{
    /// <summary>
    /// The datum is fixed to sealevel and cannot be chosen by the caller; CreateItemSource and
    /// CreateLevelItemSource build exactly the same source.
    /// </summary>
    public static ElevationLoader CreateSeaItemSource(string apiKey, IEnumerable points, ResponseFormat responseFormat = ResponseFormat.json)
    {
        // The source constructor takes apiKey, datum and format first, then points, which is a
        // different order from the factory's own parameters.
        return new ElevationLoader(new EnumeratedGeoidSource(apiKey, VerticalDatum.sealevel, responseFormat, points));
    }

    public static ElevationLoader CreateItemSource(string apiKey, IEnumerable points, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new EnumeratedGeoidSource(apiKey, VerticalDatum.sealevel, responseFormat, points));
    }

    /// <summary>
    /// Grid values are forwarded unchanged in the order originLatitude, originLongitude, east,
    /// north, rows, columns; no range or sign checks happen here, so zero or negative rows and
    /// columns reach BoundedGeoidSource as given.
    /// </summary>
    public static ElevationLoader CreateGridSource(string apiKey, double originLatitude, double originLongitude, double east, double north, int rows, int columns, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        // The constructor expects heightReference and responseFormat before the grid values, so
        // both lists must be reordered together if either changes.
        return new ElevationLoader(new BoundedGeoidSource(apiKey, heightReference, responseFormat, originLatitude, originLongitude, east, north, rows, columns));
    }

    /// <summary>
    /// The datum is fixed to ellipsoid; CreateGeodeticItemSource has an identical body.
    /// </summary>
    public static ElevationLoader CreateEllipsoidItemSource(string apiKey, IEnumerable points, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new EnumeratedGeoidSource(apiKey, VerticalDatum.ellipsoid, responseFormat, points));
    }

    /// <summary>
    /// Unlike the Enumerated factories, the caller picks the datum, which defaults to sealevel; the
    /// Spatial, Typed, Ref, Format and Datum variants build the same ConfiguredItemSource.
    /// </summary>
    public static ElevationLoader CreateConfiguredItemSource(string apiKey, IEnumerable points, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new ConfiguredItemSource(apiKey, heightReference, responseFormat, points));
    }

    public static ElevationLoader CreateGeodeticItemSource(string apiKey, IEnumerable points, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new EnumeratedGeoidSource(apiKey, VerticalDatum.ellipsoid, responseFormat, points));
    }

    public static ElevationLoader CreateFrameSource(string apiKey, double originLatitude, double originLongitude, double east, double north, int rows, int columns, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new BoundedGeoidSource(apiKey, heightReference, responseFormat, originLatitude, originLongitude, east, north, rows, columns));
    }

    public static ElevationLoader CreateEnvelopeSource(string apiKey, double originLatitude, double originLongitude, double east, double north, int rows, int columns, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new BoundedGeoidSource(apiKey, heightReference, responseFormat, originLatitude, originLongitude, east, north, rows, columns));
    }

    public static ElevationLoader CreateRectSource(string apiKey, double originLatitude, double originLongitude, double east, double north, int rows, int columns, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new BoundedGeoidSource(apiKey, heightReference, responseFormat, originLatitude, originLongitude, east, north, rows, columns));
    }

    public static ElevationLoader CreateSpatialItemSource(string apiKey, IEnumerable points, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new ConfiguredItemSource(apiKey, heightReference, responseFormat, points));
    }

    /// <summary>
    /// The index argument is passed as the last constructor argument to CountedGeoidSource;
    /// CreateIndexedItemSource is identical.
    /// </summary>
    public static ElevationLoader CreateStridedItemSource(string apiKey, IEnumerable points, int index, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new CountedGeoidSource(apiKey, heightReference, responseFormat, points, index));
    }

    public static ElevationLoader CreateTypedItemSource(string apiKey, IEnumerable points, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new ConfiguredItemSource(apiKey, heightReference, responseFormat, points));
    }

    public static ElevationLoader CreateIndexedItemSource(string apiKey, IEnumerable points, int index, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new CountedGeoidSource(apiKey, heightReference, responseFormat, points, index));
    }

    public static ElevationLoader CreateRefItemSource(string apiKey, IEnumerable points, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new ConfiguredItemSource(apiKey, heightReference, responseFormat, points));
    }

    public static ElevationLoader CreateFormatItemSource(string apiKey, IEnumerable points, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new ConfiguredItemSource(apiKey, heightReference, responseFormat, points));
    }

    public static ElevationLoader CreateBoundsSource(string apiKey, double originLatitude, double originLongitude, double east, double north, int rows, int columns, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new BoundedGeoidSource(apiKey, heightReference, responseFormat, originLatitude, originLongitude, east, north, rows, columns));
    }

    public static ElevationLoader CreateDatumItemSource(string apiKey, IEnumerable points, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new ConfiguredItemSource(apiKey, heightReference, responseFormat, points));
    }

    /// <summary>
    /// The caller gets null instead of an exception, so it cannot tell malformed text from text
    /// that parsed but failed the attachment check.
    /// </summary>
    public static Document TryLoadDocument(string text, ResponseFormat format)
    {
        try
        {
            if (format == ResponseFormat.json)
            {
                // The deserialized value is returned directly, with no further check, unlike the
                // XML branch.
                return JsonReader.Deserialize<Document>(text);
            }

            // Reached for every format other than json; this variant parses through
            // ParseXmlLogged2.
            XmlElementWrapper element = XmlElementWrapper.ParseXmlLogged2(text);
            // When IsNotAttached is true, no Document is built and control falls through to the
            // final null.
            if (!element.IsNotAttached)
            {
                return new Document(element);
            }
        }
        catch
        {
        }

        // Reached when an exception was caught or the XML check rejected the element; the catch
        // block discards the exception entirely.
        return null;
    }

    /// <summary>
    /// Same flow as TryLoadDocument, but it parses with ParseXml and rejects elements for which the
    /// IsIncomplete method returns true.
    /// </summary>
    public static Document TryReadDocument(string text, ResponseFormat format)
    {
        try
        {
            if (format == ResponseFormat.json)
            {
                return JsonReader.Deserialize<Document>(text);
            }

            XmlElementWrapper element = XmlElementWrapper.ParseXml(text);
            // A true result from IsIncomplete skips construction, so the method returns null.
            if (!element.IsIncomplete())
            {
                return new Document(element);
            }
        }
        catch
        {
        }

        return null;
    }

    /// <summary>
    /// Same flow as the other Try methods, but it parses with ParseXmlLogged and rejects elements
    /// where HasDocumentWithoutElement returns true.
    /// </summary>
    public static Document TryParseDocument(string text, ResponseFormat format)
    {
        try
        {
            if (format == ResponseFormat.json)
            {
                return JsonReader.Deserialize<Document>(text);
            }

            XmlElementWrapper element = XmlElementWrapper.ParseXmlLogged(text);
            // For example, when the check returns true, neither return inside the try runs and the
            // result is null.
            if (!element.HasDocumentWithoutElement())
            {
                return new Document(element);
            }
        }
        catch
        {
        }

        return null;
    }

    /// <summary>
    /// Parses with ParseXmlFallback and then applies the same IsNotAttached property check as
    /// TryLoadDocument.
    /// </summary>
    public static Document TryOpenDocument(string text, ResponseFormat format)
    {
        try
        {
            if (format == ResponseFormat.json)
            {
                return JsonReader.Deserialize<Document>(text);
            }

            // Any exception thrown by this parse call is swallowed by the empty catch below.
            XmlElementWrapper element = XmlElementWrapper.ParseXmlFallback(text);
            if (!element.IsNotAttached)
            {
                return new Document(element);
            }
        }
        catch
        {
        }

        return null;
    }

    /// <summary>
    /// Identical to CreateGridSource: it builds a BoundedGeoidSource with a caller-chosen datum
    /// that defaults to sealevel.
    /// </summary>
    public static ElevationLoader CreateExtentSource(string apiKey, double originLatitude, double originLongitude, double east, double north, int rows, int columns, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new BoundedGeoidSource(apiKey, heightReference, responseFormat, originLatitude, originLongitude, east, north, rows, columns));
    }

    /// <summary>
    /// Identical to CreateGridSource; no grid argument is validated or transformed before
    /// construction.
    /// </summary>
    public static ElevationLoader CreateAreaSource(string apiKey, double originLatitude, double originLongitude, double east, double north, int rows, int columns, VerticalDatum heightReference = VerticalDatum.sealevel, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new BoundedGeoidSource(apiKey, heightReference, responseFormat, originLatitude, originLongitude, east, north, rows, columns));
    }

    /// <summary>
    /// The datum is fixed to sealevel, which gives the same source as CreateSeaItemSource and
    /// CreateItemSource.
    /// </summary>
    public static ElevationLoader CreateLevelItemSource(string apiKey, IEnumerable points, ResponseFormat responseFormat = ResponseFormat.json)
    {
        return new ElevationLoader(new EnumeratedGeoidSource(apiKey, VerticalDatum.sealevel, responseFormat, points));
    }
}
