/*
 * Samples the surfaces of opaque meshes under MeshRoot into a point cloud limited to the box
 * between MinRef and MaxRef, and writes the points to ExportFilename as consecutive 32-bit floats
 * x, y, z with no header. Each triangle is filled with rows of points about Precision apart, and a
 * coarse grid hash drops points falling into an already used cell. Update starts an export when
 * ExportNow is ticked; LoadExportNow reads the file back and shows each point as a small triangle
 * through debugGenerateCloudMesh.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;


/**
 * This class can be used to generate a pointcloud from some scene geometry.
 * It should be placed in a project running in unity editor.
 * 
 * You can define a bounding box where the points will be computed, the simplest way to do this is
 * to add empty GameObjects and assign them to MaxRef and MinRef
 */
public class ExportPointClound : MonoBehaviour
{
    public string ExportFilename = "pointcloud.raw";
    public GameObject MeshRoot;
    /// <summary>
    /// Sample spacing in world units; it also sets the duplicate grid to 1.6/Precision cells per
    /// unit.
    /// </summary>
    public float Precision = 0.1f;
    public int MaxDebugPoints = 1000;
    public bool ExportNow = false;
    public GameObject MinRef;
    public GameObject MaxRef;
    /// <summary>
    /// When false, a triangle whose three corners each lie outside the box on some axis is skipped
    /// whole, even if it crosses the box; when true, every triangle is sampled and InsertPoint
    /// filters each point.
    /// </summary>
    public bool UsePreciseCut = false;
    public bool UseSectionCut = false;
    public GameObject SectionCut;
    public bool DebugPoints = false;
    public bool LoadExportNow = false;
    private float _qualityDuplication = 1;

    void Start()
    {
        if (Application.isPlaying)
            DontDestroyOnLoad(this);
    }

    /// <summary>
    /// The box test is strict, so points exactly on a face are dropped. With Precision 0.1 the grid
    /// has 16 cells per unit: x 0.07 and 0.12 both floor to cell 1, so only the first is kept.
    /// </summary>
    void InsertPoint(Vector3 v, Vector3 min, Vector3 max,List<Vector3> verts,HashSet<Vector3> IgnoreDuplicates)
    {
        if (v.x > min.x && v.y > min.y && v.z > min.z &&
            v.x < max.x && v.y < max.y && v.z < max.z)
        {
            Vector3 key = new Vector3(Mathf.Floor(v.x * _qualityDuplication), Mathf.Floor(v.y * _qualityDuplication), Mathf.Floor(v.z * _qualityDuplication));
            if (!IgnoreDuplicates.Contains(key))
            {
                IgnoreDuplicates.Add(key);
                verts.Add(v);
            }
        }
    }
    void ExportPoints()
    {
        // Inactive children are returned too but skipped below, as are objects without a
        // MeshRenderer.
        var filters = MeshRoot.GetComponentsInChildren<MeshFilter>(true);
        List<Vector3> verts = new List<Vector3>();
        HashSet<Vector3> IgnoreDuplicates = new HashSet<Vector3>();
        float invPrecision = 1.0f / Precision;
        _qualityDuplication = 1.6f / Precision;

        Vector3 min = MinRef.transform.position;
        Vector3 max = MaxRef.transform.position;
        for (int i = 0; i < filters.Length; ++i)
        {
            MeshRenderer renderer = filters[i].gameObject.GetComponent<MeshRenderer>();
            if (filters[i].gameObject.activeInHierarchy == false || renderer == null)
                continue;
            Mesh m = filters[i].sharedMesh;
            Matrix4x4 matrix = filters[i].gameObject.transform.localToWorldMatrix;

            int[] idx;
            Vector3[] vert = m.vertices;
            // Submesh i uses material i; only submeshes whose material has the RenderType tag
            // Opaque contribute triangle indices.
            if (m.subMeshCount > 1)
            {
                // Only include submeshes with opaque materials
                List<int> newTriangleSubset = new List<int>();
                for (int submesh_idx = 0; submesh_idx < m.subMeshCount; submesh_idx++)
                {
                    Material edgeMaterial = renderer.materials[submesh_idx];
                    if (edgeMaterial != null && edgeMaterial.GetTag("RenderType", false) == "Opaque")
                        newTriangleSubset.AddRange(m.GetTriangles(submesh_idx));
                }
                idx = newTriangleSubset.ToArray();
            }
            else
            {
                // A single non-opaque material gives an empty index list, so the triangle loop
                // does nothing for this object.
                Material edgeMaterial = renderer.material;
                if (edgeMaterial != null && edgeMaterial.GetTag("RenderType", false) == "Opaque")
                    idx = m.triangles;
                else
                    idx = new int[0]; // Do not export this object
            }

            // (Naive) For each triangle in mesh
            for (int tri_index = 0; tri_index < idx.Length / 3; ++tri_index)
            {
                // Corners are taken to world space so the box and Precision apply in world units.
                Vector3 v1 = matrix.MultiplyPoint(vert[idx[tri_index * 3]]);
                Vector3 v2 = matrix.MultiplyPoint(vert[idx[tri_index * 3 + 1]]);
                Vector3 v3 = matrix.MultiplyPoint(vert[idx[tri_index * 3 + 2]]);

                if (UsePreciseCut == false &&
                    (v1.x <= min.x || v1.y <= min.y || v1.z <= min.z ||
                     v1.x >= max.x || v1.y >= max.y || v1.z >= max.z) &&
                    (v2.x <= min.x || v2.y <= min.y || v2.z <= min.z ||
                     v2.x >= max.x || v2.y >= max.y || v2.z >= max.z) &&
                    (v3.x <= min.x || v3.y <= min.y || v3.z <= min.z ||
                     v3.x >= max.x || v3.y >= max.y || v3.z >= max.z)
                )
                {
                    continue;
                }

                
                // Puts at v1 the corner opposite the middle-length edge, so its two edges are the
                // longest and the shortest; if lengths tie, neither swap happens.
                float d1sq = (v1 - v2).sqrMagnitude;
                float d2sq = (v2 - v3).sqrMagnitude;
                float d3sq = (v3 - v1).sqrMagnitude;
                if (d3sq > d2sq && d3sq < d1sq ||
                    d3sq < d2sq && d3sq > d1sq)
                {
                    var tmp = v1;
                    v1 = v2;
                    v2 = tmp;
                }
                else
                if (d1sq > d2sq && d1sq < d3sq ||
                    d1sq < d2sq && d1sq > d3sq)
                {
                    var tmp = v1;
                    v1 = v3;
                    v3 = tmp;
                }
                // Afterwards v1-v2 is the longer of v1's edges and v1-v3 the shorter.
                if ((v1-v2).sqrMagnitude < (v1-v3).sqrMagnitude)
                {
                    var tmp = v2;
                    v2 = v3;
                    v3 = tmp;
                }

                // floor(x + 1) + 1 equals floor(x) + 2: with Precision 0.5, a v1-v2 of length 1.0
                // gives 4 steps and a v1-v3 of length 0.5 gives 3.
                int v1StepCount = Mathf.FloorToInt((v1 - v2).magnitude * invPrecision+1)+1;
                int v2StepCount = Mathf.FloorToInt((v1 - v3).magnitude * invPrecision+1)+1;
                // Fewer than 3 steps means the longest edge is shorter than Precision, so the
                // corners alone are used.
                if(v1StepCount<3)
                {
                    InsertPoint(v1, min, max, verts, IgnoreDuplicates);
                    InsertPoint(v2, min, max, verts, IgnoreDuplicates);
                    InsertPoint(v3, min, max, verts, IgnoreDuplicates);
                }
                else
                {
                    for (int v1Step = 0; v1Step < v1StepCount; v1Step++)
                    {
                        // Rows run parallel to v1-v3 and shrink toward v2; in the example above
                        // the integer division gives 3, 2, 1 and 0, so the rows hold 4, 3, 2 and 1
                        // points.
                        int v2CurrentStepCount = (v2StepCount * (v1StepCount - 1 - v1Step)) / (v1StepCount - 1);
                        Vector3 lp = v1 + (float)v1Step / (v1StepCount - 1) * (v2 - v1);
                        for (int v2Step = 0; v2Step <= v2CurrentStepCount; v2Step++)
                        {
                            // The fraction divides by v2StepCount, not by the row length, so the
                            // first row reaches v3 and later rows end where the truncated count
                            // stops.
                            Vector3 msp = lp + (float)v2Step / (float)(v2StepCount) * (v3 - v1);
                            InsertPoint(msp,min,max,verts,IgnoreDuplicates);
                        }
	                }

                    // Truncation can leave row ends short of the v2-v3 edge, so that edge is
                    // sampled on its own from v3 toward v2; the fraction stays below 1 and v2
                    // itself comes from the last row.
                    int v3StepCount = Mathf.FloorToInt((v2 - v3).magnitude * invPrecision + 1);
                    if (v3StepCount >= 2)
                    {
                        // Draw v2-v3 using steps independent from v1-v2 and v1-v3.
                        for (int v3Step = 0; v3Step < v3StepCount; v3Step++)
                        {
                            Vector3 lp = v3 + (float)v3Step / (v3StepCount) * (v2 - v3);
                            InsertPoint(lp,min,max,verts,IgnoreDuplicates);
                        }
                    }
                    else
                    {
                        // We cant use step indenpendent version, so just draw end vertex.
                        InsertPoint(v3,min,max,verts,IgnoreDuplicates);
                    }
                }
            }
        }

        // Debug
        if (DebugPoints)
            debugGenerateCloudMesh(verts);

        // File.Create overwrites an existing file; BinaryWriter writes each float as 4
        // little-endian bytes, 12 bytes per point.
        using (FileStream fs = File.Create(ExportFilename))
        {
            using (BinaryWriter writer = new BinaryWriter(fs))
                for (int i = 0; i < verts.Count; ++i)
                {
                    writer.Write(verts[i].x);
                    writer.Write(verts[i].y);
                    writer.Write(verts[i].z);
                }
        }
    }

    /// <summary>
    /// Each point becomes one triangle 0.25 * Precision wide; meshes are split before 65535
    /// vertices, the limit of Unity's default 16-bit index format.
    /// </summary>
    void debugGenerateCloudMesh(List<Vector3> verts)
    {
        int skip = 1;


        float size = 0.125f * Precision;

        List<int> tris = new List<int>();
        List<Vector3> vertsScene = new List<Vector3>();

        for (int i = 0; i < verts.Count;)
        {
            Vector3 v = verts[i];
            if (vertsScene.Count > 65530 || tris.Count > 65530)
            {
                AddMeshToScene(tris, vertsScene);
                tris.Clear();
                vertsScene.Clear();
            }

            int si = vertsScene.Count;
            vertsScene.Add(v + new Vector3(0, size, 0));
            vertsScene.Add(v + new Vector3(size, -size, 0));
            vertsScene.Add(v + new Vector3(-size, -size, 0));
            tris.Add(si);
            tris.Add(si + 1);
            tris.Add(si + 2);

            i += skip;
        }

        AddMeshToScene(tris, vertsScene);
    }

    private void AddMeshToScene(List<int> tris, List<Vector3> vertsScene)
    {
        Mesh m = new Mesh();
        m.vertices = vertsScene.ToArray();
        m.triangles = tris.ToArray();
        GameObject go = new GameObject();
        MeshFilter mf = go.AddComponent<MeshFilter>();
        mf.mesh = m;
        MeshRenderer mr = go.AddComponent<MeshRenderer>();
        mr.material = new Material(Shader.Find("Standard"));
    }

    void Update()
    {
        // Flags are cleared before the work so each tick runs once.
        if (ExportNow)
        {
            ExportNow = false;

            ExportPoints();
        }

        if (LoadExportNow)
        {
            LoadExportNow = false;
            List<Vector3> verts = new List<Vector3>();
            using (FileStream fs = File.OpenRead(ExportFilename))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    // Reads 12 bytes per point until the end; a file length that is not a multiple
                    // of 12 makes ReadSingle throw EndOfStreamException.
                    while (fs.Position != fs.Length)
                    {
                        Vector3 v = Vector3.zero;
                        v.x = reader.ReadSingle();
                        v.y = reader.ReadSingle(); 
                        v.z = reader.ReadSingle();
                        verts.Add(v);
                    }
                }
            }

            debugGenerateCloudMesh(verts);
        }
    }
}
