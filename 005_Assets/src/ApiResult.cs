// A location of the location service's XML answer (Bing Maps Locations: Name, Point/Latitude and Longitude, Address
// fields): declared nowhere in 005; its callers build it from the element.
using System.Collections.Generic;
using UnityEngine;

public class ApiResult
{
    public string name;
    public Vector2 point;
    public Dictionary<string, string> locationInfo = new Dictionary<string, string>();

    /// <summary>
    /// Point is stored as (longitude, latitude) in x and y. Each Address child becomes a
    /// locationInfo key named after its element, and a repeated name keeps the last value.
    /// </summary>
    public ApiResult(XmlNodeWrapper node)
    {
        foreach (XmlNodeWrapper child in node)
        {
            if (child.ElementName == "Name") name = child.GetValue();
            else if (child.ElementName == "Point") point = new Vector2(child.ReadString<float>("Longitude"), child.ReadString<float>("Latitude"));
            else if (child.ElementName == "Address") foreach (XmlNodeWrapper field in child) locationInfo[field.ElementName] = field.GetValue();
        }
    }
}
