/*
 * Converts Revit geometry values into the format's single-precision vectors and transform,
 * swapping the Y and Z axes. ToVector3 keeps Revit's units. ToMeterVector3 and the translation in
 * ToTransform multiply by 0.3048, the factor from feet to meters.
 */
using WelmeTor.Format.Resources.Geometry;

using RVT = Autodesk.Revit.DB;

namespace WelmeTor.Integration.Revit.Utility
{
    public static class ConvertUtility
    {
        public static Vector2 ToVector2(this RVT.UV uv)
        {
            return new Vector2((float)uv.U, (float)uv.V);
        }

        public static Vector3 ToVector3(this RVT.XYZ xyz)
        {
            // Y and Z swap places, so (1, 2, 3) becomes (1, 3, 2).
            return new Vector3((float)xyz.X, (float)xyz.Z, (float)xyz.Y);
        }

        public static Vector3 ToMeterVector3(this RVT.XYZ xyz)
        {
            return new Vector3((float)xyz.X * 0.3048f, (float)xyz.Z * 0.3048f, (float)xyz.Y * 0.3048f);
        }

        public static Transform ToTransform(this RVT.Transform transform)
        {
            // Only the origin is scaled; the basis vectors keep their length. Columns 0 to 2
            // receive BasisX, BasisY and BasisZ, and column 3 receives the translation.
            RVT.XYZ[] v = new RVT.XYZ[] { transform.BasisX, transform.BasisY, transform.BasisZ, new RVT.XYZ(transform.Origin.X * 0.30480000376701355, transform.Origin.Y * 0.30480000376701355, transform.Origin.Z * 0.30480000376701355) };

            WelmeTor.Format.Resources.Geometry.Transform result = new WelmeTor.Format.Resources.Geometry.Transform();
            for (int i = 0; i < 4; i++) result[0, i] = (float)v[i].X;
            for (int i = 0; i < 4; i++) result[1, i] = (float)v[i].Y;
            for (int i = 0; i < 4; i++) result[2, i] = (float)v[i].Z;

            // Axes change:
            // X = X
            // Y = Z
            // Z = Y
            for (int i = 0; i < 3; i++)
            {
                // Swapping columns 1 and 2 and then rows 1 and 2 re-expresses the whole matrix in
                // the Y/Z-swapped frame, so it moves points converted by ToVector3 consistently.
                var t = result[i, 1];
                result[i, 1] = result[i, 2];
                result[i, 2] = t;
            }

            for (int j = 0; j < 4; j++)
            {
                var t = result[1, j];
                result[1, j] = result[2, j];
                result[2, j] = t;
            }

            // Set transformation front vector to (0.0f, 0.0f, 0.0f, 1.0f) vector
            result[3, 0] = 0.0f;
            result[3, 1] = 0.0f;
            result[3, 2] = 0.0f;
            result[3, 3] = 1.0f;
            return result;
        }
    }
}
