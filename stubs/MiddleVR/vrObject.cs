// Stand-in for MiddleVR's vrObject (SWIG wrapper of a native kernel object, e.g. a device driver): its name and the
// properties it publishes.
using System.Collections.Generic;

public class vrObject
{
    private readonly string m_Name;
    private readonly Dictionary<string, vrProperty> m_Properties = new Dictionary<string, vrProperty>();

    internal vrObject(string iName) { m_Name = iName; }

    public string GetName() => m_Name;

    public vrProperty GetProperty(string iPropertyName) => m_Properties.TryGetValue(iPropertyName, out var p) ? p : null;

    /// <summary>Publishes a property (what the object's driver does in the native SDK).</summary>
    public vrProperty AddProperty(string iPropertyName, vrValue iValue) => m_Properties[iPropertyName] = new vrProperty(iPropertyName, iValue);
}
