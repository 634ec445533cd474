// Stand-in for UnityEngine.Collider (no physics simulation here).
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>Casts the ray against the collider's bounds.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            float distance;
            if (!bounds.IntersectRay(ray, out distance) || distance > maxDistance) return false;
            Vector3 point = ray.GetPoint(distance);
            Bounds b = bounds;
            Vector2 uv = new Vector2(b.size.x > 0 ? (point.x - b.min.x) / b.size.x : 0, b.size.z > 0 ? (point.z - b.min.z) / b.size.z : 0);
            hitInfo = new RaycastHit { collider = this, point = point, distance = distance, normal = Vector3.up, textureCoord = uv };
            return true;
        }
    }
}
