using UnityEngine;
using WelmeTor.FileStream;

// Conversions of the data layer's geometry values into the engine's, as the live link's builders and the material
// shaders use them.
public static class ProceduralMesh
{
    public static UnityEngine.Vector3 ToU3DV3(this WelmeTor.FileStream.Vector3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);

    public static Bounds ToU3DBounds(this BoundingBox box)
    {
        var bounds = new Bounds(box.Min.ToU3DV3(), UnityEngine.Vector3.zero);
        bounds.Encapsulate(box.Max.ToU3DV3());
        return bounds;
    }

    public static UnityEngine.Color ToU3DColor(this WelmeTor.FileStream.Color c) => new UnityEngine.Color(c.r, c.g, c.b, c.a);
}
