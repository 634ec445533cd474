/// <summary>
/// Exposes the OnlineMaps instance that map components work against.
/// </summary>
public interface IMapHost
{
    OnlineMaps Map { get; }
}
