// Stand-in for the Revit API (Autodesk.Revit.DB): a solid: its faces. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Solid : GeometryObject
    {
        public Solid(IEnumerable<Face> faces) { Faces = faces.ToList(); }

        public IList<Face> Faces { get; }

        internal override IEnumerable<XYZ> GetPoints(Transform transform) => Faces.SelectMany(f => f.Polymesh.GetPoints().Select(transform.OfPoint));
        internal override GeometryObject Transformed(Transform transform) => new Solid(Faces.Select(f => f.GetTransformed(transform)));
    }
}
