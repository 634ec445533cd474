// Stand-in for the Revit API (Autodesk.Revit.DB): graphic overrides of a view filter. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class OverrideGraphicSettings
    {
        public Color ProjectionFillColor { get; private set; } = Color.InvalidColorValue;
        public bool IsProjectionFillPatternVisible { get; } = true;
        public int Transparency { get; }
        // Revit 2020's names: the projection fill is the surface foreground pattern; the cut and line colours are not overridden here.
        public Color SurfaceForegroundPatternColor => ProjectionFillColor;
        public bool IsSurfaceForegroundPatternVisible => IsProjectionFillPatternVisible;
        public Color SurfaceBackgroundPatternColor => Color.InvalidColorValue;
        public Color CutForegroundPatternColor => Color.InvalidColorValue;
        public Color CutBackgroundPatternColor => Color.InvalidColorValue;
        public Color CutLineColor => Color.InvalidColorValue;
        public Color ProjectionLineColor => Color.InvalidColorValue;

        public OverrideGraphicSettings SetProjectionFillColor(Color color) { ProjectionFillColor = color; return this; }
    }
}
