// A places autocomplete prediction (description, place id, types) read from the service's XML prediction element:
// declared nowhere in 005; its callers build it from the element.
using System.Collections.Generic;

public class PlaceResult4
{
    public string description;
    public string placeId;
    public string[] types;

    public PlaceResult4(XmlNodeWrapper node)
    {
        description = node.ReadString("description");
        placeId = node.ReadString("place_id");
        List<string> list = new List<string>();
        // Every child element named "type" adds one entry, in document order; with no such child,
        // types is an empty array, not null.
        foreach (XmlNodeWrapper child in node) if (child.ElementName == "type") list.Add(child.GetValue());
        types = list.ToArray();
    }
}
