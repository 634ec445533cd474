// Stand-in for UnityEngine.LightType and LightShadows.
namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point, Area, Rectangle = 3, Disc }

    public enum LightShadows { None, Hard, Soft }
}
