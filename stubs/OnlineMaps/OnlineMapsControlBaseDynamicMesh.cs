// Stand-in for the Online Maps core's dynamic-mesh control base (absent from the repository).
public abstract partial class OnlineMapsControlBaseDynamicMesh : OnlineMapsControlBase3D
{
}
