/*
 * AR holds a list of float-array points and one ARMarker, carried in Viewport.AR; the marker
 * stores its pose as three-float vectors plus an OffsetRotation array.
 */
using System.Collections.Generic;


namespace WelmeTor.Common.Hub
{
    public class AR
    {
        public List<float[]>        Points;
        public ARMarker             Marker;
    }

    public class ARMarker
    {
        public float[]              Position;        // Vec3
        public float[]              Up;              // Vec3
        public float[]              Forward;         // Vec3
        public float[]              OffsetPosition;  // Vec3
        public float[]              OffsetRotation;
    }
}
