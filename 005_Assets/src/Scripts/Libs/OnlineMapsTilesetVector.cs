/*
 * Reads vector tiles encoded as protocol buffers. It keeps each layer's raw bytes by name and, on
 * request, turns layers and features into point lists and attribute dictionaries. LoadArchive must
 * run first: it walks the top-level message and, for every layer entry, reads the name field and
 * stores the whole layer's bytes in a dictionary, replacing any earlier layer of the same name.
 * GetTile then parses one stored layer into a TileData holding its key and value tables and its
 * still-encoded features, and a TileData decodes a feature only when asked, through DecodeFeature.
 * A feature's geometry methods run DecodeGeometry on its command stream and, when given a clip
 * buffer, either filter points with ApplyOffset or clip lines and polygons to the widened tile
 * square with ClipperLib.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Base class for map tiles that hold vector tile data.
/// </summary>
public abstract class TileArchive : MapTile
{
    /// <summary>
    /// Raw bytes of each layer, keyed by the layer's name field, with the empty string used when a
    /// layer has no name. LoadArchive fills it, and GetTile parses an entry afresh on every call.
    /// </summary>
    private Dictionary<string, byte[]> layers = new Dictionary<string, byte[]>();

    /// <summary>
    /// Creates an instance of tile.
    /// </summary>
    /// <param name="x">Tile X.</param>
    /// <param name="y">Tile Y.</param>
    /// <param name="zoom">Tile zoom.</param>
    /// <param name="map">Link to Online Maps instance.</param>
    /// <param name="registerWithManager">Register the tile in the manager. Default is true.</param>
    public TileArchive(int x, int y, int zoom, OnlineMaps map, bool registerWithManager = true) : base(x, y, zoom, map, registerWithManager)
    {
    }

    /// <summary>
    /// Used for point features. It drops every point outside the tile square widened by padding on
    /// each side, keeps points lying exactly on the edge, and discards rings left empty. Points are
    /// neither moved nor reordered. Example: with extent 4096 and padding 64, X and Y must fall
    /// within -64..4160, so (-65, 10) is dropped and (4160, 0) is kept.
    /// </summary>
    private static List<List<TilePoint>> ApplyOffset(List<List<TilePoint>> rings, long extent, uint padding)
    {
        List<List<TilePoint>> clipped = new List<List<TilePoint>>();

        foreach (List<TilePoint> ring in rings)
        {
            List<TilePoint> clippedRing = new List<TilePoint>();

            foreach (TilePoint p in ring)
            {
                // 0L - padding promotes the uint to long before subtracting, so the lower bound is
                // a negative number rather than a wrapped unsigned value.
                if (p.X < 0L - padding || p.Y < 0L - padding || p.X > extent + padding || p.Y > extent + padding) continue;
                clippedRing.Add(p);
            }
            if (clippedRing.Count > 0) clipped.Add(clippedRing);
        }

        return clipped;
    }

    /// <summary>
    /// Intersects line or polygon parts with the square running from -buffer to extent + buffer,
    /// using non-zero fill for both subject and clip. Only LINESTRING is passed in as open paths;
    /// every other type, UNKNOWN included, is treated as closed. When ClipperLib's Execute reports
    /// failure, the original rings are returned unclipped.
    /// </summary>
    private static List<List<TilePoint>> ClipGeometry(List<List<TilePoint>> rings, GeometryType geomType, long extent, uint buffer)
    {
        // Create clipper with clip rect
        bool isClosed = geomType != GeometryType.LINESTRING;
        List<List<TilePoint>> clipRect = new List<List<TilePoint>>
        {
            new List<TilePoint>
            {
                // First point
                new TilePoint(0L - buffer, 0L - buffer),
                // Second point
                new TilePoint(extent + buffer, 0L - buffer),
                // Third point
                new TilePoint(extent + buffer, extent + buffer),
                // Fourth point
                new TilePoint(0L - buffer, extent + buffer)
            }
        };

        // Copies each ring into a new list, so the lists handed to the clipper are not the
        // caller's own lists.
        List<List<TilePoint>> clone = rings.Select(g => g.ToList()).ToList();

        ClipperLib.Clipper clipper = new ClipperLib.Clipper(0);
        clipper.AddPaths(clone, ClipperLib.PolyType.ptSubject, isClosed);
        // The clip square is always added as a closed path, whatever the subject's type.
        clipper.AddPaths(clipRect, ClipperLib.PolyType.ptClip, true);

        ClipperLib.ClipType intersect = ClipperLib.ClipType.ctIntersection;
        List<List<TilePoint>> result;
        List<List<TilePoint>> clipped = new List<List<TilePoint>>();

        if (geomType == GeometryType.LINESTRING)
        {
            // ClipperLib returns open paths only through a PolyTree, so line strings use this
            // overload and then extract their results with OpenPathsFromPolyTree.
            ClipperLib.PolyTree polygonSolution = new ClipperLib.PolyTree();
            bool success = clipper.Execute(intersect, polygonSolution, ClipperLib.PolyFillType.pftNonZero, ClipperLib.PolyFillType.pftNonZero);
            if (success)
            {
                result = ClipperLib.Clipper.OpenPathsFromPolyTree(polygonSolution);
            }
            else
            {
                return rings;
            }
        }
        else
        {
            // Closed results come back as a plain list of paths, so no PolyTree is needed here.
            result = new List<List<TilePoint>>();

            bool success = clipper.Execute(intersect, result, ClipperLib.PolyFillType.pftNonZero, ClipperLib.PolyFillType.pftNonZero);
            if (!success)
            {
                return rings;
            }
        }

        foreach (List<TilePoint> points in result)
        {
            List<TilePoint> line = new List<TilePoint>(points);
            // Close the loop if it's a polygon and the first point isn't the same as the last
            if (geomType == GeometryType.POLYGON && !TilePoint.PointsConform(line[0], line[line.Count - 1]))
            {
                line.Insert(0, line[line.Count - 1]);
            }

            clipped.Add(line);
        }

        return clipped;
    }

    /// <summary>
    /// Decodes a feature of the layer.
    /// </summary>
    /// <param name="layer">Layer that contains the feature.</param>
    /// <param name="index">Index of the feature.</param>
    /// <returns>Decoded feature.</returns>
    public static TileFeature DecodeFeature(TileData layer, int index)
    {
        // Reads one stored feature message field by field. An index outside Features2 throws from
        // the list indexer. Fields other than id, tags, type and geometry, the raster field
        // included, are skipped. If a field appears more than once, the later value overwrites the
        // earlier one.
        WireReader protobuf = new WireReader(layer.Features2[index]);
        TileFeature feature = new TileFeature(layer);

        while (protobuf.TryReadTag())
        {
            switch ((FeatureField)protobuf.FieldNumber)
            {
                case FeatureField.Id:
                    feature.Id2 = (ulong)protobuf.ReadVarint();
                    break;
                case FeatureField.Tags:
                    // Tags are packed varints narrowed to int; they form pairs of key index and
                    // value index into the layer's Keys2 and Values2 tables.
                    List<int> tags = protobuf.ReadPackedVarints().Select(t => (int)t).ToList();
                    feature.Tags2 = tags;
                    break;
                case FeatureField.Type:
                    int type = (int)protobuf.ReadVarint();
                    // Any number is cast without checking. A value outside the enum simply fails
                    // the POINT, LINESTRING and POLYGON tests in the geometry code.
                    feature.Type2 = (GeometryType)type;
                    break;
                case FeatureField.Geometry:
                    // Stored still encoded, because DecodeGeometry turns it into points only when
                    // a geometry method runs. It stays null when the message has no geometry
                    // field.
                    feature.Geometry2 = protobuf.ReadPackedVarints();
                    break;
                default:
                    protobuf.SkipField();
                    break;
            }
        }

        return feature;
    }

    /// <summary>
    /// Decodes geometry commands into lists of points.
    /// </summary>
    /// <param name="geomType">Geometry type of the feature</param>
    /// <param name="data">Geometry data</param>
    /// <returns>Lists of points.</returns>
    public static List<List<TilePoint>> DecodeGeometry(GeometryType geomType, List<uint> data)
    {
        // Walks the command stream. Each command integer holds an id in its low three bits and a
        // repeat count in the remaining bits, and is followed by that many pairs of zigzag-encoded
        // deltas. MoveTo starts a new part, LineTo extends the current one, and ClosePath on
        // polygons repeats the part's first point. Example: 9 is MoveTo with count 1 (9 & 7 = 1, 9
        // >> 3 = 1), and 10 is LineTo with count 1.
        List<List<TilePoint>> geometry = new List<List<TilePoint>>();

        // The cursor is shared across all commands and parts, so every delta is relative to the
        // last decoded point, even when that point belongs to the previous part.
        long x = 0;
        long y = 0;
        List<TilePoint> points = new List<TilePoint>();

        for (int i = 0; i < data.Count; i++)
        {
            // Command integer = (commandId & 0x7) | (commandCount << 3)
            uint commandInteger = data[i];
            GeometryCommand commandId = (GeometryCommand)(commandInteger & 0x7);
            uint commandCount = commandInteger >> 3;
            if (commandId == GeometryCommand.LineTo)
            {
                // Each repetition consumes two values and moves i past them; the outer loop's own
                // i++ then lands on the next command integer.
                for (int j = 0; j < commandCount; j++)
                {
                    // When fewer than two values follow, the remaining repetitions of this command
                    // are dropped.
                    if (i + 2 >= data.Count) break;
                    long xRelative = data[i + 1];
                    long yRelative = data[i + 2];
                    // Zigzag decode: 3 becomes 1 ^ -1 = -2 and 4 becomes 2 ^ 0 = 2, so small
                    // deltas of either sign stay small integers.
                    x += xRelative >> 1 ^ -(xRelative & 1);
                    y += yRelative >> 1 ^ -(yRelative & 1);
                    i += 2;

                    points.Add(new TilePoint(x, y));
                }
            }
            else if (commandId == GeometryCommand.MoveTo)
            {
                for (int j = 0; j < commandCount; j++)
                {
                if (i + 2 >= data.Count) break;
                // Decode relative point
                long xRelative = data[i + 1];
                long yRelative = data[i + 2];
                x += xRelative >> 1 ^ -(xRelative & 1);
                y += yRelative >> 1 ^ -(yRelative & 1);
                i += 2;
                // A MoveTo arriving after existing points closes off the current part: a copy goes
                // into geometry and the buffer is cleared for the new part. For a point feature, a
                // MoveTo with count 3 therefore yields three single-point parts.
                if (points.Count > 0)
                {
                    geometry.Add(points.ToList());
                    points.Clear();
                }

                points.Add(new TilePoint(x, y));
                }
            }
            else if (commandId == GeometryCommand.ClosePath && geomType == GeometryType.POLYGON)
            {
                // ClosePath carries no coordinates and is ignored for non-polygon types. Command
                // ids other than the three known ones are skipped without consuming any values.
                if (points.Count > 0) points.Add(points[0]);
            }
        }

        // The last part has no following MoveTo to flush it, so it is added here. Empty data gives
        // an empty list.
        if (points.Count > 0) geometry.Add(points.ToList());

        return geometry;
    }

    /// <summary>
    /// Gets the parsed data of a layer from the tile cache.
    /// </summary>
    /// <param name="name">Name of the layer.</param>
    /// <returns>Parsed layer data or null if the layer is not found.</returns>
    public TileData GetTile(string name)
    {
        // The stored bytes are parsed on every call, so repeated calls return separate TileData
        // objects. An unknown name returns null.
        byte[] bytes;
        if (layers.TryGetValue(name, out bytes)) return ParseTile(bytes);
        return null;
    }

    /// <summary>
    /// Parses layer data.
    /// </summary>
    /// <param name="bytes">PBF - Byte array of layer data.</param>
    /// <returns>Parsed layer data.</returns>
    private static TileData ParseTile(byte[] bytes)
    {
        // Fills a TileData from one layer message. Keys and values are appended in message order,
        // and that order matters because feature tags refer to them by position.
        TileData layer = new TileData();

        WireReader protobuf = new WireReader(bytes);
        while (protobuf.TryReadTag())
        {
            LayerField layerType = (LayerField)protobuf.FieldNumber;
            switch(layerType)
            {
                case LayerField.Version:
                    layer.Version2 = (ulong)protobuf.ReadVarint();
                    break;
                case LayerField.Name:
                    // The name is read as a length varint followed by that many UTF-8 bytes.
                    layer.Name2 = protobuf.ReadUtf8String((ulong)protobuf.ReadVarint());
                    break;
                case LayerField.Extent:
                    layer.Extent2 = (ulong)protobuf.ReadVarint();
                    break;
                case LayerField.Keys:
                    byte[] keyBytes = protobuf.ReadBytes();
                    string key = System.Text.Encoding.UTF8.GetString(keyBytes, 0, keyBytes.Length);
                    layer.Keys2.Add(key);
                    break;
                case LayerField.Values:
                    // Each value entry is its own nested message with its own reader; the variant
                    // field found inside decides what kind of object is appended to Values2.
                    WireReader valuesProtobuf = new WireReader(protobuf.ReadBytes());
                    while (valuesProtobuf.TryReadTag())
                    {
                        ValueKind valType = (ValueKind)valuesProtobuf.FieldNumber;
                        switch (valType)
                        {
                            case ValueKind.String:
                                byte[] valueBytes = valuesProtobuf.ReadBytes();
                                string value = System.Text.Encoding.UTF8.GetString(valueBytes, 0, valueBytes.Length);
                                layer.Values2.Add(value);
                                break;
                            case ValueKind.Float:
                                layer.Values2.Add(valuesProtobuf.ReadFixedFloat());
                                break;
                            case ValueKind.Double:
                                layer.Values2.Add(valuesProtobuf.ReadDouble());
                                break;
                            // Int and UInt both append the raw varint result without any sign
                            // handling.
                            case ValueKind.Int:
                                layer.Values2.Add(valuesProtobuf.ReadVarint());
                                break;
                            case ValueKind.UInt:
                                layer.Values2.Add(valuesProtobuf.ReadVarint());
                                break;
                            case ValueKind.SInt:
                                // Signed values are zigzag-decoded: a raw 5 gives (5 >> 1) ^ -1 =
                                // -3.
                                long sRaw = (long)valuesProtobuf.ReadVarint();
                                layer.Values2.Add((long)((ulong)sRaw >> 1) ^ -(sRaw & 1));
                                break;
                            case ValueKind.Bool:
                                // Only a raw value of exactly 1 counts as true; any other value is
                                // false.
                                layer.Values2.Add(valuesProtobuf.ReadVarint() == 1);
                                break;
                        }
                    }
                    break;
                case LayerField.Features:
                    // Features stay as raw bytes; their position here is the index that
                    // DecodeFeature later reads by.
                    layer.Features2.Add(protobuf.ReadBytes());
                    break;
                default:
                    protobuf.SkipField();
                    break;
            }
        }
        return layer;
    }

    /// <summary>
    /// Retrieves the names of layers in the tile cache.
    /// </summary>
    /// <returns>List of layer names.</returns>
    public List<string> GetTileNames()
    {
        // Returns a new list, so later LoadArchive calls do not change a list that was already
        // returned.
        return layers.Keys.ToList();
    }

    /// <summary>
    /// Parses tile data and adds the layers to the tile cache. Tiles can be composed from multiple Protobuf files.
    /// </summary>
    /// <param name="bytes">PBF - Byte array of tile data.</param>
    public void LoadArchive(byte[] bytes)
    {
        // Adds or replaces layers from one tile message, so calling it with several messages
        // merges all their layers into the same dictionary. Null input, or input shorter than two
        // bytes, throws. Input starting with the gzip header bytes leaves the dictionary
        // unchanged.
        if (bytes == null) throw new Exception("Tile data cannot be null");
        if (bytes.Length < 2) throw new Exception("Tile data cannot be empty");
        // Skip gzip-compressed data
        if (bytes[0] == 31 && bytes[1] == 139) return;

        WireReader protobuf = new WireReader(bytes);

        while (protobuf.TryReadTag())
        {
            // At the top level, only field 3 holds layers; every other field is skipped.
            if (protobuf.FieldNumber != (int)TileRootField.Layers) protobuf.SkipField();
            else
            {
                string layerName = null;

                // The whole layer is kept as bytes, so that GetTile can parse it later without
                // rereading the tile.
                byte[] layerData = protobuf.ReadBytes();

                WireReader layerProtobuf = new WireReader(layerData);

                while (layerProtobuf.TryReadTag())
                {
                    // Field 1 of a layer is its name. If the field appears more than once the last
                    // one wins, and every other field is skipped in this pass.
                    if (layerProtobuf.FieldNumber == 1) layerName = layerProtobuf.ReadUtf8String((ulong)layerProtobuf.ReadVarint());
                    else layerProtobuf.SkipField();
                }

                // A layer with no name is stored under the empty string, and a layer whose name is
                // already present replaces the earlier bytes.
                layers[layerName ?? string.Empty] = layerData;
            }
        }
    }

    /// <summary>
    /// Parsed data of a layer.
    /// </summary>
    public class TileData
    {
        /// <summary>
        /// Size of the layer's coordinate grid. The feature geometry methods use it as the far edge
        /// of the clip square, and it stays 0 when the field is absent.
        /// </summary>
        public ulong Extent2;

        /// <summary>
        /// Encoded feature messages in file order; the index accessors below take positions in this
        /// list.
        /// </summary>
        public List<byte[]> Features2;

        /// <summary>
        /// Keys2 and Values2 are shared tables that feature tags index into by position.
        /// </summary>
        public List<string> Keys2;

        public string Name2;

        public List<object> Values2;

        public ulong Version2;

        [System.Runtime.CompilerServices.SpecialName]
        public int GetFeatureTotal()
        {
            // Every count accessor in this class returns the number of stored features.
            return Features2.Count;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetFeatureLength()
        {
            return Features2.Count;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetFeatureQuantity()
        {
            return Features2.Count;
        }

        public TileFeature GetFeature(int index)
        {
            // Every index accessor calls DecodeFeature, so each call decodes the feature again and
            // returns a new TileFeature.
            return DecodeFeature(this, index);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetNumberOfFeatures()
        {
            return Features2.Count;
        }

        /// <summary>
        /// Lists start empty so ParseTile can append to them directly. Name2 stays null when the
        /// layer message has no name field.
        /// </summary>
        public TileData()
        {
            Features2 = new List<byte[]>();
            Keys2 = new List<string>();
            Values2 = new List<object>();
        }

        public TileFeature FeatureAt(int index)
        {
            return DecodeFeature(this, index);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetFeatureTally()
        {
            return Features2.Count;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetFeatureSize()
        {
            return Features2.Count;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetFeatureSum()
        {
            return Features2.Count;
        }

        public TileFeature DecodeFeatureAt(int index)
        {
            return DecodeFeature(this, index);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetFeatureTotalCount()
        {
            return Features2.Count;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetFeatureItems()
        {
            return Features2.Count;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetFeatureEntries()
        {
            return Features2.Count;
        }

        /// <summary>
        /// Property form of the same feature count.
        /// </summary>
        public int FeatureCount => Features2.Count;

        [System.Runtime.CompilerServices.SpecialName]
        public int GetFeatureRecords()
        {
            return Features2.Count;
        }

        public TileFeature FeatureByIndex(int index)
        {
            return DecodeFeature(this, index);
        }

        public TileFeature ReadFeature(int index)
        {
            return DecodeFeature(this, index);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetFeatureNodes()
        {
            return Features2.Count;
        }
    }

    /// <summary>
    /// Feature of a layer.
    /// </summary>
    public class TileFeature
    {
        /// <summary>
        /// Encoded command stream copied from the feature message. It is null if the message had no
        /// geometry field.
        /// </summary>
        public List<uint> Geometry2;

        public GeometryType Type2;

        /// <summary>
        /// Stays 0 when the feature message carries no id field.
        /// </summary>
        public ulong Id2;

        /// <summary>
        /// Flat list of key index and value index pairs into the owning layer's tables.
        /// </summary>
        public List<int> Tags2;

        /// <summary>
        /// Owning layer. It supplies the extent used for clipping and the key and value tables used
        /// for attributes.
        /// </summary>
        private TileData layer;

        /// <summary>
        /// Decodes the geometry and, only when clipBuffer is given, trims it to the tile square
        /// widened by that many units. Points are filtered by ApplyOffset; other types are clipped
        /// by ClipGeometry. Without a buffer, the decoded parts come back as they are, including
        /// coordinates outside the tile.
        /// </summary>
        public List<List<TilePoint>> GetPaths(uint? clipBuffer = null)
        {
            List<List<TilePoint>> result = DecodeGeometry(Type2, Geometry2);
            if (clipBuffer != null)
            {
                // Extent2 is cast to long to match the point coordinates.
                if (Type2 == GeometryType.POINT) result = ApplyOffset(result, (long)layer.Extent2, clipBuffer.Value);
                else result = ClipGeometry(result, Type2, (long)layer.Extent2, clipBuffer.Value);
            }
            return result;
        }

        /// <summary>
        /// Builds a dictionary from consecutive tag pairs. Example: Tags2 [0, 2, 1, 0] with Keys2
        /// ["a", "b"] and Values2 [x, y, z] gives a mapped to z and b mapped to x.
        /// </summary>
        public Dictionary<string, object> ExtractTrailingAttributes()
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();
            // An odd final tag has no partner, so the i + 1 bound leaves it out.
            for (int i = 0; i + 1 < Tags2.Count; i += 2)
            {
                int keyIndex = Tags2[i];
                int valueIndex = Tags2[i + 1];
                // A pair pointing outside either table is skipped instead of throwing.
                if (keyIndex < 0 || keyIndex >= layer.Keys2.Count || valueIndex < 0 || valueIndex >= layer.Values2.Count) continue;
                // Dictionary.Add throws ArgumentException if two pairs resolve to the same key.
                properties.Add(layer.Keys2[keyIndex], layer.Values2[valueIndex]);
            }
            return properties;
        }

        public TileFeature(TileData layer)
        {
            this.layer = layer;
            // Tags2 starts empty, so a feature without tags gives no attributes. The other fields
            // keep their defaults until DecodeFeature sets them.
            Tags2 = new List<int>();
        }

        public List<List<TilePoint>> GetBoundary(uint? clipBuffer = null)
        {
            // Same decode-and-clip steps as GetPaths.
            List<List<TilePoint>> result = DecodeGeometry(Type2, Geometry2);
            if (clipBuffer != null)
            {
                if (Type2 == GeometryType.POINT) result = ApplyOffset(result, (long)layer.Extent2, clipBuffer.Value);
                else result = ClipGeometry(result, Type2, (long)layer.Extent2, clipBuffer.Value);
            }
            return result;
        }

        public List<List<TilePoint>> GetSegments(uint? clipBuffer = null)
        {
            // Same decode-and-clip steps as GetPaths.
            List<List<TilePoint>> result = DecodeGeometry(Type2, Geometry2);
            if (clipBuffer != null)
            {
                if (Type2 == GeometryType.POINT) result = ApplyOffset(result, (long)layer.Extent2, clipBuffer.Value);
                else result = ClipGeometry(result, Type2, (long)layer.Extent2, clipBuffer.Value);
            }

            return result;
        }

        public List<List<TilePoint>> GetStrokes(uint? clipBuffer = null)
        {
            List<List<TilePoint>> result = DecodeGeometry(Type2, Geometry2);
            if (clipBuffer != null)
            {
                if (Type2 == GeometryType.POINT) result = ApplyOffset(result, (long)layer.Extent2, clipBuffer.Value);
                else result = ClipGeometry(result, Type2, (long)layer.Extent2, clipBuffer.Value);
            }
            return result;
        }

        public List<List<TilePoint>> GetFill(uint? clipBuffer = null)
        {
            // Same decode-and-clip steps as GetPaths; for polygons, the buffered clip uses
            // non-zero fill.
            List<List<TilePoint>> result = DecodeGeometry(Type2, Geometry2);
            if (clipBuffer != null)
            {
                if (Type2 == GeometryType.POINT) result = ApplyOffset(result, (long)layer.Extent2, clipBuffer.Value);
                else result = ClipGeometry(result, Type2, (long)layer.Extent2, clipBuffer.Value);
            }
            return result;
        }

        public List<List<TilePoint>> GetLines(uint? clipBuffer = null)
        {
            List<List<TilePoint>> result = DecodeGeometry(Type2, Geometry2);
            if (clipBuffer != null)
            {
                if (Type2 == GeometryType.POINT) result = ApplyOffset(result, (long)layer.Extent2, clipBuffer.Value);
                else result = ClipGeometry(result, Type2, (long)layer.Extent2, clipBuffer.Value);
            }
            return result;
        }

        public List<List<TilePoint>> GetPolygons(uint? clipBuffer = null)
        {
            List<List<TilePoint>> result = DecodeGeometry(Type2, Geometry2);
            if (clipBuffer != null)
            {
                if (Type2 == GeometryType.POINT) result = ApplyOffset(result, (long)layer.Extent2, clipBuffer.Value);
                else result = ClipGeometry(result, Type2, (long)layer.Extent2, clipBuffer.Value);
            }
            return result;
        }

        public Dictionary<string, object> ExtractRoughAttributes()
        {
            // Same pairing, bounds checks and duplicate-key behaviour as
            // ExtractTrailingAttributes.
            Dictionary<string, object> properties = new Dictionary<string, object>();
            for (int i = 0; i + 1 < Tags2.Count; i += 2)
            {
                int keyIndex = Tags2[i];
                int valueIndex = Tags2[i + 1];
                if (keyIndex < 0 || keyIndex >= layer.Keys2.Count || valueIndex < 0 || valueIndex >= layer.Values2.Count) continue;
                properties.Add(layer.Keys2[keyIndex], layer.Values2[valueIndex]);
            }
            return properties;
        }

        public List<List<TilePoint>> GetClippedCoordinates(uint? clipBuffer = null)
        {
            // Same decode-and-clip steps as GetPaths.
            List<List<TilePoint>> result = DecodeGeometry(Type2, Geometry2);
            if (clipBuffer != null)
            {
                if (Type2 == GeometryType.POINT) result = ApplyOffset(result, (long)layer.Extent2, clipBuffer.Value);
                else result = ClipGeometry(result, Type2, (long)layer.Extent2, clipBuffer.Value);
            }
            return result;
        }

        public List<List<TilePoint>> GetClippedBoundary(uint? clipBuffer = null)
        {
            List<List<TilePoint>> result = DecodeGeometry(Type2, Geometry2);
            if (clipBuffer != null)
            {
                if (Type2 == GeometryType.POINT) result = ApplyOffset(result, (long)layer.Extent2, clipBuffer.Value);
                else result = ClipGeometry(result, Type2, (long)layer.Extent2, clipBuffer.Value);
            }
            return result;
        }

        public List<List<TilePoint>> GetClippedSegments(uint? clipBuffer = null)
        {
            List<List<TilePoint>> result = DecodeGeometry(Type2, Geometry2);
            if (clipBuffer != null)
            {
                if (Type2 == GeometryType.POINT) result = ApplyOffset(result, (long)layer.Extent2, clipBuffer.Value);
                else result = ClipGeometry(result, Type2, (long)layer.Extent2, clipBuffer.Value);
            }
            return result;
        }

        public List<List<TilePoint>> GetClippedVertices(uint? clipBuffer = null)
        {
            // Same decode-and-clip steps as GetPaths; for point features it keeps or drops points
            // but never moves them.
            List<List<TilePoint>> result = DecodeGeometry(Type2, Geometry2);
            if (clipBuffer != null)
            {
                if (Type2 == GeometryType.POINT) result = ApplyOffset(result, (long)layer.Extent2, clipBuffer.Value);
                else result = ClipGeometry(result, Type2, (long)layer.Extent2, clipBuffer.Value);
            }
            return result;
        }

        public List<List<TilePoint>> GetClippedStrokes(uint? clipBuffer = null)
        {
            List<List<TilePoint>> result = DecodeGeometry(Type2, Geometry2);
            if (clipBuffer != null)
            {
                if (Type2 == GeometryType.POINT) result = ApplyOffset(result, (long)layer.Extent2, clipBuffer.Value);
                else result = ClipGeometry(result, Type2, (long)layer.Extent2, clipBuffer.Value);
            }
            return result;
        }

        public List<List<TilePoint>> GetClippedFill(uint? clipBuffer = null)
        {
            List<List<TilePoint>> result = DecodeGeometry(Type2, Geometry2);
            if (clipBuffer != null)
            {
                if (Type2 == GeometryType.POINT) result = ApplyOffset(result, (long)layer.Extent2, clipBuffer.Value);
                else result = ClipGeometry(result, Type2, (long)layer.Extent2, clipBuffer.Value);
            }

            return result;
        }
    }

    /// <summary>
    /// Integer coordinate in tile units, used both for decoded geometry and for clipping.
    /// </summary>
    public struct TilePoint
    {
        public long X, Y;

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsApart(TilePoint a, TilePoint b)
        {
            // Each inequality helper in this struct returns true when either coordinate differs.
            return a.X != b.X || a.Y != b.Y;
        }

        public TilePoint(TilePoint other) { X = other.X; Y = other.Y; }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsEqual(TilePoint a, TilePoint b)
        {
            // Each equality helper in this struct compares both coordinates exactly.
            return a.X == b.X && a.Y == b.Y;
        }

        public override int GetHashCode() { return base.GetHashCode(); }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsIdentical(TilePoint a, TilePoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsCoincide(TilePoint a, TilePoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsSame(TilePoint a, TilePoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TilePoint AddPoints(TilePoint a, TilePoint b)
        {
            // Each addition helper adds componentwise; long overflow wraps unless checked
            // arithmetic is enabled.
            return new TilePoint(a.X + b.X, a.Y + b.Y);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TilePoint SumPoints(TilePoint a, TilePoint b)
        {
            return new TilePoint(a.X + b.X, a.Y + b.Y);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TilePoint PlusPoints(TilePoint a, TilePoint b)
        {
            return new TilePoint(a.X + b.X, a.Y + b.Y);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsDistinct(TilePoint a, TilePoint b)
        {
            return a.X != b.X || a.Y != b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TilePoint JoinPoints(TilePoint a, TilePoint b)
        {
            return new TilePoint(a.X + b.X, a.Y + b.Y);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TilePoint ShiftPoints(TilePoint a, TilePoint b)
        {
            return new TilePoint(a.X + b.X, a.Y + b.Y);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsDiverge(TilePoint a, TilePoint b)
        {
            return a.X != b.X || a.Y != b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsMatch(TilePoint a, TilePoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public override bool Equals(object obj)
        {
            // Matches only another boxed TilePoint with the same X and Y; null and objects of
            // other types give false.
            if (obj == null) { return false; }
            if (obj is TilePoint)
            {
                TilePoint other = (TilePoint)obj;
                return X == other.X && Y == other.Y;
            }
            return false;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsDisjoint(TilePoint a, TilePoint b)
        {
            return a.X != b.X || a.Y != b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsSeparate(TilePoint a, TilePoint b)
        {
            return a.X != b.X || a.Y != b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsCongruent(TilePoint a, TilePoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsUnchanged(TilePoint a, TilePoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsAligned(TilePoint a, TilePoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TilePoint MergePoints(TilePoint a, TilePoint b)
        {
            return new TilePoint(a.X + b.X, a.Y + b.Y);
        }

        public TilePoint(long x, long y) { X = x; Y = y; }

        [System.Runtime.CompilerServices.SpecialName]
        public static TilePoint CombinePoints(TilePoint a, TilePoint b)
        {
            return new TilePoint(a.X + b.X, a.Y + b.Y);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsDisagree(TilePoint a, TilePoint b)
        {
            return a.X != b.X || a.Y != b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsEquivalent(TilePoint a, TilePoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsTwinned(TilePoint a, TilePoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TilePoint OffsetPoints(TilePoint a, TilePoint b)
        {
            return new TilePoint(a.X + b.X, a.Y + b.Y);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TilePoint TotalPoints(TilePoint a, TilePoint b)
        {
            return new TilePoint(a.X + b.X, a.Y + b.Y);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TilePoint AccumulatePoints(TilePoint a, TilePoint b)
        {
            return new TilePoint(a.X + b.X, a.Y + b.Y);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TilePoint PileUpPoints(TilePoint a, TilePoint b)
        {
            return new TilePoint(a.X + b.X, a.Y + b.Y);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TilePoint SumVectors(TilePoint a, TilePoint b)
        {
            return new TilePoint(a.X + b.X, a.Y + b.Y);
        }

        /// <summary>
        /// Formats as X, then a comma and space, then Y, for example 25, 17.
        /// </summary>
        public override string ToString() { return X.ToString() + ", " + Y.ToString(); }

        [System.Runtime.CompilerServices.SpecialName]
        public static TilePoint AddVectors(TilePoint a, TilePoint b)
        {
            return new TilePoint(a.X + b.X, a.Y + b.Y);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsUnlike(TilePoint a, TilePoint b)
        {
            return a.X != b.X || a.Y != b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TilePoint PlusVectors(TilePoint a, TilePoint b)
        {
            return new TilePoint(a.X + b.X, a.Y + b.Y);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsCoincident(TilePoint a, TilePoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TilePoint ShiftVectors(TilePoint a, TilePoint b)
        {
            return new TilePoint(a.X + b.X, a.Y + b.Y);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsInterchangeable(TilePoint a, TilePoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TilePoint OffsetVectors(TilePoint a, TilePoint b)
        {
            return new TilePoint(a.X + b.X, a.Y + b.Y);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsLevel(TilePoint a, TilePoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsOverlap(TilePoint a, TilePoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsDiffer(TilePoint a, TilePoint b)
        {
            return a.X != b.X || a.Y != b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsConform(TilePoint a, TilePoint b)
        {
            // ClipGeometry uses this to test whether a polygon ring's first and last points meet.
            return a.X == b.X && a.Y == b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TilePoint CombineVectors(TilePoint a, TilePoint b)
        {
            return new TilePoint(a.X + b.X, a.Y + b.Y);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsMirror(TilePoint a, TilePoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool PointsIndistinct(TilePoint a, TilePoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }
    }

    private enum FeatureField
    {
        /// <summary>
        /// Field numbers inside a feature message. Raster has no case in DecodeFeature and is
        /// skipped.
        /// </summary>
        Id = 1,
        Tags = 2,
        Type = 3,
        Geometry = 4,
        Raster = 5
    }

    /// <summary>
    /// Geometry type of a feature
    /// </summary>
    public enum GeometryType
    {
        /// <summary>
        /// UNKNOWN geometry is decoded like a line, with ClosePath ignored, yet ClipGeometry treats
        /// it as a closed path.
        /// </summary>
        UNKNOWN = 0,
        POINT = 1,
        LINESTRING = 2,
        POLYGON = 3
    }

    // Layer properties
    // https://github.com/mapbox/vector-tile-spec/tree/master/2.1
    private enum LayerField
    {
        /// <summary>
        /// Field numbers inside a layer message. LoadArchive reads field 1 directly as the layer
        /// name rather than through this enum.
        /// </summary>
        Version = 15,
        Name = 1,
        Features = 2,
        Keys = 3,
        Values = 4,
        Extent = 5
    }

    private enum TileRootField
    {
        /// <summary>
        /// Top-level tile field that holds each layer message.
        /// </summary>
        Layers = 3
    }

    private enum GeometryCommand
    {
        /// <summary>
        /// Command ids carried in the low three bits of each command integer.
        /// </summary>
        MoveTo = 1,
        LineTo = 2,
        ClosePath = 7
    }

    private enum ValueKind
    {
        /// <summary>
        /// Field numbers inside a value message. An entry using a number outside this set matches
        /// no case and appends nothing.
        /// </summary>
        String = 1,
        Float = 2,
        Double = 3,
        Int = 4,
        UInt = 5,
        SInt = 6,
        Bool = 7
    }
}
