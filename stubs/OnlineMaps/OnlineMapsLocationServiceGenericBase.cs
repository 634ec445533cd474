// Stand-in for the Online Maps core's location service base (absent from the repository).
using UnityEngine;

public abstract partial class OnlineMapsLocationServiceGenericBase<T> : MonoBehaviour where T : OnlineMapsLocationServiceGenericBase<T>
{
    public static T instance;

    protected abstract JsonNode2 SaveSettings();
    protected abstract void GetLastLocation(out float lng, out float lat);
    public abstract bool IsLocationServiceRunning();
    public abstract bool TryStartLocationService();
    public abstract void StopLocationService();
    public virtual void UpdateSpeed() { }
}
