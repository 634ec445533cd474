/// <summary>
/// A single parameterless Execute action.
/// </summary>
public interface IRunnable
{
    void Execute();
}
