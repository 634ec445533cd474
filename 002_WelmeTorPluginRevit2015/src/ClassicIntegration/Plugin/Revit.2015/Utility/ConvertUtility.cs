/*
 * Converts Revit UV, XYZ and Transform values to the WelmeTor.FileStream types, swapping the Y and
 * Z axes so Revit's Z-up data becomes Y-up. Positions are scaled by 0.3048, the number of meters
 * in a foot.
 */
#region Namespaces
using Autodesk.Revit.DB;


using WelmeTor.FileStream;
#endregion

namespace WelmeTor.Plugin.Revit.Utility
{
    public static class ConvertUtility
    {
        public static Vector2 ToVector2(this UV uv)
        {
            return new Vector2((float)uv.U, (float)uv.V);
        }

        public static Vector3 ToVector3(this XYZ xyz)
        {
            // Components come out as (X, Z, Y), so Revit point (1, 2, 3) becomes (1, 3, 2), with
            // no unit scaling.
            return new Vector3((float)xyz.X, (float)xyz.Z, (float)xyz.Y);
        }

        public static Vector3 ToMeterVector3(this XYZ xyz)
        {
            // Same swap plus scaling, so (1, 2, 3) feet becomes about (0.3048, 0.9144, 0.6096).
            return new Vector3(
                (float)xyz.X * 0.3048f, 
                (float)xyz.Z * 0.3048f,
                (float)xyz.Y * 0.3048f);
        }

        public static WelmeTor.FileStream.Transform ToTransform(this Autodesk.Revit.DB.Transform transform)
        {
            // Only the origin is scaled; the three basis vectors stay unscaled, and the origin
            // becomes the translation column.
            XYZ[] width4Vector = 
            {
                transform.BasisX,
                transform.BasisY,
                transform.BasisZ,

                new XYZ(transform.Origin.X * 0.3048f, 
                        transform.Origin.Y * 0.3048f, 
                        transform.Origin.Z * 0.3048f)
            };

            WelmeTor.FileStream.Transform v = new WelmeTor.FileStream.Transform();
            for (var i = 0; i < 4; i++)
            {
                v[0, i] = (float)width4Vector[i].X;
            }

            for (var i = 0; i < 4; i++)
            {
                v[1, i] = (float)width4Vector[i].Y;
            }

            for (var i = 0; i < 4; i++)
            {
                v[2, i] = (float)width4Vector[i].Z;
            }

            // Swapping columns 1 and 2 and then rows 1 and 2 applies the Y/Z swap on both sides.
            // Revit BasisZ (0, 0, 1) ends up as column 1 equal to (0, 1, 0), and an origin of (1,
            // 2, 3) feet becomes the translation (0.3048, 0.9144, 0.6096).
            for (var i = 0; i < 3; i++)
            {
                var temp = v[i, 1];
                v[i, 1] = v[i, 2];
                v[i, 2] = temp;
            }

            for (var i = 0; i < 4; i++)
            {
                var temp = v[1, i];
                v[1, i] = v[2, i];
                v[2, i] = temp;
            }
            v[3, 0] = 0;
            v[3, 1] = 0;
            v[3, 2] = 0;
            v[3, 3] = 1;

            return v;
        }
    }
}
