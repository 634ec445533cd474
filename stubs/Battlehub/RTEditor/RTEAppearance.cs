// Stand-in for Battlehub's RTEAppearance: the component that holds the editor's colours.
using UnityEngine;

namespace Battlehub.RTEditor
{
    public class RTEAppearance : MonoBehaviour, IRTEAppearance
    {
        public RTEColors Colors { get; set; } = new RTEColors();
        public RTECursor[] CursorSettings { get; set; } = new RTECursor[0];

        public void ApplyColors(GameObject root)
        {
            foreach (UnityEngine.UI.Image image in root.GetComponentsInChildren<UnityEngine.UI.Image>(true)) image.color = Colors.Primary;
        }
    }
}
