// Stand-in for the Revit API (Autodesk.Revit.DB.Events): progress of a long operation (an export). Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Events
{
    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangedEventArgs(string caption, int position, int lowerRange, int upperRange)
        {
            Caption = caption;
            Position = position;
            LowerRange = lowerRange;
            UpperRange = upperRange;
        }

        public string Caption { get; }
        public int Position { get; }
        public int LowerRange { get; }
        public int UpperRange { get; }
    }
}
