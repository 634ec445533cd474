// Stand-in for the Revit API (Autodesk.Revit.DB): a piece of geometry. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class GeometryObject
    {
        internal abstract IEnumerable<XYZ> GetPoints(Transform transform);
        internal abstract GeometryObject Transformed(Transform transform);
    }
}
