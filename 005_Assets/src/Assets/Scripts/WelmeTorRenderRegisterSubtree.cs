using System.Collections.Generic;
using UnityEngine;

/**
 * This class need to be attached to a node that is Static and should be handled AS WelmeTor materials.
 * For example a building should have no Renderer component on the parent node, but put the renderer components in a sub-node and attach this on the subnode
 * 
 * WelmeTorRenderControl is the single controllable master, it will never delete or create objects in your scene.
 * This controller will only update WelmeTorRenderRegisterSubtrees
 */
public class WelmeTorRenderRegisterSubtree : MonoBehaviour
{
    List<Material> _materials = new List<Material>();
    List<MeshFilter> _filters = new List<MeshFilter>();
    public bool SkipEdges = false;

    public void UseInstanceDataInTexture(bool enable)
    {
        foreach (var renderer in GetComponentsInChildren<Renderer>())
        {
            // After Start these are the replacement materials, not the originals.
            foreach (var oldmaterial in renderer.sharedMaterials)
            {
                WelmeTorRenderControl.UseInstanceDataInTexture(oldmaterial, enable);
            }
        }
    }

    void Start()
    {
        foreach (var renderer in GetComponentsInChildren<Renderer>())
        {
            // Originals are kept in order so OnDestroy releases the same materials that were
            // registered here.
            Material[] materials = renderer.sharedMaterials;
            Material[] newmat = new Material[materials.Length];
            for (int i = 0; i < materials.Length; i++)
            {
                _materials.Add(materials[i]);
                newmat[i] = WelmeTorRenderControl.RegisterMaterialUsage(materials[i], true, false);
            }

            // Only this renderer's array is replaced; other renderers using the originals stay
            // unchanged.
            renderer.sharedMaterials = newmat;
        }

        if (!SkipEdges)
        {
            foreach (var meshFilter in GetComponentsInChildren<MeshFilter>())
            {
                RegisterMeshFilter(meshFilter);
            }
        }
    }

    /**
     * Hurr durr it's not easy to change data on a shared mesh without modifying it, or resetting it later,
     * though we need a mesh for WelmeTorRenderControl mesh order, go ahead.
     */
    Mesh duplicateMesh(Mesh mesh)
    {
        // The copy is a new Mesh, so later edits leave the shared original and every other user of
        // it untouched.
        var newInst = Instantiate(mesh);
        return newInst;
    }

    /// <summary>
    /// Static, so it outlives this component and is shared by every subtree in every scene.
    /// </summary>
    static Dictionary<Mesh, Mesh> edgeModifiedMeshes = new Dictionary<Mesh, Mesh>();


    void RegisterMeshFilter(MeshFilter f)
    {
        var mesh = f.sharedMesh;

        // A cached mesh is shared by all filters that reference the same original; otherwise each
        // filter gets its own copy. The collider always gets a fresh copy of the original.
        if (edgeModifiedMeshes.ContainsKey(mesh))
        {
            // otherwise all mesh colliders are still the original mesh, that might be okay..
            MeshCollider collider = f.GetComponent<MeshCollider>();
            if (collider != null)
            {
                collider.sharedMesh = duplicateMesh(mesh);
            }
            
            var newMesh = edgeModifiedMeshes[mesh];
            f.sharedMesh = newMesh;
        }
        else
        {
            // otherwise all mesh colliders are still the original mesh, that might be okay..
            MeshCollider collider = f.GetComponent<MeshCollider>();
            if (collider != null)
            {
                collider.sharedMesh = duplicateMesh(mesh);
            }

            f.sharedMesh = duplicateMesh(mesh);
        }
        WelmeTorRenderControl.RegisterEdgeUsage(f, true);
        _filters.Add(f);
    }

    void OnDestroy()
    {
        // Materials are released only while the controller exists; the edge registrations below
        // are released regardless.
        if (WelmeTorRenderControl.HasGlobalInstance())
        {
            foreach (var mat in _materials)
            {
                // restore shared material to something else, at least this prevents a stray pointer
                WelmeTorRenderControl.RegisterMaterialUsage(mat, false, false);
            }
        }

        _materials.Clear();

        foreach (var mat in _filters)
        {
            WelmeTorRenderControl.RegisterEdgeUsage(mat, false);
        }

        _filters.Clear();
    }
}
