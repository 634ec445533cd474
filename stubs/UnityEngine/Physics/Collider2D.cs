// Stand-in for UnityEngine.Collider2D: a 2D physics shape.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
    }
}
