// Stand-in for Battlehub's IDragDrop: what is being dragged between the editor's windows and the cursor it shows.
using UnityEngine.EventSystems;
using Battlehub.Utils;

namespace Battlehub.RTCommon
{
    public interface IDragDrop
    {
        object[] DragObjects { get; }
        bool InProgress { get; }
        KnownCursor Cursor { get; }
        void SetCursor(KnownCursor cursor);
        void RaiseBeginDrag(object source, object[] dragItems, PointerEventData pointerEventData, KnownCursor cursor = KnownCursor.DropNotAllowed);
        void RaiseDrag(PointerEventData eventData);
        void RaiseDrop(PointerEventData pointerEventData);
    }
}
