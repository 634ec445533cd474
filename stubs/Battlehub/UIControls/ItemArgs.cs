// Stand-in for Battlehub's ItemArgs: the items of an item event (click, drag, remove) and the pointer event.
using System;
using UnityEngine.EventSystems;

namespace Battlehub.UIControls
{
    public class ItemArgs : EventArgs
    {
        public ItemArgs(object[] items, PointerEventData pointerEventData = null) { Items = items; PointerEventData = pointerEventData; }

        public object[] Items { get; }
        public PointerEventData PointerEventData { get; }
    }
}
