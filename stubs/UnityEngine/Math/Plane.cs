// Stand-in for UnityEngine.Plane: a normal and the distance from the origin (points p with dot(normal, p) + distance = 0).
namespace UnityEngine
{
    public struct Plane
    {
        public Vector3 normal { get; set; }
        public float distance { get; set; }

        public Plane(Vector3 inNormal, float d)
        {
            normal = inNormal.normalized;
            distance = d;
        }

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(normal, point) + distance;
        public Vector3 ClosestPointOnPlane(Vector3 point) => point - normal * GetDistanceToPoint(point);
        public bool Raycast(Ray ray, out float enter)
        {
            var denom = Vector3.Dot(ray.direction, normal);
            var num = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Approximately(denom, 0f)) { enter = 0f; return false; }
            enter = num / denom;
            return enter > 0f;
        }
    }
}
