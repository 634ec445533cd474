// Stand-in for the Revit API (Autodesk.Revit.DB): graphic overrides of a view filter. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class OverrideGraphicSettings
    {
        public Color ProjectionFillColor { get; } = Color.InvalidColorValue;
        public bool IsProjectionFillPatternVisible { get; } = true;
        public int Transparency { get; }
    }
}
