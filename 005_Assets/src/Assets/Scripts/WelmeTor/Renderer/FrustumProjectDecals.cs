/*
 * Lays a mesh of small triangles onto the surfaces TargetCamera sees, in both edit and play mode.
 * CreateMesh casts a screen-aligned grid of rays and adds one triangle per hit, built from the hit
 * normal. Update rebuilds the mesh only when the camera pose, Count or PointSize differs from the
 * cached _prev values, and it destroys the old mesh first. OnEnable clears the mesh so the next
 * Update rebuilds it.
 */
using System.Collections.Generic;
using UnityEngine;


[ExecuteInEditMode]
public class FrustumProjectDecals : MonoBehaviour
{
    public int Count = 2000;
    public float PointSize = 1.0f;
    public Camera TargetCamera;

    Mesh _mesh;
    Quaternion _prevRot;
    Vector3 _prevPos;
    int _prevCount;
    float _prevPointSize;

    Mesh CreateMesh(int countTarget, float pointSize)
    {
        var cam = TargetCamera;

        // The grid's column count follows the aspect ratio. For Count 2000 at aspect 16:9, countH
        // is (int)sqrt(3555.6) = 59 and countV is (int)sqrt(2000) = 44, so 2596 rays are cast
        // rather than exactly Count.
        var countH = (int)Mathf.Sqrt(countTarget * cam.aspect);
        var countV = (int)Mathf.Sqrt(countTarget);

        var verts = new List<Vector3>();
        var uvs = new List<Vector2>();
        var indices = new List<int>();

        // Triangle scale shrinks as the grid gets denser: Count 2000 with PointSize 1 gives 2.7 /
        // 44.72 ≈ 0.060.
        var actualSize = 2.7f * pointSize / Mathf.Sqrt(countTarget);

        for (var y = 0; y < countV; y++)
        {
            for (var x = 0; x < countH; x++)
            {
                // 1一定間隔のグリッドになるようにレイキャストを発射
                var ray = cam.ScreenPointToRay(
                    new Vector3(
                        cam.pixelWidth * (x + 0.5f) / countH,
                        cam.pixelHeight * (y + 0.5f) / countV, 0));

                RaycastHit hit;
                // Rays that hit nothing within 8000 units add no triangle, so the mesh can hold
                // fewer triangles than there are grid cells.
                if (RaycastWrapper.Raycast(ray, out hit, 8000f))
                {
                    // サーフェイスの法線を向く三角板を生成
                    Vector3 v1, v2, v3;
                    RenderTools.CreateTriangleFacingNormal(hit.normal,
                        out v1, out v2, out v3);

                    // 法線マップとして使えるUV座標を設定
                    uvs.Add(RenderTools.TriangleUVA);
                    uvs.Add(RenderTools.TriangleUVB);
                    uvs.Add(RenderTools.TriangleUVC);

                    // 三角板をサーフェイス上に配置
                    v1 *= actualSize;
                    v2 *= actualSize;
                    v3 *= actualSize;

                    // The 0.01 offset along the normal keeps the triangle just in front of the
                    // surface it lies on.
                    v1 += hit.point + hit.normal * 0.01f;
                    v2 += hit.point + hit.normal * 0.01f;
                    v3 += hit.point + hit.normal * 0.01f;

                    RenderTools.AddTri(v1, v2, v3, verts, indices);
                }
            }
        }

        var mesh = new Mesh();
        mesh.SetVertices(verts);
        mesh.SetUVs(0, uvs);
        mesh.SetTriangles(indices, 0);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        return mesh;
    }

    void OnEnable()
    {
        _mesh = null;
    }

    void Update()
    {
        // The comparisons are exact, so any camera movement at all triggers a full rebuild.
        if (_mesh == null ||
                _prevPos != TargetCamera.transform.position ||
                _prevRot != TargetCamera.transform.rotation ||
                _prevCount != Count ||
                _prevPointSize != PointSize)
        {
            _prevPos = TargetCamera.transform.position;
            _prevRot = TargetCamera.transform.rotation;
            _prevCount = Count;
            _prevPointSize = PointSize;
            if (_mesh != null)
            {
                // Outside play mode DestroyImmediate is used, because deferred Destroy is not
                // allowed there.
                if (Application.isPlaying) Destroy(_mesh);
                else DestroyImmediate(_mesh);
            }
            _mesh = CreateMesh(Count, PointSize);
            // Needs a MeshFilter on the same GameObject.
            GetComponent<MeshFilter>().mesh = _mesh;
        }
    }
}
