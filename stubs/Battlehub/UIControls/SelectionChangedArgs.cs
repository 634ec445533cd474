// Stand-in for Battlehub's SelectionChangedArgs: the items unselected and selected by a change of selection.
using System;

namespace Battlehub.UIControls
{
    public class SelectionChangedArgs : EventArgs
    {
        public SelectionChangedArgs(object[] oldItems, object[] newItems) { OldItems = oldItems; NewItems = newItems; }

        public object[] OldItems { get; }
        public object[] NewItems { get; }
        public object OldItem => OldItems != null && OldItems.Length > 0 ? OldItems[0] : null;
        public object NewItem => NewItems != null && NewItems.Length > 0 ? NewItems[0] : null;
    }
}
