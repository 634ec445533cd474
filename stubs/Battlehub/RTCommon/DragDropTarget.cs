// Stand-in for Battlehub's DragDropTarget: a UI area that raises drag enter/leave/drag/drop while the editor drags.
using UnityEngine;
using UnityEngine.EventSystems;

namespace Battlehub.RTCommon
{
    public delegate void DragDropEventHander(PointerEventData eventData);

    public class DragDropTarget : MonoBehaviour
    {
        public event DragDropEventHander DragEnterEvent;
        public event DragDropEventHander DragLeaveEvent;
        public event DragDropEventHander DragEvent;
        public event DragDropEventHander DropEvent;

        public IRTE Editor { get; private set; }
        public bool IsPointerOver { get; set; }

        protected virtual void Awake() { Editor = IOC.Resolve<IRTE>(); }

        public void RaiseDragEnter(PointerEventData e) { IsPointerOver = true; DragEnterEvent?.Invoke(e); }
        public void RaiseDragLeave(PointerEventData e) { IsPointerOver = false; DragLeaveEvent?.Invoke(e); }
        public void RaiseDrag(PointerEventData e) { DragEvent?.Invoke(e); }
        public void RaiseDrop(PointerEventData e) { DropEvent?.Invoke(e); }
    }
}
