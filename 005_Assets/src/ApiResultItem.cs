// One result of the elevation request (elevation, location, resolution): declared nowhere in 005.
using UnityEngine;

public class ApiResultItem
{
    /// <summary>The elevation in metres.</summary>
    public double elevation;
    public Vector2 location;
    public double resolution;

    public ApiResultItem(XmlNodeWrapper node)
    {
        elevation = node.ReadString<double>("elevation");
        // The location child goes through ReadLngLat, so the vector follows that helper's
        // longitude/latitude order.
        location = XmlNodeWrapper.ReadLngLat(node.GetChild("location"));
        resolution = node.ReadString<double>("resolution");
    }
}
