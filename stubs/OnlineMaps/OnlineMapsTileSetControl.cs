// Stand-in for the Online Maps core's tileset control (absent from the repository).
public partial class OnlineMapsTileSetControl : OnlineMapsControlBaseDynamicMesh
{
}
