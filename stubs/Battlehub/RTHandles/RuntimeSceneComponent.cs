// Stand-in for Battlehub's RuntimeSceneComponent: moves the scene window's camera (orbit about a pivot, pan, zoom,
// free move, focus on the selection, snap the selection to the grid).
using System.Linq;
using Battlehub.RTCommon;
using UnityEngine;

namespace Battlehub.RTHandles
{
    public class RuntimeSceneComponent : RuntimeSelectionComponent
    {
        public bool CanOrbit { get; set; } = true;
        public bool CanPan { get; set; } = true;
        public bool CanFreeMove { get; set; } = true;
        public bool CanZoom { get; set; } = true;
        public Vector3 Pivot { get; set; }
        public float OrbitDistance { get; set; } = 10f;
        public float GridSize { get; set; } = 1f;
        public string CursorState { get; private set; } = "Default";

        private Vector3 panStart;

        protected Transform CameraTransform
        {
            get
            {
                Camera cam = Window != null && Window.Camera != null ? Window.Camera : Camera.main;
                return cam != null ? cam.transform : transform;
            }
        }

        public void BeginOrbit() { OrbitDistance = Vector3.Distance(CameraTransform.position, Pivot); }

        public void Orbit(float deltaX, float deltaY, float deltaZ)
        {
            Transform cam = CameraTransform;
            Quaternion r = Quaternion.AngleAxis(deltaX, Vector3.up) * Quaternion.AngleAxis(-deltaY, cam.right);
            cam.position = Pivot + r * (cam.position - Pivot);
            cam.LookAt(Pivot);
            if (deltaZ != 0) Zoom(deltaZ, Quaternion.identity);
        }

        public void Zoom(float deltaZ, Quaternion rotation)
        {
            if (!CanZoom) return;
            Transform cam = CameraTransform;
            cam.position += rotation * cam.forward * deltaZ;
        }

        public void BeginPan(Vector3 pointerXY) { panStart = pointerXY; }

        public void Pan(Vector3 pointerXY)
        {
            Transform cam = CameraTransform;
            Vector3 d = (pointerXY - panStart) * 0.01f;
            Vector3 move = -cam.right * d.x - cam.up * d.y;
            cam.position += move;
            Pivot += move;
            panStart = pointerXY;
        }

        public void FreeMove(Vector2 rotate, Vector3 move, float zoom)
        {
            Transform cam = CameraTransform;
            cam.rotation = Quaternion.AngleAxis(rotate.x, Vector3.up) * cam.rotation * Quaternion.AngleAxis(-rotate.y, Vector3.right);
            cam.position += cam.rotation * move + cam.forward * zoom;
        }

        public void Focus(FocusMode mode)
        {
            GameObject[] selected = Selection?.gameObjects ?? new GameObject[0];
            if (selected.Length == 0) return;
            Vector3 center = mode == FocusMode.AllSelected
                ? selected.Aggregate(Vector3.zero, (s, g) => s + g.transform.position) / selected.Length
                : selected[0].transform.position;
            Transform cam = CameraTransform;
            Pivot = center;
            cam.position = center - cam.forward * OrbitDistance;
        }

        public void SnapToGrid()
        {
            foreach (GameObject go in Selection?.gameObjects ?? new GameObject[0])
            {
                Vector3 p = go.transform.position;
                go.transform.position = new Vector3(Mathf.Round(p.x / GridSize) * GridSize, Mathf.Round(p.y / GridSize) * GridSize, Mathf.Round(p.z / GridSize) * GridSize);
            }
        }

        public void UpdateCursorState(bool isPointerOverEditorArea, bool pan, bool rotate, bool freeMove)
        {
            CursorState = !isPointerOverEditorArea ? "Default" : pan ? "Pan" : rotate ? "Rotate" : freeMove ? "FreeMove" : "Default";
        }
    }
}
