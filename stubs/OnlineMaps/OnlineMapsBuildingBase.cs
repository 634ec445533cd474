// Stand-in for the Online Maps core's building base (absent from the repository).
using UnityEngine;

public abstract partial class OnlineMapsBuildingBase : MonoBehaviour
{
    public enum RoofShape { Flat, Dome }

    public virtual void Dispose() { }
}
