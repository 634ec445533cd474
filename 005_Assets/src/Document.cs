// An elevation response of the elevation service (Bing Maps Elevations' resource sets of resources holding the
// elevations and the zoom level), read from its JSON (deserialized by name) or its XML: declared nowhere in 005.
using System.Collections.Generic;

/// <summary>
/// Two paths fill it. JsonReader matches the aliased camel-case names; the XML constructor reads
/// PascalCase elements.
/// </summary>
public class Document
{
    [JsonReader.JsonAlias("resourceSets")]
    public ResourceSet[] ResourceSets;
    [JsonReader.JsonAlias("statusCode")]
    public int StatusCode;

    public Document()
    {
    }

    public Document(XmlNodeWrapper node)
    {
        StatusCode = node.ReadString<int>("StatusCode");
        List<ResourceSet> sets = new List<ResourceSet>();
        // Every child of ResourceSets is taken as a set and every child of Resources as a
        // resource, whatever its element name.
        foreach (XmlNodeWrapper set in node.GetChild("ResourceSets"))
        {
            List<Resource> resources = new List<Resource>();
            foreach (XmlNodeWrapper resource in set.GetChild("Resources"))
            {
                List<int> elevations = new List<int>();
                // One int per Elevations child, kept in document order.
                foreach (XmlNodeWrapper value in resource.GetChild("Elevations")) elevations.Add(value.GetValue<int>());
                resources.Add(new Resource { Elevations = elevations.ToArray(), ZoomLevel = resource.ReadString<int>("ZoomLevel") });
            }
            sets.Add(new ResourceSet { Resources = resources.ToArray() });
        }
        ResourceSets = sets.ToArray();
    }

    public class ResourceSet
    {
        [JsonReader.JsonAlias("resources")]
        public Resource[] Resources;
    }

    public class Resource
    {
        [JsonReader.JsonAlias("elevations")]
        public int[] Elevations;
        [JsonReader.JsonAlias("zoomLevel")]
        public int ZoomLevel;
    }
}
