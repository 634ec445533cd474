// Stand-in for Battlehub's RuntimeWindow: a window of the runtime editor (scene, inspector, ...), with its camera,
// its pointer, its IOC container; registered with the editor while enabled.
using UnityEngine;

namespace Battlehub.RTCommon
{
    public class RuntimeWindow : DragDropTarget
    {
        public Camera Camera;
        public RuntimeWindowType WindowType;
        private Pointer pointer;
        private readonly IOCContainer container = new IOCContainer();

        public bool RaycastsEnabled { get; private set; } = true;
        public Pointer Pointer => pointer ?? (pointer = new Pointer(this));
        public IOCContainer IOCContainer => container;

        protected override void Awake()
        {
            base.Awake();
            if (Editor is RTEBase rte) rte.RegisterWindow(this);
        }

        protected virtual void OnDestroy()
        {
            if (Editor is RTEBase rte) rte.UnregisterWindow(this);
        }

        /// <summary>The window's drawing order among the editor's windows.</summary>
        public int Depth { get; set; }

        public event RTEEvent Resized;

        public void HandleResize() { Resized?.Invoke(); }

        public void EnableRaycasts() { RaycastsEnabled = true; }

        public void DisableRaycasts() { RaycastsEnabled = false; }
    }
}
