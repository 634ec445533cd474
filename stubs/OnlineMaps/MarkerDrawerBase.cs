// Stand-in for the Online Maps core's marker drawer base (absent from the repository).
public abstract partial class MarkerDrawerBase
{
    public virtual void Reset() { }
}
