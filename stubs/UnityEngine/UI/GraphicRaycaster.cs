// Stand-in for UnityEngine.UI.GraphicRaycaster: finds a canvas's graphics under the pointer (no screen here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour { }
}
