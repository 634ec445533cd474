// Stand-in for Battlehub's IRTEAppearance: the editor's colours, applied to UI objects.
using UnityEngine;

namespace Battlehub.RTEditor
{
    public interface IRTEAppearance
    {
        RTEColors Colors { get; set; }
        RTECursor[] CursorSettings { get; set; }

        /// <summary>Paints the UI under root with the editor's colours.</summary>
        void ApplyColors(GameObject root);
    }
}
