// OSM elements' members under the names that the building scripts kept from the obfuscated build.
using UnityEngine;

public abstract partial class TaggedElement2
{
    public string NPEMPIGGFNK(string key) { return GetTagValue(key); }
}
