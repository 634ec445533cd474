/*
 * Camera pose as float-array forward, position and up, plus field of view.
 */
namespace WelmeTor.Common.Hub
{
    public class PerspectiveCamera
    {
        public float[]  Forward;
        public float[]  Position;
        public float[]  Up;
        public float    FieldOfView;
    }
}
