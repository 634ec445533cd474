// Stand-in for the Revit API (Autodesk.Revit.DB): the built-in categories the add-ins and the host example use. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Doors = -2000023,
        OST_Floors = -2000032,
        OST_Grids = -2000220,
        OST_Levels = -2000240,
        OST_Views = -2000279,
        OST_Materials = -2000700,
        OST_LightingFixtures = -2001120,
        OST_RvtLinks = -2001352,
        OST_Rooms = -2000160,
    }
}
