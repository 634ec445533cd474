// Stand-in for the Revit API (Autodesk.Revit.DB): passes element types (or, inverted, all other elements). Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementIsElementTypeFilter : ElementFilter
    {
        private readonly bool _inverted;
        public ElementIsElementTypeFilter(bool inverted = false) { _inverted = inverted; }
        public override bool PassesFilter(Element element) => element != null && (element is ElementType) != _inverted;
    }
}
