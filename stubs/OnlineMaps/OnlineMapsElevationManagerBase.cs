// Stand-in for the Online Maps core's elevation manager base (absent from the repository).
using UnityEngine;

public abstract partial class OnlineMapsElevationManagerBase : MonoBehaviour
{
    protected virtual void Start() { }
    protected virtual void Update() { }
    protected virtual void OnEnable() { }
    protected virtual void OnDestroy() { }
    public virtual void CancelCurrentElevationRequest() { }
    public virtual void RequestNewElevationData() { }
    protected virtual void UpdateElevationRange() { }
    public virtual bool IsDataReady { get { return false; } }
    public virtual void SetElevationData(short[,] data) { }
    public abstract float GetElevationValue(double x, double z, float yScale, double tlx, double tly, double brx, double bry);
    public abstract float GetUnscaledElevationValue(double x, double z, double tlx, double tly, double brx, double bry);
}
