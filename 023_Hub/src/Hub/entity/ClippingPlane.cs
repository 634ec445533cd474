/*
 * Plane as float-array Location and Direction; ModelReader fills three components of each.
 */
namespace WelmeTor.Common.Hub
{
    public class ClippingPlane
    {
        public float[] Location;
        public float[] Direction;
    }
}
