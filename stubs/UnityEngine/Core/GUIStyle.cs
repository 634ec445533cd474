// Stand-in for UnityEngine.GUIStyle: the look of an IMGUI element.
namespace UnityEngine
{
    public class GUIStyle
    {
    }
}
