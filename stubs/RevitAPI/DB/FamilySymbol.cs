// Stand-in for the Revit API (Autodesk.Revit.DB): a family type: its geometry is placed by family instances. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class FamilySymbol : ElementType
    {
        public FamilySymbol(Document document, string name) : base(document) { Name = name; }
        public string FamilyName { get; set; } = "";
    }
}
