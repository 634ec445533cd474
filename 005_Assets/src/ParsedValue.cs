// A result element of a map web service's XML response, declared nowhere in 005: its callers build it from the element.
using UnityEngine;

public class ParsedValue
{
    /// <summary>
    /// The wrapper is held by reference. Nothing here reads it.
    /// </summary>
    public XmlNodeWrapper node;

    public ParsedValue(XmlNodeWrapper node)
    {
        this.node = node;
    }
}
