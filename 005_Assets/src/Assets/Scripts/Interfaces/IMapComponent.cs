/// <summary>
/// Contract for parts attached to a map host and set up or torn down explicitly.
/// </summary>
public interface IMapComponent
{
    IMapHost Map { get; set; }
    void Initialize();
    void Release();
}
