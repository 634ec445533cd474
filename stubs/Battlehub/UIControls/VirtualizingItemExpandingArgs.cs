// Stand-in for Battlehub's VirtualizingItemExpandingArgs: the item being expanded, whose Children the handler sets.
using System;
using System.Collections;

namespace Battlehub.UIControls
{
    public class VirtualizingItemExpandingArgs : EventArgs
    {
        public VirtualizingItemExpandingArgs(object item) { Item = item; }

        public object Item { get; }
        public IEnumerable Children { get; set; }
    }
}
