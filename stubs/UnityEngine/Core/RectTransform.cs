// Stand-in for UnityEngine.RectTransform: a transform with a rectangle (uGUI layout).
namespace UnityEngine
{
    public class RectTransform : Transform
    {
    }
}
