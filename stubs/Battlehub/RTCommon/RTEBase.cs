// Stand-in for Battlehub's RTEBase: the runtime editor's MonoBehaviour, registered with IOC as IRTE on Awake: its
// windows and the active one, selection, input, tools, drag and drop, undo.
using System.Collections.Generic;
using UnityEngine;

namespace Battlehub.RTCommon
{
    public class RTEBase : MonoBehaviour, IRTE
    {
        private readonly List<RuntimeWindow> windows = new List<RuntimeWindow>();

        public RuntimeWindow ActiveWindow { get; private set; }
        public RuntimeWindow[] Windows => windows.ToArray();
        public event RTEEvent<RuntimeWindow> ActiveWindowChanged;

        public IRuntimeSelection Selection { get; } = new RuntimeSelection();
        public IInput Input { get; } = new InputLow();
        public RuntimeTools Tools { get; } = new RuntimeTools();
        public IDragDrop DragDrop { get; private set; }
        public IRuntimeUndo Undo { get; } = new RuntimeUndo();
        public CameraLayerSettings CameraLayerSettings { get; } = new CameraLayerSettings();
        public bool IsBusy { get; set; }

        protected virtual void Awake()
        {
            DragDrop = new DragDrop(this);
            IOC.Register<IRTE>(this);
        }

        protected virtual void OnDestroy() { IOC.Unregister<IRTE>(this); }

        public void RegisterWindow(RuntimeWindow window) { if (!windows.Contains(window)) windows.Add(window); }

        public void UnregisterWindow(RuntimeWindow window)
        {
            windows.Remove(window);
            if (ActiveWindow == window) ActivateWindow(null);
        }

        public virtual void ActivateWindow(RuntimeWindow window)
        {
            if (ActiveWindow == window) return;
            RuntimeWindow deactivated = ActiveWindow;
            ActiveWindow = window;
            ActiveWindowChanged?.Invoke(deactivated);
        }

        public virtual void FocusWindow(RuntimeWindow window) { ActivateWindow(window); }

        public virtual void UnfocusWindow(RuntimeWindow window) { if (ActiveWindow == window) ActivateWindow(null); }
    }
}
