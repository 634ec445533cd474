// Stand-in for UnityEngine.Physics: ray casts against the enabled colliders of the scene (by their bounds).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
        {
            var ray = new Ray(origin, direction);
            var hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (c.enabled && c.Raycast(ray, out RaycastHit hit, maxDistance)) hits.Add(hit);
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = ~0) =>
            RaycastAll(ray.origin, ray.direction, maxDistance).Where(h => h.collider == null || (layerMask & (1 << h.collider.gameObject.layer)) != 0).ToArray();

        // Ray casts limited to the colliders on the layers of a mask.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = RaycastAll(origin, direction, maxDistance).FirstOrDefault(h => (layerMask & (1 << h.collider.gameObject.layer)) != 0);
            return hitInfo.collider != null;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            RaycastHit[] hits = RaycastAll(ray.origin, ray.direction, maxDistance);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        // For the Unity app (005).
        public static bool queriesHitBackfaces { get; set; }

        /// <summary>The enabled colliders whose bounds meet the sphere.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            return Object.FindObjectsOfType<Collider>()
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
                .ToArray();
        }

        public const int DefaultRaycastLayers = ~4;

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) => OverlapSphere(position, radius, layerMask).Length > 0;

        /// <summary>How far apart two colliders' bounds must move (along the axis of least overlap) to stop overlapping.</summary>
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            var a = colliderA.bounds; var b = colliderB.bounds;
            direction = Vector3.zero; distance = 0f;
            if (!a.Intersects(b)) return false;
            float dx = Mathf.Min(a.max.x - b.min.x, b.max.x - a.min.x), dy = Mathf.Min(a.max.y - b.min.y, b.max.y - a.min.y), dz = Mathf.Min(a.max.z - b.min.z, b.max.z - a.min.z);
            if (dx <= dy && dx <= dz) { distance = dx; direction = new Vector3(a.center.x >= b.center.x ? 1 : -1, 0, 0); }
            else if (dy <= dz) { distance = dy; direction = new Vector3(0, a.center.y >= b.center.y ? 1 : -1, 0); }
            else { distance = dz; direction = new Vector3(0, 0, a.center.z >= b.center.z ? 1 : -1); }
            return true;
        }
    }
}
