// Stand-in for Battlehub's InputLow: IInput read from Unity's Input.
using UnityEngine;

namespace Battlehub.RTCommon
{
    public class InputLow : IInput
    {
        public bool GetKey(KeyCode key) => UnityEngine.Input.GetKey(key);
        public bool GetKeyDown(KeyCode key) => UnityEngine.Input.GetKeyDown(key);
        public bool GetPointer(int button) => UnityEngine.Input.GetMouseButton(button);
        public bool GetPointerDown(int button) => UnityEngine.Input.GetMouseButtonDown(button);
        public Vector3 GetPointerXY(int pointer) => UnityEngine.Input.mousePosition;

        public float GetAxis(InputAxis axis)
        {
            switch (axis)
            {
                case InputAxis.X: return UnityEngine.Input.GetAxis("Mouse X");
                case InputAxis.Y: return UnityEngine.Input.GetAxis("Mouse Y");
                case InputAxis.Z: return UnityEngine.Input.GetAxis("Mouse ScrollWheel");
                case InputAxis.Horizontal: return UnityEngine.Input.GetAxis("Horizontal");
                default: return UnityEngine.Input.GetAxis("Vertical");
            }
        }
    }
}
