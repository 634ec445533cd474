// Stand-in for the Revit API (Autodesk.Revit.DB): the order in which updaters run. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ChangePriority
    {
        FloorsRoofsStructuralWalls = 0,
        GridsLevelsReferencePlanes = 1,
        Rendering = 14,
    }
}
