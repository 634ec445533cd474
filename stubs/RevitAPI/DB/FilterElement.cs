// Stand-in for the Revit API (Autodesk.Revit.DB): a view filter. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class FilterElement : Element
    {
        public FilterElement(Document document) : base(document) { }
    }
}
