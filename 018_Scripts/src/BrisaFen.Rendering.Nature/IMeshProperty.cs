using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>A property of a terrain detail's mesh, read from its MeshRenderer; Hash tells renderers apart.</summary>
    public interface IMeshProperty
    {
        bool IsDirty { get; }
        bool RequiresRebuild { get; }
        int Hash { get; }
        void Refresh(TerrainDetail terrainDetail, MeshRenderer meshRenderer, TerrainDetail.Settings settings);
    }
}
