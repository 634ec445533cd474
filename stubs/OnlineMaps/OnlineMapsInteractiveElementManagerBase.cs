// Stand-in for the Online Maps core's manager base without its item types (absent from the repository): what a
// marker knows of its manager, whatever its kind (the map it serves).
using UnityEngine;

public abstract partial class OnlineMapsInteractiveElementManagerBase : MonoBehaviour
{
    public OnlineMaps map;
    public OnlineMaps MapControl { get { return map; } }
    public OnlineMaps Instance { get { return map; } }
    public OnlineMaps MapInstance { get { return map; } }

    /// <summary>The manager's map (the marker drawers name it cb).</summary>
    public OnlineMaps cb { get { return map; } }

    public void Redraw()
    {
        if (map != null) map.Redraw();
    }
}
