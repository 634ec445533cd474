// Stand-in for the Revit API (Autodesk.Revit.DB.Events): progress of a long operation (an export). Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Events
{
    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangedEventArgs(int position, int upperRange)
        {
            Position = position;
            UpperRange = upperRange;
        }

        public int Position { get; }
        public int UpperRange { get; }
    }
}
