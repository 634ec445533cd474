// Stand-in for UnityEngine.RaycastHit2D: the result of a 2D ray cast.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }
}
