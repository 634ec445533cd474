// Stand-in for Battlehub's ItemDropCancelArgs: a drag over an item, which the handler may refuse.
namespace Battlehub.UIControls
{
    public class ItemDropCancelArgs : ItemArgs
    {
        public ItemDropCancelArgs(object[] items, object dropTarget, UnityEngine.EventSystems.PointerEventData pointerEventData = null) : base(items, pointerEventData) { DropTarget = dropTarget; }

        public object DropTarget { get; }
        public bool Cancel { get; set; }
    }
}
