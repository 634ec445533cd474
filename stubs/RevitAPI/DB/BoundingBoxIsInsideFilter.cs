// Stand-in for the Revit API (Autodesk.Revit.DB): passes elements whose bounding box lies inside an outline. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class BoundingBoxIsInsideFilter : ElementFilter
    {
        private readonly Outline _outline;
        public BoundingBoxIsInsideFilter(Outline outline) { _outline = outline; }

        public override bool PassesFilter(Element element)
        {
            var box = element?.get_BoundingBox(null);
            return box != null && _outline.Contains(box.Min, 0) && _outline.Contains(box.Max, 0);
        }
    }
}
