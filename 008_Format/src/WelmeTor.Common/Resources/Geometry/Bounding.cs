/*
 * Holds an axis-aligned box as per-axis minimum and maximum floats; Center returns the midpoint on
 * each axis.
 */
namespace WelmeTor.Format.Resources.Geometry
{
    public class Bounding
    {
        public float MinX;
        public float MaxX;
        public float MinY;
        public float MaxY;
        public float MinZ;
        public float MaxZ;

        public Vector3 Center => new Vector3((MinX + MaxX) / 2, (MinY + MaxY) / 2, (MinZ + MaxZ) / 2);

    }
}
