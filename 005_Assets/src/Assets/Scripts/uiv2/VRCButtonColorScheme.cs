using System;
using UnityEngine;

namespace UIFromCode
{
    // The colors of a VRUIButtonBinding's states when it uses its own color scheme (UseColorScheme), and whether
    // hovering darkens the normal or the selected state.
    [Serializable]
    public class VRCButtonColorScheme
    {
        public Color Normal;
        public Color Selected;
        public Color Disable;
        public Color SelectedDisable;
        public bool DarkenNormalHover;
        public bool DarkenSelectedHover;
    }
}
