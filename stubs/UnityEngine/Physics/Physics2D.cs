// Stand-in for UnityEngine.Physics2D: there is no 2D physics here; a ray meets no 2D collider.
namespace UnityEngine
{
    public static class Physics2D
    {
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance) => default(RaycastHit2D);
    }
}
