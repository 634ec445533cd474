// Stand-in for the Revit API (Autodesk.Revit.DB): a family symbol's geometry placed by a transform. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class GeometryInstance : GeometryObject
    {
        public GeometryInstance(FamilySymbol symbol, Transform transform)
        {
            Symbol = symbol;
            Transform = transform;
        }

        public FamilySymbol Symbol { get; }
        public Transform Transform { get; }

        public GeometryElement GetSymbolGeometry() => Symbol.Geometry ?? new GeometryElement();

        internal override IEnumerable<XYZ> GetPoints(Transform transform) => GetSymbolGeometry().GetPoints(transform.Multiply(Transform));
        internal override GeometryObject Transformed(Transform transform) => new GeometryInstance(Symbol, transform.Multiply(Transform));
    }
}
