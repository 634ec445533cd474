// Stand-in for UnityEngine.TerrainLayer: a terrain texture layer.
namespace UnityEngine
{
    public class TerrainLayer : Object
    {
    }
}
