// Stand-in for Battlehub's IScenePivot: the point the scene camera orbits.
using UnityEngine;

namespace Battlehub.RTHandles
{
    public interface IScenePivot
    {
        Vector3 Pivot { get; set; }
        Vector3 SecondaryPivot { get; set; }
    }
}
