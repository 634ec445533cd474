// Stand-in for Battlehub's RTEColors: the editor's UI colours.
using UnityEngine;

namespace Battlehub.RTEditor
{
    public class RTEColors
    {
        public Color Primary = new Color(0.22f, 0.22f, 0.22f);
        public Color Secondary = new Color(0.16f, 0.16f, 0.16f);
        public Color Selection = new Color(0.25f, 0.5f, 0.9f);
    }
}
