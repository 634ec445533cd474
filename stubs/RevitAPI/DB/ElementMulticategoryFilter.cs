// Stand-in for the Revit API (Autodesk.Revit.DB): passes elements of any of several categories. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementMulticategoryFilter : ElementFilter
    {
        private readonly List<ElementId> _categoryIds;
        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds) { _categoryIds = categoryIds.ToList(); }
        public override bool PassesFilter(Element element) => element?.Category != null && _categoryIds.Contains(element.Category.Id);
    }
}
