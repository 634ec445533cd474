// One result of the elevation request (elevation, location, resolution): declared nowhere in 005.
using UnityEngine;

public class ApiResultItem
{
    /// <summary>The elevation in metres (the example reads it under the obfuscated build's name).</summary>
    public double GGENNFIKILP;
    public Vector2 location;
    public double resolution;

    public double elevation { get { return GGENNFIKILP; } }

    public ApiResultItem(XmlNodeWrapper node)
    {
        GGENNFIKILP = node.ReadString<double>("elevation");
        location = XmlNodeWrapper.ReadLngLat(node.GetChild("location"));
        resolution = node.ReadString<double>("resolution");
    }
}
