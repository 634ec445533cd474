// Stand-in for UnityEngine.RaycastHit.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int triangleIndex { get; set; }
        /// <summary>The texture coordinate at the hit (0..1 over the collider's bounds, x and z).</summary>
        public Vector2 textureCoord { get; set; }
        /// <summary>
        /// Always the collider's transform here; Unity gives an attached rigidbody's transform
        /// first.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
    }
}
