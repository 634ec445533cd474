// Stand-in for UnityEngine.GeometryUtility: the frustum planes of a world-to-clip matrix (left, right, bottom, top,
// near, far; normals point inward), taken from its rows.
namespace UnityEngine
{
    public static class GeometryUtility
    {
        public static void CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix, Plane[] planes)
        {
            var m = worldToProjectionMatrix;
            var row3 = new Vector4(m.m30, m.m31, m.m32, m.m33);
            var rows = new[] { new Vector4(m.m00, m.m01, m.m02, m.m03), new Vector4(m.m10, m.m11, m.m12, m.m13), new Vector4(m.m20, m.m21, m.m22, m.m23) };
            for (var i = 0; i < 6; i++)
            {
                var row = rows[i / 2];
                var p = i % 2 == 0 ? row3 + row : row3 - row;
                var n = new Vector3(p.x, p.y, p.z);
                var length = n.magnitude;
                planes[i] = new Plane { normal = n / length, distance = p.w / length };
            }
        }

        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            var planes = new Plane[6];
            CalculateFrustumPlanes(camera.cullingMatrix, planes);
            return planes;
        }
    }
}
