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
        Structure = 2,
        Annotations = 3,
        Views = 4,
        DoorsOpeningsWindows = 5,
        RoomsSpacesZones = 6,
        MEPAccessoriesFittingsSegmentsWires = 7,
        MEPCalculations = 8,
        MEPFixtures = 9,
        MEPSystems = 10,
        InteriorWalls = 11,
        Mass = 12,
        FreeStandingComponents = 13,
        Rendering = 14,
    }
}
