// Stand-in for UnityEngine.Canvas: the root of a uGUI hierarchy.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }
}
