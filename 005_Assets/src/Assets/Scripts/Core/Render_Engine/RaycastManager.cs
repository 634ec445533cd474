/*
 * Defines the ray sent to native intersection, and a lazily created singleton that owns one device
 * and one scene. Static Attach builds a native mesh from Unity vertex and index arrays and adds it
 * to the scene, Intersect casts a ray against the scene, and Commit commits it. Release frees the
 * scene and then the device, so the next call starts with a fresh pair.
 */
using UnityEngine;

namespace WelmeTor.FileStream {
    /// <summary>
    /// Passed by value to the native intersect call, so its field order and types are what the
    /// native side reads.
    /// </summary>
    public struct Ray
    {
        public UnityEngine.Vector3 origin;
        public UnityEngine.Vector3 direction;
        public float tnear, tfar;

        /// <summary>
        /// The direction is normalized, so PointAt(t) lies t units along it. For example, origin
        /// (0,0,0) with direction (0,0,2) stores (0,0,1), and PointAt(5) gives (0,0,5).
        /// </summary>
        public Ray(UnityEngine.Vector3 origin, UnityEngine.Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
            this.tnear = 0;
            this.tfar = float.MaxValue;
        }

        public UnityEngine.Vector3 PointAt(float t)
        {
            return origin + direction * t;
        }
    }

    public class Raycast
    {
        private static Raycast instance;

        private RaycastDevice device;
        private RaycastScene scene;
      

        public Raycast()
        {
            device = new RaycastDevice();
            scene = new RaycastScene(device);
        }

        /// <summary>
        /// The scene is freed before the device it was made from. Setting instance to null lets
        /// GetInstance build a new pair.
        /// </summary>
        public static void Release()
        {
            if (instance == null) {
                return;
            }
            instance.scene.Release();
            instance.device.Release();

            instance = null;
        }

        public static Raycast GetInstance()
        {
            if (instance != null) {
                return instance;
            }

            instance = new Raycast();
            return instance;
        }

        /// <summary>
        /// The triangle count is the index count divided by 3, so 36 indices give 12 triangles. The
        /// mesh is filled and committed before it is attached, and leaving the using block releases
        /// its native mesh after the scene's Attach returns.
        /// </summary>
        public static int Attach(UnityEngine.Vector3[] vertices, int[] triangles)
        {
            var inst = GetInstance();
            using (var mesh = new RaycastMesh(inst.device, vertices.Length, triangles.Length / 3)) {
                mesh.SetVertices(System.Array.ConvertAll(vertices, v => new WelmeTor.FileStream.Vector3(v.x, v.y, v.z)));
                mesh.SetTriangles(triangles);
                mesh.Commit();

                return inst.scene.Attach(mesh);
            }
        }

        public static bool Intersect(Ray ray, out RaycastHit hitInfo)
        {
            return GetInstance().scene.Intersect(ray, out hitInfo);
        }

        public static void Commit()
        {
            GetInstance().scene.Commit();
        }
    }

}
