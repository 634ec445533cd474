// Stand-in for Battlehub's ThemeAsset: a UI colour theme.
using UnityEngine;

namespace Battlehub.RTEditor
{
    public class ThemeAsset : ScriptableObject
    {
        public RTEColors Colors = new RTEColors();
        public RTECursor[] Cursors = new RTECursor[0];
    }
}
