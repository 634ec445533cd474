/*
 * Builds, on the first Update after enable, a closed six-faced mesh shaped like a view frustum and
 * assigns it to the MeshFilter on the same GameObject. The mesh runs from a small square of
 * half-size 0.02 at z 0 to a 2 by 2 square at z 1.
 */
using System.Collections.Generic;
using UnityEngine;


[ExecuteInEditMode]
public class FrustumProjection : MonoBehaviour
{
    Mesh _mesh;

    Mesh CreateMesh(float frontSize)
    {
        var s = frontSize;

        {
            var verts = new List<Vector3>();
            var indices = new List<int>();

            // Indices 0 to 3 are the small front corners and 4 to 7 are the far corners, listed in
            // a different order around the square.
            var ver = new[]{
                new Vector3(-s, -s, 0), new Vector3(+s, -s, 0), new Vector3(+s, +s, 0), new Vector3(-s, +s, 0),
                new Vector3(-1, +1, 1), new Vector3(+1, +1, 1), new Vector3(+1, -1, 1), new Vector3(-1, -1, 1)
            };

            RenderTools.AddQuad(ver[3], ver[2], ver[1], ver[0], verts, indices);
            RenderTools.AddQuad(ver[2], ver[3], ver[4], ver[5], verts, indices);
            RenderTools.AddQuad(ver[1], ver[2], ver[5], ver[6], verts, indices);
            RenderTools.AddQuad(ver[0], ver[7], ver[4], ver[3], verts, indices);
            RenderTools.AddQuad(ver[5], ver[4], ver[7], ver[6], verts, indices);
            RenderTools.AddQuad(ver[0], ver[1], ver[6], ver[7], verts, indices);

            var mesh = new Mesh();
            mesh.SetVertices(verts);
            mesh.SetTriangles(indices, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            return mesh;
        }
    }

    void OnEnable()
    {
        _mesh = null;
    }

    void Update()
    {
        // The mesh is built once per enable and is never rebuilt while the component stays
        // enabled.
        if (_mesh == null)
        {
            _mesh = CreateMesh(0.02f);
            GetComponent<MeshFilter>().mesh = _mesh;
        }
    }
}
