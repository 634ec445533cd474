// Stand-in for the Revit API (Autodesk.Revit.DB): how a polymesh carries its normals. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum DistributionOfNormals
    {
        AtEachPoint = 0,
        OnePerFace = 1,
        OnEachFacet = 2,
    }
}
