// Stand-in for the Revit API (Autodesk.Revit.DB): an element type (family symbol, wall type...). Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementType : Element
    {
        public ElementType(Document document) : base(document) { }
    }
}
