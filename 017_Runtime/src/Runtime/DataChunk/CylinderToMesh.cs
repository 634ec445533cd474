using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
    /// <summary>
    /// Turns a BridgeCylinder (a pipe: a polyline with a radius) into a mesh group: a tube of 12 sides around each
    /// segment, in world coordinates, with one identity instance that keeps the cylinder's VeldeVo type and id.
    /// Its mesh id is -1 - the cylinder's VeldeVo vector id (negative, so it names no mesh of the model).
    /// </summary>
    public static class CylinderToMesh
    {
        private const int Sides = 12;
        public static BridgeSingleMaterialMeshGroup ConvertToBridgeMesh(BridgeCylinder cylinder)
        {
            var meshId = -1 - cylinder.VeldeVoVectorId;
            var group = new BridgeSingleMaterialMeshGroup(meshId, cylinder.MaterialId);
            var mesh = group.SingleMaterialMesh;
            var points = cylinder.Points;
            for (var s = 0; s + 1 < points.Count; s++)
            {
                var axis = (points[s + 1] - points[s]).normalized;
                if (axis == Vector3.zero) continue;
                var u = Vector3.Cross(axis, Mathf.Abs(axis.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
                var v = Vector3.Cross(axis, u);
                var first = mesh.Vertices.Count;
                for (var i = 0; i <= Sides; i++)
                {
                    var angle = 2f * Mathf.PI * i / Sides;
                    var normal = u * Mathf.Cos(angle) + v * Mathf.Sin(angle);
                    for (var end = 0; end < 2; end++)
                    {
                        mesh.Vertices.Add(points[s + end] + normal * cylinder.Radius);
                        mesh.Normals.Add(normal);
                        mesh.UV.Add(new Vector2((float)i / Sides, end));
                    }
                }
                for (var i = 0; i < Sides; i++)
                {
                    var a = first + i * 2;
                    mesh.Triangles.AddRange(new[] { a, a + 2, a + 1, a + 1, a + 2, a + 3 });
                }
            }
            group.MeshInstances.Add(new BridgeMeshInstance(meshId, cylinder.VeldeVoComType, cylinder.VeldeVoVectorId, Matrix4x4.identity));
            return group;
        }
    }
}
