// The OSM document's parsers, and its light XML node's scanning steps, under the names their callers use.
using System.Collections.Generic;

public partial class ConfigDocument
{
    /// <summary>The Overpass request of a query, under the name the OSM example calls it.</summary>
    public static ConfigDocument FromJsonText(string query)
    {
        // Despite the name, query is handed to CreateOverpassRequest as it is; nothing here parses
        // JSON.
        return CreateOverpassRequest(query);
    }

    /// <summary>
    /// The listed, linked and feature parsers are all ParseOsmElements under other names. Each
    /// fills the same four out lists, so changing one changes all three.
    /// </summary>
    private static void ParseListedDocument(string response, out List<GeoNode> nodes, out List<Way> ways, out List<Relation> relations, out List<TaggedElement> areas)
    {
        ParseOsmElements(response, out nodes, out ways, out relations, out areas);
    }

    private static void ParseLinkedDocument(string response, out List<GeoNode> nodes, out List<Way> ways, out List<Relation> relations, out List<TaggedElement> areas)
    {
        ParseOsmElements(response, out nodes, out ways, out relations, out areas);
    }

    private static void ParseFeatureDocument(string response, out List<GeoNode> nodes, out List<Way> ways, out List<Relation> relations, out List<TaggedElement> areas)
    {
        ParseOsmElements(response, out nodes, out ways, out relations, out areas);
    }

    /// <summary>
    /// The keyed and named parsers both forward to ParseEntriesLoose, which returns nodes in a
    /// dictionary keyed by string instead of a list.
    /// </summary>
    private static void ParseKeyedDocument(string response, out Dictionary<string, GeoNode> nodes, out List<Way> ways, out List<Relation> relations, out List<TaggedElement> areas)
    {
        ParseEntriesLoose(response, out nodes, out ways, out relations, out areas);
    }

    private static void ParseNamedDocument(string response, out Dictionary<string, GeoNode> nodes, out List<Way> ways, out List<Relation> relations, out List<TaggedElement> areas)
    {
        ParseEntriesLoose(response, out nodes, out ways, out relations, out areas);
    }

    public partial class ConfigNode
    {
        public string GetAttribute(string key) { return FindAttribute(key); }

        /// <summary>
        /// Both key-end names share FindSegmentBounds; last reports the character at which the
        /// segment stopped.
        /// </summary>
        private void FindKeyEnd(string html, int pos, out int start, out int end, out char last) { FindSegmentBounds(html, pos, out start, out end, out last); }
        private void FindWordKeyEnd(string html, int pos, out int start, out int end, out char last) { FindSegmentBounds(html, pos, out start, out end, out last); }
        private void FindMarkerSpan(string html, int pos, out int start, out int end) { FindMarkerPair(html, pos, out start, out end); }
        /// <summary>
        /// Five names for TryReadKeyValuePair. pos advances through ref, so callers continue
        /// reading from where it stopped.
        /// </summary>
        private bool ReadKeyValuePair(string html, ref int pos, out char last) { return TryReadKeyValuePair(html, ref pos, out last); }
        private bool TryReadSegmentEntry(string html, ref int pos, out char last) { return TryReadKeyValuePair(html, ref pos, out last); }
        private bool ReadPairUntilEnd(string html, ref int pos, out char last) { return TryReadKeyValuePair(html, ref pos, out last); }
        private bool TryReadPair(string html, ref int pos, out char last) { return TryReadKeyValuePair(html, ref pos, out last); }
        private bool ReadAddressEntry(string html, ref int pos, out char last) { return TryReadKeyValuePair(html, ref pos, out last); }
        private void AddChildNode(string html, ref int pos) { AddChild(html, ref pos); }
    }
}
