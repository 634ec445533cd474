// Stand-in for the Revit API (Autodesk.Revit.DB): a bound line. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Line : Curve
    {
        private readonly XYZ _start;
        private readonly XYZ _end;

        private Line(XYZ start, XYZ end) { _start = start; _end = end; }

        public static Line CreateBound(XYZ start, XYZ end) => new Line(start, end);

        public XYZ Origin => _start;

        public override XYZ GetEndPoint(int index) => index == 0 ? _start : _end;

        internal override IEnumerable<XYZ> GetPoints(Transform transform) => new[] { transform.OfPoint(_start), transform.OfPoint(_end) };
        internal override GeometryObject Transformed(Transform transform) => new Line(transform.OfPoint(_start), transform.OfPoint(_end));
    }
}
