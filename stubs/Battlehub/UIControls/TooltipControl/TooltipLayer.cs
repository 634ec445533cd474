// Stand-in for Battlehub's TooltipLayer: the UI layer that tooltips are shown in.
using UnityEngine;

namespace Battlehub.UIControls.TooltipControl
{
    public class TooltipLayer : MonoBehaviour
    {
        public RectTransform RectTransform => transform as RectTransform;
    }
}
