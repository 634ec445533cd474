// Stand-in for the Online Maps core's 2D marker (absent from the repository).
public partial class OnlineMapsMarker : OnlineMapsMarkerBase
{
}
