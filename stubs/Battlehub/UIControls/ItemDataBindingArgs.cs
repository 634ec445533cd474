// Stand-in for Battlehub's ItemDataBindingArgs: an item and the presenter object that shows it.
using System;
using UnityEngine;

namespace Battlehub.UIControls
{
    public class ItemDataBindingArgs : EventArgs
    {
        public object Item { get; set; }
        public GameObject ItemPresenter { get; set; }
        public GameObject EditorPresenter { get; set; }
        public bool CanEdit { get; set; }
        public bool CanDrag { get; set; }
        public bool CanSelect { get; set; } = true;
    }
}
