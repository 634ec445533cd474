namespace BrisaFen.Rendering.Nature
{
    /// <summary>A property of a terrain detail's level of detail, read from its LOD.</summary>
    public interface ILodProperty
    {
        bool IsDirty { get; }
        bool RequiresRebuild { get; }
        void Refresh(TerrainDetail terrainDetail, UnityEngine.LOD lod);
    }
}
