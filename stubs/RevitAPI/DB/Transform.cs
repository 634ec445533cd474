// Stand-in for the Revit API (Autodesk.Revit.DB): an affine transform: basis vectors and origin. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Transform
    {
        private Transform(XYZ x, XYZ y, XYZ z, XYZ origin) { BasisX = x; BasisY = y; BasisZ = z; Origin = origin; }

        public static Transform Identity => new Transform(XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ, XYZ.Zero);

        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public XYZ Origin { get; set; }

        public double Determinant => BasisX.DotProduct(BasisY.CrossProduct(BasisZ));
        public bool HasReflection => Determinant < 0;
        public bool IsConformal =>
            Math.Abs(BasisX.DotProduct(BasisY)) < 1e-9 && Math.Abs(BasisY.DotProduct(BasisZ)) < 1e-9 && Math.Abs(BasisZ.DotProduct(BasisX)) < 1e-9
            && Math.Abs(BasisX.GetLength() - BasisY.GetLength()) < 1e-9 && Math.Abs(BasisY.GetLength() - BasisZ.GetLength()) < 1e-9;

        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => OfVector(p) + Origin;

        /// <summary>this * right: right is applied first.</summary>
        public Transform Multiply(Transform right) =>
            new Transform(OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ), OfPoint(right.Origin));

        public Transform Inverse
        {
            get
            {
                var d = Determinant;
                var x = BasisY.CrossProduct(BasisZ) / d;
                var y = BasisZ.CrossProduct(BasisX) / d;
                var z = BasisX.CrossProduct(BasisY) / d;
                var rows = new Transform(new XYZ(x.X, y.X, z.X), new XYZ(x.Y, y.Y, z.Y), new XYZ(x.Z, y.Z, z.Z), XYZ.Zero);
                rows.Origin = rows.OfVector(Origin).Negate();
                return rows;
            }
        }

        public static Transform CreateTranslation(XYZ v) => new Transform(XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ, v);
    }
}
