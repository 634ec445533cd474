/*
 * Builds one combined mesh from NCount×NCount baked copies of a cube and registers one instance
 * with the global WelmeTorRenderControl for each copy, keeping the returned coordinates in
 * _xyToInstance. Each vertex carries its copy's coordinate in uv5, so per-instance colour and
 * visibility set through the render control apply to the matching copy. OnEnable sets fixed test
 * colours on layer 0. Update can animate the other layers or randomly hide and recolour copies,
 * and OnDisable destroys the object and unregisters every instance.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class TestInstanceControl : MonoBehaviour {
    /// <summary>
    /// Indexed [i, layer], matching the cube's column and row in the grid.
    /// </summary>
    Vector2Int[,] _xyToInstance;
    public int NCount = 16;
    public bool Animate = false;
    public bool RandomWrite = false;
    GameObject _obj;
    private void OnEnable() {
        _xyToInstance = new Vector2Int[NCount, NCount];
        _obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Mesh meshRef = _obj.GetComponent<MeshFilter>().sharedMesh;
        Mesh mesh = Instantiate(meshRef);
        // With 16-bit indices only 65535 vertices can be addressed; larger NCount values can pass
        // that, since the vertex count grows with NCount squared.
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        List<Vector3> newVerts = new List<Vector3>();
        List<Vector3> newNorms = new List<Vector3>();
        List<Vector2> newUv0 = new List<Vector2>();
        List<Vector2> newUv5 = new List<Vector2>();
        List<int> newTris = new List<int>();
        Vector3[] verts0 = meshRef.vertices;
        Vector3[] norms0 = meshRef.normals;
        Vector2[] uv0_0 = meshRef.uv;
        int[] tris0 = meshRef.triangles;
        int addedFaces = 0;
        for (int layer=0; layer < NCount; layer++) {
            for (int i=0; i<NCount; i++) {
                // Copies are spaced 1/NCount apart, so the grid spans 0 to just under 1 on x and
                // y; the scale of 0.5/NCount makes each cube half of that spacing.
                _obj.transform.localPosition = new Vector3(i*1f/NCount, layer*1f/NCount, 0);
                _obj.transform.localRotation = Quaternion.Euler(360f*i/NCount, 360f*layer/NCount, 0);
                _obj.transform.localScale = 0.5f/NCount*Vector3.one;
                Matrix4x4 mat = _obj.transform.localToWorldMatrix;
                // The primitive's own transform is used only to produce this matrix; the copy's
                // vertices are baked through it below.
                Vector2Int xy = WelmeTorRenderControl.GetGlobalInstance().MeshInstanceRegister();
                _xyToInstance[i,layer] = xy;
                int nv = verts0.Length;
                newVerts.AddRange(verts0);
                newNorms.AddRange(norms0);
                newUv0.AddRange(uv0_0);
                for (int j=0; j<nv; j++) {
                    // addedFaces counts vertices added so far, so copy k starts at k*nv; with nv =
                    // 24, the third copy (k = 2) starts at index 48.
                    newVerts[addedFaces+j] = mat.MultiplyPoint(newVerts[addedFaces+j]);
                    // Vector2Int converts implicitly to Vector2, so every vertex of this copy
                    // stores the instance coordinate in uv5.
                    newUv5.Add(xy);
                }
                {
                    int ntri = tris0.Length;
                    for (int j=0; j<ntri; j++) {
                        // Offsetting by addedFaces points each copy's triangles at its own
                        // vertices rather than the first copy's.
                        newTris.Add(tris0[j]+addedFaces);
                    }
                }
                addedFaces += nv;
            }
            // test color
            if (layer==0) {
                WelmeTorRenderControl rc = WelmeTorRenderControl.GetGlobalInstance();
                for (int i=0; i<NCount; i++) {
                    // change colors
                    Color color = new Color();
                    if (i==0) color = Color.red;
                    if (i==1) color = Color.green;
                    if (i==2) color = Color.blue;
                    if (i==3) color = Color.white;
                    if (i==4) color = Color.black;
                    if (i==5) color = new Color(-1, 0, 0, 0);
                    if (i==6) color = new Color(0, 0, 0, 0); // alpha 0 is invisible too
                    rc.MeshInstanceSetVisibleWithColor(_xyToInstance[i,0], color);
                }
                rc.MeshInstanceApplyChanges();
            }
        }
        // The vertices already hold the baked transforms, so the object is reset to identity to
        // avoid applying them a second time.
        _obj.transform.localPosition = Vector3.zero;
        _obj.transform.localRotation = Quaternion.identity;
        _obj.transform.localScale = Vector3.one;
        mesh.vertices = newVerts.ToArray();
        mesh.normals = newNorms.ToArray();
        mesh.uv = newUv0.ToArray();
        mesh.uv5 = newUv5.ToArray();
        mesh.triangles = newTris.ToArray();
        mesh.RecalculateBounds();

        _obj.GetComponent<MeshFilter>().sharedMesh = mesh;
        _obj.AddComponent<WelmeTorRenderRegisterSubtree>().UseInstanceDataInTexture(true);
    }
    private void OnDisable() {
        if (_obj != null) {
            Destroy(_obj);
            _obj = null;
        }
        WelmeTorRenderControl rc = WelmeTorRenderControl.GetGlobalInstance();
        if (rc != null) {
            // The loop bound comes from the array itself, so it matches the instances actually
            // registered even if NCount is changed in the Inspector afterwards.
            int N = _xyToInstance.GetLength(0);
            for (int layer=0; layer<N; layer++) {
                for (int i=0; i<N; i++) {
                    rc.MeshInstanceUnregister(_xyToInstance[i,layer]);
                }
            }
        }
    }

    // Update is called once per frame
    void Update() {
        float bright = 0.5f;
        float t = Time.time;
        WelmeTorRenderControl rc = WelmeTorRenderControl.GetGlobalInstance();
        int N = _xyToInstance.GetLength(0);
        if (Animate) {
            for (int layer=1; layer<N; layer++) {
                for (int i=0; i<N;i ++) {
                    // Each channel is a squared sine or cosine wave scaled by bright, so red and
                    // blue stay within 0 to 0.5 and green stays within 0 to 0.18; the phase shifts
                    // with i and layer, giving a moving gradient across the grid.
                    Color color = new Color(
                        bright*Mathf.Pow(0.5f+0.5f*Mathf.Sin(t*4+i*3.14f/N), 2),
                        bright*Mathf.Pow(0.3f+0.3f*Mathf.Sin(t*3+(i+layer)*3.14f/N), 2),
                        bright*Mathf.Pow(0.5f+0.5f*Mathf.Cos(t*4+layer*3.14f/N), 2),
                        0.5f);
                    rc.MeshInstanceSetVisibleWithColor(_xyToInstance[i, layer], color);
                }
            }
            rc.MeshInstanceApplyChanges();
        }
        if (RandomWrite) {
            // Random.Range with int arguments excludes the upper bound, so both indices fall
            // between 0 and N-1.
            Vector2Int xy = _xyToInstance[Random.Range(0, N), Random.Range(0, N)];
            if (Random.value > 0.5f) {
                rc.MeshInstanceSetVisibleWithColor(xy, Color.black);
            }
            else {
                rc.MeshInstanceSetHidden(xy);
            }
            rc.MeshInstanceApplyChanges();
        }
    }
}
