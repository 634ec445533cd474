// A result element of a map web service's XML response, declared nowhere in 005: its callers build it from the element.
using UnityEngine;

public class ExtractedValue
{
    public XmlNodeWrapper node;

    public ExtractedValue(XmlNodeWrapper node)
    {
        // The element is stored as given; nothing is read from it here.
        this.node = node;
    }
}
