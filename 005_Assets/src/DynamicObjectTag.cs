/*
 * Keeps each tagged object's mesh plus this frame's and last frame's transform in a static list of
 * enabled objects. Start takes the mesh and sets both matrices; LateUpdate moves the current state
 * into the previous one each frame. After 60 frames without a main-camera render the object
 * sleeps, and its next such render sets previous equal to current.
 */
using UnityEngine;
using System.Collections.Generic;



[AddComponentMenu("Jalmevio Effects/CTAA_DYNAMIC_OBJECT")]
public class DynamicObjectTag : MonoBehaviour
{
    [HideInInspector][System.NonSerialized]
    public Mesh mesh;
    [HideInInspector][System.NonSerialized]
    public Matrix4x4 localToWorldPrev;
    [HideInInspector][System.NonSerialized]
    public Matrix4x4 localToWorldCurr;
    SkinnedMeshRenderer skinnedMeshRenderer;
    public bool useSkinnedMesh = false;

    /// <summary>
    /// Starts at the threshold, so a newly enabled object sleeps on its first LateUpdate until the
    /// main camera renders it.
    /// </summary>
    private int framesNotRendered = framesNotRenderedThreshold;
    private bool ownsMesh = false;
    public const int framesNotRenderedThreshold = 60;
    [System.NonSerialized]
    public bool sleeping = false;
    public static System.Collections.Generic.List<DynamicObjectTag> activeObjects = new List<DynamicObjectTag>(128);

    void UpdateMesh()
    {
        if (useSkinnedMesh)
        {
            if (skinnedMeshRenderer == null)
            {
                Debug.LogWarning("vbuf skinnedMesh not set", this);
                return;
            }

            // On waking, the normals get the freshly baked vertices, so the previous and current
            // positions match and show no motion.
            if (sleeping)
            {
                skinnedMeshRenderer.BakeMesh(mesh);
                mesh.normals = mesh.vertices;
            }
            else
            {
                // While awake, last frame's baked vertices are kept in the normals before
                // rebaking, so the normals hold the previous positions.
                Vector3[] prevVertices = mesh.vertices;
                skinnedMeshRenderer.BakeMesh(mesh);
                mesh.normals = prevVertices;
            }
        }

        if (sleeping)
        {
            localToWorldCurr = transform.localToWorldMatrix;
            localToWorldPrev = localToWorldCurr;
        }
        else
        {
            localToWorldPrev = localToWorldCurr;
            localToWorldCurr = transform.localToWorldMatrix;
        }

        sleeping = false;
    }

    void OnWillRenderObject()
    {
        // Renders by any camera other than the main one do not wake the object or reset its count.
        if (Camera.current != Camera.main)
            return;

        if (sleeping)
            UpdateMesh();

        framesNotRendered = 0;
    }

    void LateUpdate()
    {
        if (framesNotRendered < framesNotRenderedThreshold)
            framesNotRendered++;
        else
        {
            sleeping = true;
            return;
        }

        UpdateMesh();
    }

    void Start()
    {
        if (useSkinnedMesh)
        {
            SkinnedMeshRenderer smr = this.GetComponent<SkinnedMeshRenderer>();
            if (smr != null)
            {
                mesh = new Mesh();
                ownsMesh = true;
                skinnedMeshRenderer = smr;
                skinnedMeshRenderer.BakeMesh(mesh);
            }
        }
        else
        {
            MeshFilter mf = this.GetComponent<MeshFilter>();
            if (mf != null)
                mesh = mf.sharedMesh;
        }
        localToWorldCurr = transform.localToWorldMatrix;
        localToWorldPrev = localToWorldCurr;


    }

    void OnEnable()
    {
        activeObjects.Add(this);
    }

    void OnDisable()
    {
        activeObjects.Remove(this);
    }

    void OnDestroy()
    {
        // Only a mesh baked in Start is destroyed; a mesh filter's shared mesh is left alone.
        if (ownsMesh && mesh != null)
            Destroy(mesh);
    }
}
