// Stand-in for the Revit API (Autodesk.Revit.DB): parameter groups. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInParameterGroup
    {
        INVALID = -1,
        PG_CONSTRAINTS = -5000000,
        PG_CONSTRUCTION = -5000001,
        PG_DATA = -5000002,
        PG_DIMENSIONS = -5000003,
        PG_GEOMETRY = -5000004,
        PG_IDENTITY_DATA = -5000005,
        PG_MATERIALS = -5000006,
        PG_PHASING = -5000007,
        PG_TEXT = -5000008,
        PG_GENERAL = -5000009,
    }
}
