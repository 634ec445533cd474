/*
 * Places prefab assets into a runtime editor scene view and tracks drag-and-drop over it. Start
 * takes the window on the same object and hooks its drag-enter, drag-leave, drag and drop events.
 * OnAssetGameObjectLoaded stores the prefab, disables scene selection and spawns a preview with
 * its colliders off. Update moves that preview, or the brush in Brush mode, to where the pointer
 * ray hits rayCastLayer. In Pointer mode, OnPointerUp instances the prefab at the preview's pose,
 * records it for undo and restarts with a fresh preview, until OnCancel destroys the preview and
 * re-enables selection.
 */
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using Battlehub.RTHandles;
using Battlehub.Utils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using WelmeTor.UnityApp.AssetsLibrary;




namespace WelmeTor.UnityApp.Simulation
{
    public class Sim_SceneViewImpl : MonoBehaviour
    {
        /// <summary>
        /// Only these layers are hit by the per-frame pointer raycast in DrawBrushEffect.
        /// </summary>
        public LayerMask rayCastLayer;
        //--------------------------------------------
        #region Fields
        protected Camera ActiveCamera { get { return runtimeWindow.Camera; } }
        /// <summary>
        /// Reaches the editor through the window's DragDropTarget side, so it and the other
        /// window-based properties work only after Start has set runtimeWindow.
        /// </summary>
        protected IRTE Editor { get { return ((DragDropTarget)runtimeWindow).Editor; } }
        private RuntimeWindow runtimeWindow;
        protected Pointer InputPointer { get { return runtimeWindow.Pointer; } }
        /// <summary>
        /// The as-cast yields null when the editor is not a Sim_RuntimeManager.
        /// </summary>
        protected Sim_RuntimeManager RuntimeManager { get { return this.Editor as Sim_RuntimeManager; } }

        /*Interface-------------------------------------------*/
        private GameObject assetPrefab;
        /// <summary>
        /// The preview instance that follows the pointer; whether it is null gates Update
        /// positioning, OnPointerUp placement and cleanup.
        /// </summary>
        private GameObject previewObject;
        /// <summary>
        /// Set by OnPointerEnter and OnPointerExit, and seeded from IsPointerOver when a new asset
        /// loads, so a click can place it without a fresh enter.
        /// </summary>
        private bool isPointerInside;
        private AssetScriptableObjectBase draggedAsset;

        /* Asset Library -------------------------------------*/
        private Plane dragPlane;

        protected IOCContainer IocContainer { get { return runtimeWindow.IOCContainer; } }

        private Vector3 dragPoint;
        /// <summary>
        /// Hits on these transforms are skipped in HandleDragEvent so the preview does not land on
        /// itself; cleared whenever the preview is destroyed.
        /// </summary>
        private HashSet<Transform> previewTransforms;
        private GameObject dropTarget;
        /// <summary>
        /// Submesh index found by GetClosestEdge for the current drop target, or -1 when there is
        /// none.
        /// </summary>
        private int dropSubMeshIndex;
        private PlacementMode placementMode;
        #endregion
        /// <summary>
        /// In Brush mode this transform follows the pointer hit instead of the preview.
        /// </summary>
        public Transform brush;

        #region Protected methods
        protected RuntimeWindow WindowHost
        {
            get
            {
                return runtimeWindow;
            }
        }

        /// <summary>
        /// Virtual; an override must call this, because every property that goes through
        /// runtimeWindow depends on it.
        /// </summary>
        protected virtual void Start()
        {
            runtimeWindow = GetComponent<RuntimeWindow>();
            ((DragDropTarget)runtimeWindow).DragEnterEvent += new DragDropEventHander(HandleDragEnterTertiary);
            ((DragDropTarget)runtimeWindow).DragLeaveEvent += new DragDropEventHander(HandleDragLeave);
            ((DragDropTarget)runtimeWindow).DragEvent += new DragDropEventHander(HandleDragEvent);
            ((DragDropTarget)runtimeWindow).DropEvent += new DragDropEventHander(HandleDrop);
        }

        protected virtual void Update() {
            DrawBrushEffect();
        }

        private void DrawBrushEffect() {

            if (previewObject != null && ((DragDropTarget)runtimeWindow).IsPointerOver) {
                RaycastHit hit;

                // Casts the pointer ray up to 1000 units against rayCastLayer; on a miss the
                // object keeps its last position.
                if (Physics.Raycast(this.InputPointer, out hit, 1000, rayCastLayer)) {
                    // Brush mode returns early, so the preview stays where it was while the brush
                    // moves.
                    if (placementMode == PlacementMode.Brush) {
                        brush.transform.position = hit.point;
                        return;
                    }
                    previewObject.transform.position = hit.point;
                }
            }
        }

        protected virtual void RecordCreatedObjects(List<GameObject> createdObjects) {
            // An object without a SceneGameObject gives a null entry here.
            SceneGameObject[] sceneObjects = createdObjects.Select(go => go.GetComponent<SceneGameObject>()).ToArray();
            // The Begin and End bracket makes all created objects one undo step.
            Editor.Undo.BeginRecord();
            Editor.Undo.RegisterCreatedObjects(sceneObjects);
            Editor.Undo.EndRecord();
        }

        /// <summary>
        /// Colliders are turned off so the preview cannot intercept the raycasts that position it
        /// under the pointer.
        /// </summary>
        protected virtual GameObject CreatePreviewObjectDisabled(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent) {
            GameObject instance = Instantiate(prefab, position, rotation);
            instance.transform.parent = parent;
            var colliders = instance.GetComponentsInChildren<Collider>();
            foreach (var col in colliders) {
                col.enabled = false;
            }
            return instance;
        }

        /// <summary>
        /// The plane passes through the pivot's SecondaryPivot with the given normal.
        /// </summary>
        protected virtual Plane BuildDragPlaneAlt(IScenePivot scenePivot, Vector3 normal) {
            return new Plane(normal, scenePivot.SecondaryPivot);
        }
        #endregion

        #region Protected methods
        protected virtual void HandleDragEnterTertiary(PointerEventData eventData) {
        }

        /// <summary>
        /// Restores the copy cursor unless the editor is busy and discards the preview and drag
        /// state; unlike OnCancel it keeps assetPrefab.
        /// </summary>
        protected virtual void HandleDragLeave(PointerEventData eventData) {
            if (!Editor.IsBusy) {
                Editor.DragDrop.SetCursor(KnownCursor.DragCopy);
            }

            if (previewObject != null) {
                Destroy(previewObject);
                previewObject = null;
                previewTransforms = null;
            }
            draggedAsset = null;
            dropTarget = null;
        }

        /// <summary>
        /// Plane.Raycast returns false when the pointer ray is parallel to dragPlane or meets it
        /// behind the ray origin; the point is then zero.
        /// </summary>
        protected virtual bool TryGetPlanePoint(out Vector3 point) {
            Ray ray = runtimeWindow.Pointer;
            float distance;
            if (dragPlane.Raycast(ray, out distance)) {
                point = ray.GetPoint(distance);
                return true;
            }

            point = Vector3.zero;
            return false;
        }

        protected virtual void HandleDragEvent(PointerEventData eventData) {
            Vector3 point;
            if (TryGetPlanePoint(out point)) {
                dragPoint = point;

                // The preview first snaps to the plane point, then to the first hit that is not
                // part of itself; if nothing else is hit, the default struct has a null transform
                // and the plane point stays.
                if (previewObject != null) {
                    previewObject.transform.position = dragPoint;
                    RaycastHit hit = Physics.RaycastAll(InputPointer).Where(h => { return !previewTransforms.Contains(h.transform); }).FirstOrDefault();
                    if (hit.transform != null) {
                        previewObject.transform.position = hit.point;
                    }
                }
            }

            if (draggedAsset != null) {
                RaycastHit surfaceHit;
                if (Physics.Raycast(InputPointer, out surfaceHit, float.MaxValue, Editor.CameraLayerSettings.RaycastMask)) {
                    // A surface counts as a drop target only if its collider's object or a child
                    // has a MeshRenderer; otherwise the target and submesh are reset.
                    if (surfaceHit.collider.GetComponentInChildren<MeshRenderer>() != null) {
                        Editor.DragDrop.SetCursor(KnownCursor.Drop);

                        dropTarget = surfaceHit.transform.gameObject;
                        // GetClosestEdge returns the submesh holding the hit triangle, not an
                        // edge.
                        dropSubMeshIndex = GetClosestEdge(surfaceHit);
                    }
                    else {
                        Editor.DragDrop.SetCursor(KnownCursor.DragCopy);
                        dropTarget = null;
                        dropSubMeshIndex = -1;
                    }
                }
                else {
                    Editor.DragDrop.SetCursor(KnownCursor.DragCopy);
                    dropTarget = null;
                    dropSubMeshIndex = -1;
                }
            }
        }

        protected virtual void HandleDrop(PointerEventData eventData) {
            // State is cleared only when a target was found; with no target the drag state stays
            // as it was.
            if (dropTarget != null) {
                MeshRenderer dropRenderer = dropTarget.GetComponent<MeshRenderer>();
                dropTarget = null;
                draggedAsset = null;
            }
        }
        #endregion

        #region Public methods
        public void OnPointerEnter() {
            isPointerInside = true;
        }

        public void OnPointerDown() {
        }

        /// <summary>
        /// Both mode conditions together mean only Pointer mode places. The instance is parented
        /// under AssetsContainer, and reloading the same prefab gives a new preview, so clicks keep
        /// placing copies until cancel.
        /// </summary>
        public void OnPointerUp() {
           
            if (assetPrefab != null &&
                previewObject != null &&
                isPointerInside &&
                placementMode != PlacementMode.Brush &&
                placementMode == PlacementMode.Pointer) {
                SceneGameObjectInstancer instancer = InstancerManager.Instance.InstantiateInstancer(
                    assetPrefab,
                    previewObject.transform.position,
                    previewObject.transform.rotation,
                    previewObject.transform.localScale,
                    Sim_RuntimeManager.AssetsContainer,
                    SourceApplication.Simulation);
                RecordCreatedObjects(new List<GameObject> { instancer.gameObject });
                OnAssetGameObjectLoaded(assetPrefab);
            }
        }

        public void OnPointerExit() {
            isPointerInside = false;
            if (previewObject != null) {
                // The preview is parked far below the scene instead of destroyed, so it comes back
                // on the next pointer hit.
                previewObject.transform.position = new Vector3(0, -10000, 0);
            }
        }
 
        /// <summary>
        /// assetPrefab is cleared only when a preview existed. Selection is turned back on in every
        /// case.
        /// </summary>
        public void OnCancel() {
            if (previewObject != null) {
                Destroy(previewObject);
                previewObject = null;
                previewTransforms = null;
                assetPrefab = null;
            }
            draggedAsset = null;
            dropTarget = null;
            IOC.Resolve<Sim_SceneComponent>().CanSelect = true;
        }

        public void OnListBoxCancel() {

        }

        #endregion
        //-------------------------------------------------
        public virtual void OnAssetGameObjectLoaded(GameObject prefab) {
            // Cancelling first destroys any earlier preview before a new one is made.
            OnCancel();

            // With selection off, clicks in the view place the asset instead of selecting objects.
            IOC.Resolve<Sim_SceneComponent>().CanSelect = false;

            assetPrefab = prefab;

            // Spawned far below the scene and unparented until the first pointer hit moves it.
            previewObject = CreatePreviewObjectDisabled(prefab, new Vector3(0, -1000, 0), Quaternion.identity, null);
            previewObject.transform.eulerAngles += new Vector3(0, 180, 0);

            isPointerInside = ((DragDropTarget)runtimeWindow).IsPointerOver;
        }

        /// <summary>
        /// Finds which submesh holds the hit triangle. For triangleIndex 4 it reads triangles[12],
        /// [13] and [14], then scans each submesh's triples and returns the first submesh with the
        /// same three indices in the same order, or -1. It needs a MeshFilter on the hit object and
        /// a hit from a mesh collider, where triangleIndex is meaningful.
        /// </summary>
        private static int GetClosestEdge(RaycastHit hit) {
            Mesh MeshVertices = hit.collider.GetComponent<MeshFilter>().sharedMesh;

            // Raycast hit triangle points
            var temp = new int[3] {
            MeshVertices.triangles[hit.triangleIndex * 3 + 0],
            MeshVertices.triangles[hit.triangleIndex * 3 + 1],
            MeshVertices.triangles[hit.triangleIndex * 3 + 2] };

            for (int i = 0; i < MeshVertices.subMeshCount; i++) {
                int[] subTriangles = MeshVertices.GetTriangles(i);
                for (int j = 0; j < subTriangles.Length; j += 3) {
                    if (subTriangles[j] == temp[0] && subTriangles[j + 1] == temp[1] && subTriangles[j + 2] == temp[2]) {
                        return i;
                    }
                }
            }

            return -1;
        }
    }
}
