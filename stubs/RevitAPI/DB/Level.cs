// Stand-in for the Revit API (Autodesk.Revit.DB): a level. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Level : Element
    {
        public Level(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_Levels); }

        public double Elevation { get; set; }
        public double ProjectElevation => Elevation;

        public static Level Create(Document document, double elevation) => new Level(document) { Elevation = elevation };
    }
}
