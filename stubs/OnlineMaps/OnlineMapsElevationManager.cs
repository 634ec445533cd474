// Stand-in for the Online Maps core's generic elevation manager (absent from the repository).
public abstract partial class OnlineMapsElevationManager<T> : OnlineMapsElevationManagerBase where T : OnlineMapsElevationManager<T>
{
    public static T instance;
}
