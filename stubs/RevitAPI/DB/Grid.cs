// Stand-in for the Revit API (Autodesk.Revit.DB): a grid line. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Grid : Element
    {
        public Grid(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_Grids); }

        public Curve Curve { get; private set; }

        public static Grid Create(Document document, Line line) => new Grid(document) { Curve = line };
    }
}
