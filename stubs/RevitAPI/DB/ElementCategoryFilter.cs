// Stand-in for the Revit API (Autodesk.Revit.DB): passes elements of one category. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId _categoryId;
        public ElementCategoryFilter(BuiltInCategory category) { _categoryId = new ElementId(category); }
        public override bool PassesFilter(Element element) => element?.Category?.Id == _categoryId;
    }
}
