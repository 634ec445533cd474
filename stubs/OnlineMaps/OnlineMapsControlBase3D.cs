// Stand-in for the Online Maps core's 3D control base (absent from the repository).
public abstract partial class OnlineMapsControlBase3D : OnlineMapsControlBase
{
}
