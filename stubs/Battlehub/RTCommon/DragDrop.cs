// Stand-in for Battlehub's DragDrop: begins a drag with its items, passes drag and drop to the window under the
// pointer (the editor's active window), ends the drag on drop.
using Battlehub.Utils;
using UnityEngine.EventSystems;

namespace Battlehub.RTCommon
{
    public class DragDrop : IDragDrop
    {
        private readonly IRTE editor;
        private DragDropTarget over;

        public DragDrop(IRTE editor) { this.editor = editor; }

        public object[] DragObjects { get; private set; } = new object[0];
        public object Source { get; private set; }
        public bool InProgress { get; private set; }
        public KnownCursor Cursor { get; private set; }

        public void SetCursor(KnownCursor cursor) { Cursor = cursor; }

        public void RaiseBeginDrag(object source, object[] dragItems, PointerEventData pointerEventData, KnownCursor cursor = KnownCursor.DropNotAllowed)
        {
            Source = source;
            DragObjects = dragItems ?? new object[0];
            InProgress = true;
            Cursor = cursor;
        }

        public void RaiseDrag(PointerEventData eventData)
        {
            if (!InProgress) return;
            DragDropTarget target = editor.ActiveWindow;
            if (target != over)
            {
                over?.RaiseDragLeave(eventData);
                over = target;
                over?.RaiseDragEnter(eventData);
            }
            over?.RaiseDrag(eventData);
        }

        public void RaiseDrop(PointerEventData pointerEventData)
        {
            if (!InProgress) return;
            RaiseDrag(pointerEventData);
            over?.RaiseDrop(pointerEventData);
            InProgress = false;
            DragObjects = new object[0];
            over = null;
        }
    }
}
