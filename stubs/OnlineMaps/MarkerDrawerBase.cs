// Stand-in for the Online Maps core's marker drawer base (absent from the repository).
public abstract partial class MarkerDrawerBase
{
    public virtual void Reset() { }

    /// <summary>The map whose markers the drawer draws.</summary>
    protected OnlineMaps MapControl { get { return OnlineMaps.instance; } }
}
