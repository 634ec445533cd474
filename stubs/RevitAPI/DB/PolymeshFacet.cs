// Stand-in for the Revit API (Autodesk.Revit.DB): a triangle of a polymesh. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class PolymeshFacet
    {
        public PolymeshFacet(int v1, int v2, int v3) { V1 = v1; V2 = v2; V3 = v3; }
        public int V1 { get; }
        public int V2 { get; }
        public int V3 { get; }
        public IList<int> GetVertices() => new List<int> { V1, V2, V3 };
    }
}
