// Stand-in for Battlehub's CancelArgs: an event that its handlers may cancel.
using System;

namespace Battlehub.UIControls
{
    public class CancelArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }
}
