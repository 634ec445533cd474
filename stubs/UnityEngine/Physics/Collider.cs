// Stand-in for UnityEngine.Collider (no physics simulation here).
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>Casts the ray against the collider's bounds (the normal is that of the face hit).</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            float distance;
            if (!bounds.IntersectRay(ray, out distance) || distance > maxDistance) return false;
            Vector3 point = ray.GetPoint(distance);
            Bounds b = bounds;
            Vector2 uv = new Vector2(b.size.x > 0 ? (point.x - b.min.x) / b.size.x : 0, b.size.z > 0 ? (point.z - b.min.z) / b.size.z : 0);
            hitInfo = new RaycastHit { collider = this, point = point, distance = distance, normal = FaceNormal(b, point), textureCoord = uv };
            return true;
        }

        // The normal of the bounds' face that a point lies on (the nearest face).
        private static Vector3 FaceNormal(Bounds b, Vector3 p)
        {
            float[] gaps = { p.x - b.min.x, b.max.x - p.x, p.y - b.min.y, b.max.y - p.y, p.z - b.min.z, b.max.z - p.z };
            var nearest = System.Array.IndexOf(gaps, System.Linq.Enumerable.Min(gaps));
            var normal = Vector3.zero;
            normal[nearest / 2] = nearest % 2 == 0 ? -1 : 1;
            return normal;
        }
    }
}
