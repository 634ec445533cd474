/*
 * Holds the settings a renderer builder reads: parent transforms, the per-batch vertex limit, and
 * the surface and line materials.
 */
using UnityEngine;

namespace WelmeTor.UnityApp
{
    public class BuilderOptions
    {
        public Transform ColliderRoot;
        public Transform RendererRoot;
        public uint MaxNumberOfVertices;
        public Material DefaultMaterial;
        public Material MainLineMaterial;

        public BuilderOptions()
        {
            ColliderRoot = null;
            RendererRoot = null;
            // Batches stay below this limit, so by default merged meshes fit 16-bit indices.
            MaxNumberOfVertices = 65535;
            DefaultMaterial = new Material(Shader.Find("Standard"));
            MainLineMaterial = new Material(Shader.Find("Unlit/Color")) { color = Color.black };
        }
    }
}
