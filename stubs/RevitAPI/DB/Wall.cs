// Stand-in for the Revit API (Autodesk.Revit.DB): a wall. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Wall : Element
    {
        public Wall(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_Walls); }
    }
}
