namespace BrisaFen.Rendering.Nature.Spawning
{
    /// <summary>
    /// Places a terrain detail's instances in a part of the terrain (a component on the detail's prototype may be one).
    /// Refresh says whether its settings changed; GetCapacity bounds the count that Spawn writes.
    /// </summary>
    public interface ISpawner
    {
        bool Refresh(TerrainDetail terrainDetail);

        int GetCapacity(TerrainData terrainData, in TerrainRect terrainRect);

        void Spawn(TerrainData terrainData, in TerrainRect terrainRect, ref SpawnResult result);
    }
}
