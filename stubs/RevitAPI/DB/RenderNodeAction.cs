// Stand-in for the Revit API (Autodesk.Revit.DB): what an export context answers to a node. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum RenderNodeAction
    {
        Proceed = 0,
        Skip = 1,
    }
}
