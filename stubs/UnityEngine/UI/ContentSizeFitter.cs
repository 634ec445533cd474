// Stand-in for UnityEngine.UI.ContentSizeFitter: sizes its object to its content.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour { }
}
