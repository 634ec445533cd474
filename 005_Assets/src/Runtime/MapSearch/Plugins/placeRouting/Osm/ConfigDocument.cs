/*
 * Turns map XML into collections of nodes, ways, relations and areas. The loose parser ignores
 * unknown element names and, on any error, logs the input and returns what it had collected so
 * far.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;

using System.Windows.Forms;

using Path = System.IO.Path;
public partial class ConfigDocument : LoadOperation
{
    public static void ParseOsmElements(string xml, out List<GeoNode> nodes, out List<Way> ways, out List<Relation> relations)
    {
        // Holds the tagged-element list from the five-output overload, which this three-output
        // form discards.
        List<TaggedElement> _;
        ConfigDocument.ParseOsmElements(xml, out nodes, out ways, out relations, out _);
    }
    public static void ParseEntriesLoose(string xml, out Dictionary<string, GeoNode> nodes, out List<Way> ways, out List<Relation> relations, out List<TaggedElement> areas)
    {
        // The outputs are created before the try, so callers get non-null collections even when
        // parsing fails.
        nodes = new Dictionary<string, GeoNode>();
        ways = new List<Way>();
        relations = new List<Relation>();
        areas = new List<TaggedElement>();
        try
        {
            foreach (XmlElementWrapper current in XmlElementWrapper.ParseXmlLogged(xml))
            {
                if (current.ElementName == "node")
                {
                    GeoNode geoNode = new GeoNode(current);
                    // A later node with a repeated id is dropped, so the first one read wins.
                    if (!nodes.ContainsKey(geoNode.Id)) nodes.Add(geoNode.Id, geoNode);
                }
                else if (current.ElementName == "way")
                {
                    ways.Add(new Way(current));
                }
                else if (current.ElementName == "relation")
                {
                    relations.Add(new Relation(current));
                }
                else if (current.ElementName == "area")
                {
                    areas.Add(new TaggedElement(current));
                }
            }
        }
        catch
        {
            // The error is swallowed, and the collections keep the elements parsed before the
            // failure.
            Debug.Log(xml);
        }
    }
}
