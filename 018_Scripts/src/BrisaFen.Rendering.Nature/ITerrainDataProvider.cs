namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// Hands the renderer its terrain data (a component beside the renderer may be one, in place of a Unity Terrain).
    /// </summary>
    public interface ITerrainDataProvider
    {
        /// <summary>
        /// Data the renderer uses in place of a Unity Terrain's own.
        /// </summary>
        ITerrainData TerrainData { get; }
    }
}
