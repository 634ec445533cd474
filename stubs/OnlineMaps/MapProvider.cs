// Stand-in for the Online Maps core's provider list (absent from the repository): the map types whose tile URLs the
// tiles request. The one built-in provider serves its tiles from the map services' base address (OnlineMaps.servicesUrl).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public partial class MapProvider
{
    public string id;
    public string title;
    public MapType[] types;
    /// <summary>The provider's settings (an access token...), as a tree.</summary>
    public TreeNode[] extraFields;
    public string Id { get { return id; } }

    public MapProvider(string id, string title, params MapType[] types)
    {
        this.id = id;
        this.title = title;
        this.types = types;
        foreach (MapType t in types) t.provider = this;
    }

    private static MapProvider[] providers;

    public static MapProvider[] GetProviders()
    {
        if (providers == null)
        {
            providers = new[]
            {
                new MapProvider("local", "Local map services",
                    new MapType("map", "{services}/tiles/{zoom}/{x}/{y}.png"),
                    new MapType("satellite", "{services}/tiles/{zoom}/{x}/{y}.png?type=satellite")),
                new MapProvider("custom", "Custom", new MapType("custom", null) { IsCustom = true })
            };
        }
        return providers;
    }

    public static MapType FindMapType(string mapTypeID)
    {
        MapProvider[] all = GetProviders();
        if (string.IsNullOrEmpty(mapTypeID)) return all[0].types[0];
        string[] parts = mapTypeID.Split('.');
        foreach (MapProvider p in all)
        {
            if (p.id != parts[0]) continue;
            if (parts.Length == 1) return p.types[0];
            foreach (MapType t in p.types) if (t.id == parts[1]) return t;
            return p.types[0];
        }
        return all[0].types[0];
    }

    /// <summary>A tile URL template with its {zoom}, {x}, {y} and {services} replaced.</summary>
    internal static string ExpandTileTokens(string template, MapTile tile)
    {
        return Regex.Replace(template, "{\\w+}", m =>
        {
            switch (m.Value)
            {
                case "{services}": return OnlineMaps.servicesUrl;
                case "{zoom}": return tile.Zoom.ToString();
                case "{x}": return tile.X.ToString();
                case "{y}": return tile.Y.ToString();
            }
            return m.Value;
        });
    }

    public abstract class TreeNode
    {
    }

    public class LeafNode : TreeNode
    {
        public string token;
        public string value;
    }

    public class ContainerNode : TreeNode
    {
        public TreeNode[] fields;
    }

    public class MapType
    {
        public string id;
        public string urlTemplate;
        public bool IsCustom;
        public MapProvider provider;
        public TreeNode[] extraFields;

        public MapType(string id, string urlTemplate)
        {
            this.id = id;
            this.urlTemplate = urlTemplate;
        }

        public string fullID { get { return provider.id + "." + id; } }
        public string FullId { get { return fullID; } }
        public string Id { get { return id; } }
        public MapProvider Provider { get { return provider; } }

        public string ExpandBraceWordTokens(MapTile tile)
        {
            return ExpandTileTokens(urlTemplate, tile);
        }

        public override string ToString() { return fullID; }
    }
}
