// The node's position under the name that the building scripts kept from the obfuscated build.
using UnityEngine;

public partial class GeoNode
{
    public static Vector2 GEIBMMPDJOH(GeoNode node) { return node; }
}
