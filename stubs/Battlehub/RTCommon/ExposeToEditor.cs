// Stand-in for Battlehub's ExposeToEditor: marks a GameObject as one the runtime editor shows and selects.
using UnityEngine;

namespace Battlehub.RTCommon
{
    public class ExposeToEditor : MonoBehaviour
    {
        public bool MarkAsDestroyed { get; set; }

        public void SetName(string name, bool recordUndo = false) { gameObject.name = name; }
    }
}
