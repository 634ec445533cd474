// Stand-in for the Revit API (Autodesk.Revit.DB): the kind of change an updater trigger watches. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ChangeType
    {
        internal static readonly ChangeType Any = new ChangeType("Any");
        internal static readonly ChangeType Geometry = new ChangeType("Geometry");
        internal static readonly ChangeType ElementAddition = new ChangeType("ElementAddition");
        internal static readonly ChangeType ElementDeletion = new ChangeType("ElementDeletion");

        private readonly string _name;
        private ChangeType(string name) { _name = name; }
        public override string ToString() => _name;
    }
}
