// Stand-in for Battlehub's RuntimeSelectionComponent: the scene window's selection (select all, whether it may select),
// with the window and the editor it belongs to.
using System.Linq;
using Battlehub.RTCommon;
using UnityEngine;

namespace Battlehub.RTHandles
{
    public class RuntimeSelectionComponent : MonoBehaviour
    {
        public RuntimeWindow Window { get; private set; }
        public IRTE Editor { get; private set; }
        public bool CanSelect { get; set; } = true;
        public bool CanSelectAll { get; set; } = true;
        public bool IsGridVisible { get; set; } = true;

        public IRuntimeSelection Selection => Editor?.Selection;
        public bool IsWindowActive => Editor != null && Window != null && Editor.ActiveWindow == Window;

        protected virtual void Awake()
        {
            Window = GetComponent<RuntimeWindow>();
            Editor = IOC.Resolve<IRTE>();
        }

        public virtual void SelectAll()
        {
            if (!CanSelectAll || Editor == null) return;
            Selection.objects = FindObjectsOfType<ExposeToEditor>().Select(e => (Object)e.gameObject).ToArray();
        }
    }
}
