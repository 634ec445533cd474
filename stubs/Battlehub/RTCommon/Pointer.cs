// Stand-in for Battlehub's Pointer: the pointer of a runtime window, as a ray from the window's camera through the
// mouse position.
using UnityEngine;

namespace Battlehub.RTCommon
{
    public class Pointer
    {
        private readonly RuntimeWindow window;

        public Pointer(RuntimeWindow window) { this.window = window; }

        public Vector3 ScreenPoint => UnityEngine.Input.mousePosition;

        public Ray Ray
        {
            get
            {
                Camera cam = window.Camera != null ? window.Camera : Camera.main;
                return cam != null ? cam.ScreenPointToRay(ScreenPoint) : new Ray(Vector3.zero, Vector3.forward);
            }
        }

        public static implicit operator Ray(Pointer pointer) => pointer.Ray;
    }
}
