/*
 * Builds elevation download operations and turns their responses into data. Each public factory
 * picks one URL-builder source: a point list, a point list with an index, or a bounding-box grid.
 * The private constructor has that source append its parameters to a StringBuilder, wraps the
 * result in a DownloadRequest and subscribes Complete to its OnCompleted event. Once a response
 * string is available, the ReadResult variants deserialize it into a Document, while
 * TryFillOneOrTwoDimensional scans the raw text for integers and writes them into an array the
 * caller supplies. These parsers are static and keep no shared state.
 */
using System;
using System.Collections.Generic;
using System.Text;

public partial class ElevationLoader : LoadOperation
{
    /// <summary>
    /// The vertical datum is fixed to ellipsoid with no override, and the points enumerable is
    /// handed to EnumeratedGeoidSource as given.
    /// </summary>
    public static ElevationLoader CreateEllipsoidFromPoints(string apiKey, System.Collections.IEnumerable points, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json)
    {
        return new ElevationLoader(new ElevationLoader.EnumeratedGeoidSource(apiKey, ElevationLoader.VerticalDatum.ellipsoid, responseFormat, points));
    }

    /// <summary>
    /// Reads the response into a document.
    /// </summary>
    /// <param name="response">Response string.</param>
    /// <param name="format">Format of the response.</param>
    /// <returns>The document, or null if the response could not be read.</returns>
    public static Document ReadResultQuiet(string response, ElevationLoader.ResponseFormat format)
    {
        // Any exception from either parser is swallowed, so malformed input gives null instead of
        // an exception, and callers must check for null.
        try
        {
            if (format == ElevationLoader.ResponseFormat.json)
            {
                return JsonReader.Deserialize<Document>(response);
            }
            // Any format other than json takes the XML path. The document is built only when
            // IsIncomplete reports false; otherwise execution falls through to null.
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlQuiet(response);
            if (!xml.IsIncomplete())
            {
                return new Document(xml);
            }
        }
        catch
        {
        }
        return null;
    }

    /// <summary>
    /// Grid request: the origin, the east and north values and the rows and columns counts go to
    /// BoundedGeoidSource unchanged, and heightReference defaults to sealevel.
    /// </summary>
    public static ElevationLoader CreateFromBoundingBox(string apiKey, double originLatitude, double originLongitude, double east, double north, int rows, int columns, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json)
    {
        return new ElevationLoader(new ElevationLoader.BoundedGeoidSource(apiKey, heightReference, responseFormat, originLatitude, originLongitude, east, north, rows, columns));
    }

    public static ElevationLoader CreateSeaLevelFromPoints(string apiKey, System.Collections.IEnumerable points, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json)
    {
        return new ElevationLoader(new ElevationLoader.EnumeratedGeoidSource(apiKey, ElevationLoader.VerticalDatum.sealevel, responseFormat, points));
    }

    /// <summary>
    /// Private, so instances come only from the static factories. The URL is assembled before the
    /// DownloadRequest exists, and the handler is attached right after, so Complete runs when the
    /// request raises OnCompleted.
    /// </summary>
    private ElevationLoader(ElevationLoader.ElevationUrlBuilder urlBuilder)
    {
        System.Text.StringBuilder url = new System.Text.StringBuilder();
        // The builder writes into the empty StringBuilder, and the request is then given that
        // StringBuilder object rather than a string.
        urlBuilder.AppendParameters(url);
        Response = new DownloadRequest(url);
        Response.OnCompleted += new System.Action<DownloadRequest>(Complete);
    }

    /// <summary>
    /// Reads the response into a document.
    /// </summary>
    /// <param name="response">Response string.</param>
    /// <param name="format">Format of the response.</param>
    /// <returns>The document, or null if the response could not be read.</returns>
    public static Document ReadResult(string response, ElevationLoader.ResponseFormat format)
    {
        // Works like ReadResultQuiet, except that the XML text goes through ParseXml and the
        // document is built only when HasDocumentNoElement reports false.
        try
        {
            if (format == ElevationLoader.ResponseFormat.json)
            {
                return JsonReader.Deserialize<Document>(response);
            }
            XmlElementWrapper xml = XmlElementWrapper.ParseXml(response);
            if (!xml.HasDocumentNoElement())
            {
                return new Document(xml);
            }
        }
        catch
        {
        }
        return null;
    }

    /// <summary>
    /// This factory and the four other CountedGeoidSource factories have the same signature and
    /// build identical loaders; index goes to the source unchanged.
    /// </summary>
    public static ElevationLoader CreateSampledSeaLevelFromPoints(string apiKey, System.Collections.IEnumerable points, int index, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json)
    {
        return new ElevationLoader(new ElevationLoader.CountedGeoidSource(apiKey, heightReference, responseFormat, points, index));
    }

    public static ElevationLoader CreateSampledPointList(string apiKey, System.Collections.IEnumerable points, int index, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json)
    {
        return new ElevationLoader(new ElevationLoader.CountedGeoidSource(apiKey, heightReference, responseFormat, points, index));
    }

    /// <summary>
    /// This factory and the two other ConfiguredItemSource factories build identical loaders and
    /// accept a heightReference that defaults to sealevel.
    /// </summary>
    public static ElevationLoader CreateSeaLevelPointsFromList(string apiKey, System.Collections.IEnumerable points, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json)
    {
        return new ElevationLoader(new ElevationLoader.ConfiguredItemSource(apiKey, heightReference, responseFormat, points));
    }

    /// <summary>
    /// Parses the elevation response and fills the given array. Supports JSON and XML strings.
    /// </summary>
    /// <param name="response">Response string.</param>
    /// <param name="format">Response format, JSON or XML.</param>
    /// <param name="array">One-dimensional or two-dimensional array that will be filled by the elevation values.</param>
    /// <returns>True if the array was filled, false if an error occurred.</returns>
    public static bool TryFillOneOrTwoDimensional(string response, ElevationLoader.ResponseFormat format, ref System.Array array)
    {

        // These checks sit outside the try block, so a null array or one of rank 3 or more reaches
        // the caller as an exception instead of a false result.
        if (array == null)
        {
            throw new System.Exception("Array can not be null.");
        }
        int rank = array.Rank;
        if (rank > 2)
        {
            throw new System.Exception("Supports only one-dimensional and two-dimensional arrays.");
        }
        // width is the first dimension and height the second, or 1 for a one-dimensional array, so
        // width*height is the slot count either way.
        int width = array.GetLength(0);
        int height = 1;
        if (rank == 2)
        {
            height = array.GetLength(1);
        }
        // The element type drives Convert.ChangeType in the parsers; for a float[,] array, each
        // parsed int is converted to float before it is stored.
        System.Type elementType = ((object)array).GetType().GetElementType();
        // A conversion or SetValue failure inside a parser becomes false here, but values written
        // before the failure stay in the array.
        try
        {
            if (format == ElevationLoader.ResponseFormat.json)
            {
                return ParseJsonElevations(response, array, width, height, rank, elementType);
            }
            return ParseXmlElevations(response, array, width, height, rank, elementType);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Built the same way as CreateSeaLevelFromPoints, with the sealevel datum and an
    /// EnumeratedGeoidSource.
    /// </summary>
    public static ElevationLoader CreateSeaLevelFromPointsJson(string apiKey, System.Collections.IEnumerable points, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json)
    {
        return new ElevationLoader(new ElevationLoader.EnumeratedGeoidSource(apiKey, ElevationLoader.VerticalDatum.sealevel, responseFormat, points));
    }

    /// <summary>
    /// Reads the response into a document.
    /// </summary>
    /// <param name="response">Response string.</param>
    /// <param name="format">Format of the response.</param>
    /// <returns>The document, or null if the response could not be read.</returns>
    public static Document ReadResultStrict(string response, ElevationLoader.ResponseFormat format)
    {
        // Uses ParseXmlLogged and the IsNotAttached property as its gate; JSON handling and the
        // null-on-exception rule match the other ReadResult methods.
        try
        {
            if (format == ElevationLoader.ResponseFormat.json)
            {
                return JsonReader.Deserialize<Document>(response);
            }
            XmlElementWrapper xml = XmlElementWrapper.ParseXmlLogged(response);
            if (!xml.IsNotAttached)
            {
                return new Document(xml);
            }
        }
        catch
        {
        }
        return null;
    }

    /// <summary>
    /// Another sealevel EnumeratedGeoidSource factory, identical in effect to
    /// CreateSeaLevelFromPoints.
    /// </summary>
    public static ElevationLoader CreateSeaLevelFromPointSequence(string apiKey, System.Collections.IEnumerable points, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json)
    {
        return new ElevationLoader(new ElevationLoader.EnumeratedGeoidSource(apiKey, ElevationLoader.VerticalDatum.sealevel, responseFormat, points));
    }

    public static ElevationLoader CreatePointsWithSeaLevel(string apiKey, System.Collections.IEnumerable points, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json)
    {
        return new ElevationLoader(new ElevationLoader.ConfiguredItemSource(apiKey, heightReference, responseFormat, points));
    }

    public static ElevationLoader CreateSampledPointsSeaLevel(string apiKey, System.Collections.IEnumerable points, int index, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json)
    {
        return new ElevationLoader(new ElevationLoader.CountedGeoidSource(apiKey, heightReference, responseFormat, points, index));
    }

    /// <summary>
    /// This factory, CreateFromBoundingBox and CreateBoundingBoxFromSeaLevel build identical
    /// loaders from the same arguments.
    /// </summary>
    public static ElevationLoader CreateFromBoundingBoxSeaLevel(string apiKey, double originLatitude, double originLongitude, double east, double north, int rows, int columns, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json)
    {
        return new ElevationLoader(new ElevationLoader.BoundedGeoidSource(apiKey, heightReference, responseFormat, originLatitude, originLongitude, east, north, rows, columns));
    }

    public static ElevationLoader CreatePointsSeaLevelList(string apiKey, System.Collections.IEnumerable points, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json)
    {
        return new ElevationLoader(new ElevationLoader.ConfiguredItemSource(apiKey, heightReference, responseFormat, points));
    }

    public static ElevationLoader CreateSampledPointsFromList(string apiKey, System.Collections.IEnumerable points, int index, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json)
    {
        return new ElevationLoader(new ElevationLoader.CountedGeoidSource(apiKey, heightReference, responseFormat, points, index));
    }

    public static ElevationLoader CreateBoundingBoxFromSeaLevel(string apiKey, double originLatitude, double originLongitude, double east, double north, int rows, int columns, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json)
    {
        return new ElevationLoader(new ElevationLoader.BoundedGeoidSource(apiKey, heightReference, responseFormat, originLatitude, originLongitude, east, north, rows, columns));
    }

    public static ElevationLoader CreateSampledSeaLevelFromSequence(string apiKey, System.Collections.IEnumerable points, int index, ElevationLoader.VerticalDatum heightReference = ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat responseFormat = ElevationLoader.ResponseFormat.json)
    {
        return new ElevationLoader(new ElevationLoader.CountedGeoidSource(apiKey, heightReference, responseFormat, points, index));
    }

    /// <summary>
    /// Parses an XML elevation response and fills the given array.
    /// </summary>
    /// <param name="response">Response string.</param>
    /// <param name="array">Array that will be filled by the elevation values.</param>
    /// <param name="width">Length of the first dimension.</param>
    /// <param name="height">Length of the second dimension, 1 for one-dimensional arrays.</param>
    /// <param name="rank">Rank of the array.</param>
    /// <param name="elementType">Element type of the array.</param>
    /// <returns>True if the array was filled, false if an error occurred.</returns>
    private static bool ParseXmlElevations(string response, System.Array array, int width, int height, int rank, System.Type elementType)
    {
        // A start of -1 means neither marker was located; the parse then returns false and leaves
        // the array untouched.
        int start = FindValuesStart(response, new string[] { "Elevations>", "Offsets>" });
        if (start == -1)
        {
            return false;
        }
        int index = 0;
        int value = 0;
        // negative stays set until the next commit, so a '-' anywhere between two commits makes
        // the committed value negative.
        bool negative = false;
        // Digits accumulate into value, '-' marks the sign, and each '/' commits the pending
        // value. In text such as <a>-12</a>, the slash stores -12. Characters other than digits,
        // '-', '/' and 'E' are skipped.
        for (int i = start; i < response.Length; i++)
        {
            char ch = response[i];
            if (ch == '/')
            {
                // The index walks the first dimension fastest: with width 3 and height 2, index 4
                // gives x = 1 and y = 1. For rank 1, the index itself is the position.
                int x = index % width;
                int y = rank == 1 ? index : index / width;
                if (negative)
                {
                    value = -value;
                }
                if (rank == 1)
                {
                    // Values past the end are not stored, and scanning goes on; only the count
                    // check after the loop decides the result.
                    if (y < width)
                    {
                        array.SetValue(System.Convert.ChangeType(value, elementType), y);
                    }
                }
                else if (x < width && y < height)
                {
                    array.SetValue(System.Convert.ChangeType(value, elementType), x, y);
                }
                negative = false;
                value = 0;
                index++;
            }
            else if (ch == '-')
            {
                negative = true;
            }
            else if (ch > '/' && ch < ':')
            {
                // The range test admits only '0' to '9', and subtracting 48, the character code of
                // '0', gives the digit; '7' adds 7 after the running value is multiplied by 10.
                value = value * 10 + (ch - 48);
            }
            else if (ch == 'E')
            {
                // An 'E' anywhere after the start logs the text scanned so far and fails the
                // parse.
                UnityEngine.Debug.Log(response.Substring(start, i - start));
                return false;
            }
        }
        // The result becomes false only when index - 1 exceeds the slot count; for example, width
        // 3, height 1 and five commits give 4 > 3.
        if (index - 1 > width * height)
        {
            UnityEngine.Debug.LogWarning("Invalid array. The response contains " + (index - 1).ToString() + " elements.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Parses a JSON elevation response and fills the given array.
    /// </summary>
    /// <param name="response">Response string.</param>
    /// <param name="array">Array that will be filled by the elevation values.</param>
    /// <param name="width">Length of the first dimension.</param>
    /// <param name="height">Length of the second dimension, 1 for one-dimensional arrays.</param>
    /// <param name="rank">Rank of the array.</param>
    /// <param name="elementType">Element type of the array.</param>
    /// <returns>True if the array was filled, false if an error occurred.</returns>
    private static bool ParseJsonElevations(string response, System.Array array, int width, int height, int rank, System.Type elementType)
    {
        // As in the XML parser, a start of -1 means neither key was located, and the array is not
        // touched.
        int start = FindValuesStart(response, new string[] { "\"elevations\":[", "\"offsets\":[" });
        if (start == -1)
        {
            return false;
        }
        int index = 0;
        int value = 0;
        bool negative = false;
        bool overflow = false;
        int x, y;
        // Commas commit values, and any character other than a digit, '-' or ',' ends the loop.
        // The closing bracket therefore stops the scan with the last value still pending. A
        // decimal point also stops it, so only the integer part of that value is kept.
        for (int i = start; i < response.Length; i++)
        {
            char ch = response[i];
            if (ch == ',')
            {
                x = index % width;
                y = rank == 1 ? index : index / width;
                if (negative)
                {
                    value = -value;
                }
                if (rank == 1)
                {
                    if (y < width)
                    {
                        array.SetValue(System.Convert.ChangeType(value, elementType), y);
                    }
                    else
                    {
                        // Out-of-range values set overflow instead of failing at once, so scanning
                        // continues until the end of the list.
                        overflow = true;
                    }
                }
                else if (x < width && y < height)
                {
                    array.SetValue(System.Convert.ChangeType(value, elementType), x, y);
                }
                else
                {
                    overflow = true;
                }
                negative = false;
                value = 0;
                index++;
            }
            else if (ch == '-')
            {
                negative = true;
            }
            else
            {
                if (ch <= '/' || ch >= ':')
                {
                    break;
                }
                value = value * 10 + (ch - 48);
            }
        }
        // Commits the value left pending when the loop stopped. For scanned text 5,-3] and a
        // length-2 array, the comma stores 5 and this step stores -3 at index 1. If the scan stops
        // before any digit, 0 is written into the current slot.
        x = index % width;
        y = rank == 1 ? index : index / width;
        if (negative)
        {
            value = -value;
        }
        if (rank == 1)
        {
            if (y < width)
            {
                array.SetValue(System.Convert.ChangeType(value, elementType), y);
            }
            else
            {
                overflow = true;
            }
        }
        else if (x < width && y < height)
        {
            array.SetValue(System.Convert.ChangeType(value, elementType), x, y);
        }
        else
        {
            overflow = true;
        }
        if (overflow)
        {
            // index + 1 counts the comma-committed values plus the final one; four values sent
            // into a length-3 array log 4.
            UnityEngine.Debug.LogWarning("Invalid array. The response contains " + (index + 1).ToString() + " elements.");
            return false;
        }
        return true;
    }
}
