// Stand-in for the Revit API (Autodesk.Revit.DB): graphic overrides of a view filter. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class OverrideGraphicSettings
    {
        public Color ProjectionFillColor { get; private set; } = Color.InvalidColorValue;
        public bool IsProjectionFillPatternVisible { get; private set; } = true;
        public int Transparency { get; private set; }

        public OverrideGraphicSettings SetProjectionFillColor(Color color) { ProjectionFillColor = color; return this; }
        public OverrideGraphicSettings SetProjectionFillPatternVisible(bool visible) { IsProjectionFillPatternVisible = visible; return this; }
        public OverrideGraphicSettings SetSurfaceTransparency(int transparency) { Transparency = transparency; return this; }
    }
}
