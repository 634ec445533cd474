// Stand-in for UnityEngine.GUILayoutOption: a layout option of an IMGUI element.
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
    }
}
