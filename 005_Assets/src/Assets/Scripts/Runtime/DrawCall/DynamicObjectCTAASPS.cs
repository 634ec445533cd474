using System.Collections.Generic;
using UnityEngine;

#pragma warning disable
public class DynamicObjectCTAASPS : MonoBehaviour
{
    public static List<DynamicObjectCTAASPS> activeObjects = new List<DynamicObjectCTAASPS>(128);  // a list of all active objects

    [System.NonSerialized, HideInInspector] public SkinnedMeshRenderer meshSmr = null;
    [System.NonSerialized, HideInInspector] public bool meshSmrActive = false;
    [System.NonSerialized, HideInInspector] public Mesh mesh = null;
    [System.NonSerialized, HideInInspector] public Matrix4x4 localToWorldPrev;
    [System.NonSerialized, HideInInspector] public Matrix4x4 localToWorldCurr;
    // these are private because they are only used for automatically updating the object's movement info
    static private List<Vector3> vertList = new List<Vector3>(512);
    private Transform transformObject = null;
    private int updateTimer = maxUpdateTimer;
    const int maxUpdateTimer = 60;              // a delay timer to ensure the movement info is reset
    
    void OnWillRenderObject()
    {
        // ignore cameras other than the main camera
        if (Camera.current != Camera.main)
            return;

        // The timer reaches the limit only after 60 LateUpdates without a main-camera render,
        // after a disable or after Reset, so history is rebuilt from scratch.
        if (updateTimer >= maxUpdateTimer)
            UpdateSelf(true);
        updateTimer = 0;
    }
    void LateUpdate()
    {
        if (updateTimer < maxUpdateTimer)
        {
            updateTimer++;
            UpdateSelf(false);
        }
    }
    void Awake()
    {
        Reset();
    }

    void OnEnable()
    {
        activeObjects.Add(this);
    }
    void OnDisable()
    {
        activeObjects.Remove(this);
        updateTimer = maxUpdateTimer;
    }
    void OnDestroy()
    {
        ReleaseBakedMesh();
    }
    private void ReleaseBakedMesh()
    {
        // Only the mesh this component baked into is destroyed; a MeshFilter's shared mesh is just
        // dropped.
        if (meshSmrActive && mesh != null)
        {
            if (Application.isPlaying)
                Destroy(mesh);
            else
                DestroyImmediate(mesh);
        }
        mesh = null;
    }

    void Reset()
    {
        transformObject = transform;
        SkinnedMeshRenderer smr = GetComponent<SkinnedMeshRenderer>();
        if (smr != null)
        {
            // Reuses an existing baked mesh so a repeated Reset does not leak one.
            if (mesh == null || !meshSmrActive)
            {
                mesh = new Mesh();
                mesh.hideFlags = HideFlags.HideAndDontSave;
            }
            meshSmrActive = true;
            meshSmr = smr;
        }
        else
        {
            ReleaseBakedMesh();
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter != null)
                mesh = meshFilter.sharedMesh;
            else
                mesh = null;
            meshSmrActive = false;
            meshSmr = null;
        }
        updateTimer = maxUpdateTimer;
    }

    /// <summary>returns true if the movement information is valid (i.e. there is movement)
    /// </summary>
    public bool IsBelowInterval
    {
        get
        {
            return updateTimer < maxUpdateTimer;
        }
    }

    private void UpdateSelf(bool forceUpdateVerts)
    {
        // A destroyed renderer compares equal to null, so Reset switches to the MeshFilter path.
        if (meshSmrActive && (meshSmr == null))
        {  // skinned mesh has been destroyed so this is no longer an active object
            Reset();
        }
        if (meshSmrActive)
        {
            if (forceUpdateVerts)
            {
                // force a mesh bake of skin meshes to get the correct vertex positions
                meshSmr.BakeMesh(mesh);
                // A forced update stores the same positions in both channels, so the first frame
                // after a reset shows no vertex motion.
                mesh.GetVertices(vertList);
                mesh.SetNormals(vertList);
            }
            else
            {
                // Reads the previous bake before re-baking, so the normals channel holds last
                // frame's vertex positions while the vertices hold this frame's.
                mesh.GetVertices(vertList);
                meshSmr.BakeMesh(mesh);
                mesh.SetNormals(vertList);
            }
        }
        if (forceUpdateVerts) {
            // Previous and current match after a reset, so stale history gives no false motion.
            localToWorldCurr = transformObject.localToWorldMatrix;
            localToWorldPrev = localToWorldCurr;
        } else {
            localToWorldPrev = localToWorldCurr;
            localToWorldCurr = transformObject.localToWorldMatrix;
        }
    }
}
