// Stand-in for UnityEngine.MeshCollider.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (sharedMesh == null) return base.bounds;
                var b = new Bounds(transform.TransformPoint(sharedMesh.bounds.min), Vector3.zero);
                b.Encapsulate(transform.TransformPoint(sharedMesh.bounds.max));
                return b;
            }
        }
    }
}
