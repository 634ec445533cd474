/*
 * Keeps two stacks of UI layers, one for keyboard and mouse and one for XR, so that open popups
 * and dropdowns close in order. Each layer holds a list of GameObjects and one close action, kept
 * in parallel static lists. Callers push a layer, add objects to the top layer, or clear the whole
 * stack first. Every LateUpdate, a mouse click or an XR trigger press that lands outside all
 * active objects of the top layer pops that layer and runs its close action. Escape pops the top
 * layer of both stacks. Clears set a flag that makes the next LateUpdate skip input.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.UI
{
    /// <summary>
    /// In order to layer your pop ups / dropdowns
    /// </summary>
    public class VRUIDropdownManager : MonoBehaviour
    {
        /// <summary>
        /// Each inner list is one layer; the last entry is the top. Index 0 is the base layer, and
        /// the pops below never remove it.
        /// </summary>
        public static List<List<GameObject>> KBTopLayerList = new List<List<GameObject>>();
        public static List<List<GameObject>> VRTopLayerList = new List<List<GameObject>>();
        /// <summary>
        /// Holds one close action per layer, at the same index as its object list; ClearAll walks
        /// both lists with one index, so their lengths are expected to match.
        /// </summary>
        public static List<Action> KBcloseTopLayerActionsList = new List<Action>();
        public static List<Action> VRcloseTopLayerActionsList = new List<Action>();

        /// <summary>
        /// Cached on first use by RaycastWithinRect.
        /// </summary>
        PointerManager _uAppPointerManager;

        /// <summary>
        /// Seeds each stack with a base layer holding an empty action and no objects, so the
        /// top-of-stack lookups have an entry to index.
        /// </summary>
        private void Start()
        {
            KBcloseTopLayerActionsList.Add(() => { });
            KBTopLayerList.Add(new List<GameObject>());

            VRcloseTopLayerActionsList.Add(() => { });
            VRTopLayerList.Add(new List<GameObject>());

        }
        /// <summary>
        /// Destruction runs every pending close action and leaves both stacks reset to a single
        /// base layer.
        /// </summary>
        private void OnDestroy()
        {
            ClearAllStackKBDropDownInfo();
            ClearAllStackVRDropDownInfo();
        }

        /// <summary>
        /// Any clear sets this flag, so a LateUpdate that runs after a clear in the same frame
        /// ignores input and cannot pop a second layer for the same click. It is reset at the end
        /// of every LateUpdate.
        /// </summary>
        static bool firstFrameCreated = false;

        void LateUpdate()
        {
            if (!firstFrameCreated)
            {
                if (Input.GetMouseButtonDown(0) ||
                Input.GetMouseButtonDown(1) ||
                Input.GetMouseButtonDown(2))
                {
                    // Holds one entry per active object in the top layer: true if the click was
                    // outside it. For example, a click inside one of two active panels gives
                    // [true, false], so the layer stays open.
                    List<bool> results = new List<bool>();
                    foreach (GameObject obj in KBTopLayerList[KBTopLayerList.Count - 1])
                    {
                        if (obj != null && obj.activeSelf)
                        {
                            results.Add(HideIfClickedOutside(obj));
                        }
                    }
                    // If the top layer has no active objects, the list stays empty and the layer
                    // is popped on any click.
                    if (!results.Contains(false))
                    {
                        ClearTopKBDropDownInfo();
                    }
                }

                if (XRDeviceManager.GetTriggerDown())
                {
                    List<bool> results = new List<bool>();
                    foreach (GameObject obj in VRTopLayerList[VRTopLayerList.Count - 1])
                    {
                        if (obj != null && obj.activeSelf)
                        {
                            results.Add(HideIfVRClickedOutside(obj));
                        }
                    }
                    if (!results.Contains(false))
                    {
                        ClearTopVRDropDownInfo();
                    }
                }

                // Escape pops one layer from each stack, even if only one of them has open UI.
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    ClearTopKBDropDownInfo();
                    ClearTopVRDropDownInfo();
                }
            }
            firstFrameCreated = false;

        }

        bool HideIfClickedOutside(GameObject panel)
        {
            if (panel == null)
            {
                return false;
            }

            // In cave mode the mouse position is corrected and the camera is chosen per screen
            // point; otherwise a null camera is passed, which Unity treats as a screen-space
            // overlay canvas.
            Vector2 mousePoint = GlobalData.Settings.caveSettings.IsActive ? CaveCameraController.CaveCams.GetCalibratedMousePoint(Input.mousePosition) : Input.mousePosition;

            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
            {
                if (panel.activeSelf)
                {
                    RectTransform rect = panel.GetComponent<RectTransform>();

                    if (!RectTransformUtility.RectangleContainsScreenPoint(rect, mousePoint, GlobalData.Settings.caveSettings.IsActive ? CaveCameraController.CaveCams.GetCamera(Input.mousePosition) : null))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the trigger is down, the panel is active and the pointer lies
        /// outside its rect.
        /// </summary>
        bool HideIfVRClickedOutside(GameObject panel)
        {
            if (panel == null)
            {
                return false;
            }

            if (XRDeviceManager.GetTriggerDown())
            {
                if (panel.activeSelf)
                {
                    RectTransform rect = panel.GetComponent<RectTransform>();

                    if (!RaycastWithinRect(rect))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        bool RaycastWithinRect(RectTransform transform)
        {

            // The pointer is looked up lazily, and any exception during the lookup is only logged.
            if (_uAppPointerManager == null)
            {
                try
                {
                    _uAppPointerManager = User.LocalInstance.XRToolManager.Pointer;
                }
                catch (Exception e)
                {
                    Debug.Log(e.Message);
                }

                // With no pointer this returns false, which HideIfVRClickedOutside reports as a
                // click outside.
                if (_uAppPointerManager == null)
                {
                    return false;
                }
            }

            // Projects the pointer's world hit point into the XR camera's screen space so that the
            // rect test can run in screen coordinates.
            Vector3 mousePoint = User.LocalInstance.XRCam.WorldToScreenPoint(_uAppPointerManager.XRPreciseUIWorldPointAsPerFrame);
            Camera cam = User.LocalInstance.XRCam;

            return RectTransformUtility.RectangleContainsScreenPoint(transform, mousePoint, cam);
        }
        /// <summary>
        /// Pops the top keyboard layer: runs its close action, then discards that action and the
        /// layer's objects. The return value is always true.
        /// </summary>
        public static bool ClearTopKBDropDownInfo()
        {
            firstFrameCreated = true;
            // Once the base action has run, it becomes null and is skipped by later pops; a later
            // += on it still works, because adding a delegate to null yields that delegate.
            if (KBcloseTopLayerActionsList[KBcloseTopLayerActionsList.Count - 1] != null)
            {
                KBcloseTopLayerActionsList[KBcloseTopLayerActionsList.Count - 1]();
                KBcloseTopLayerActionsList[KBcloseTopLayerActionsList.Count - 1] = null;
                if (KBcloseTopLayerActionsList.Count > 1)
                {
                    KBcloseTopLayerActionsList.RemoveAt(KBcloseTopLayerActionsList.Count - 1);
                }
            }
            KBTopLayerList[KBTopLayerList.Count - 1].Clear();
            // The base layer is emptied but kept, so the stack never becomes empty.
            if (KBTopLayerList.Count > 1)
            {
                KBTopLayerList.Remove(KBTopLayerList[KBTopLayerList.Count - 1]);
            }

            return true;
        }

        /// <summary>
        /// Runs every close action from the top layer down to the base, then rebuilds the stack as
        /// one base layer with an empty action.
        /// </summary>
        public static void ClearAllStackKBDropDownInfo()
        {
            firstFrameCreated = true;

            for (int i = KBTopLayerList.Count - 1; i >= 0; i--)
            {
                if (KBcloseTopLayerActionsList[i] != null)
                {
                    KBcloseTopLayerActionsList[i]();
                    KBcloseTopLayerActionsList[i] = null;
                }
                if (KBTopLayerList[i] != null)
                {
                    KBTopLayerList[i].Clear();
                }
            }
            KBTopLayerList.Clear();
            KBcloseTopLayerActionsList.Clear();
            KBcloseTopLayerActionsList.Add(() => { });
            KBTopLayerList.Add(new List<GameObject>());
        }

        public static bool ClearTopVRDropDownInfo()
        {
            firstFrameCreated = true;
            if (VRcloseTopLayerActionsList[VRcloseTopLayerActionsList.Count - 1] != null)
            {
                VRcloseTopLayerActionsList[VRcloseTopLayerActionsList.Count - 1]();
                VRcloseTopLayerActionsList[VRcloseTopLayerActionsList.Count - 1] = null;
                if (VRcloseTopLayerActionsList.Count > 1)
                {
                    VRcloseTopLayerActionsList.RemoveAt(VRcloseTopLayerActionsList.Count - 1);
                }
            }
            VRTopLayerList[VRTopLayerList.Count - 1].Clear();
            if (VRTopLayerList.Count > 1)
            {
                VRTopLayerList.Remove(VRTopLayerList[VRTopLayerList.Count - 1]);
            }

            return true;
        }

        public static bool ClearAllStackVRDropDownInfo()
        {
            firstFrameCreated = true;
            for (int i = VRTopLayerList.Count - 1; i >= 0; i--)
            {
                if (VRcloseTopLayerActionsList[i] != null)
                {
                    VRcloseTopLayerActionsList[i]();
                    VRcloseTopLayerActionsList[i] = null;
                }
                if (VRTopLayerList[i] != null)
                {
                    VRTopLayerList[i].Clear();
                }
            }
            VRTopLayerList.Clear();
            VRcloseTopLayerActionsList.Clear();
            VRcloseTopLayerActionsList.Add(() => { });
            VRTopLayerList.Add(new List<GameObject>());
            return true;
        }


        //KB

        public static bool NewKBLayerObj(GameObject obj, Action func)
        {
            // Clears the entire keyboard stack, running every close action, then puts the object
            // alone into the fresh base layer.
            ClearAllStackKBDropDownInfo();
            KBTopLayerList[KBTopLayerList.Count - 1].Add(obj);
            if (func != null)
            {
                KBcloseTopLayerActionsList[KBcloseTopLayerActionsList.Count - 1] += func;
            }
            return true;
        }

        /// <summary>
        /// Pushes a new layer above the current ones, so closing it leaves the layers underneath
        /// open.
        /// </summary>
        public static bool NewStackKBLayerObj(GameObject obj, Action func) 
        {
            KBTopLayerList.Add(new List<GameObject>());
            KBcloseTopLayerActionsList.Add(() => { });
            KBTopLayerList[KBTopLayerList.Count - 1].Add(obj);
            if (func != null)
            {
                KBcloseTopLayerActionsList[KBcloseTopLayerActionsList.Count - 1] += func;
            }
            return true;
        }

        /// <summary>
        /// Joins the current top layer, so this object counts in the click-outside test of that
        /// layer, and func runs together with that layer's other close actions.
        /// </summary>
        public static bool AddKBLayerObj(GameObject obj, Action func = null)
        {
            KBTopLayerList[KBTopLayerList.Count - 1].Add(obj);
            if (func != null)
            {
                KBcloseTopLayerActionsList[KBcloseTopLayerActionsList.Count - 1] += func;
            }
            return true;
        }

        //VR

        public static bool NewVRLayerObj(GameObject obj, Action func)
        {
            // Same as NewKBLayerObj for the XR stack: everything open is closed first.
            ClearAllStackVRDropDownInfo();
            VRTopLayerList[VRTopLayerList.Count - 1].Add(obj);
            if (func != null)
            {
                VRcloseTopLayerActionsList[VRcloseTopLayerActionsList.Count - 1] += func;
            }
            return true;
        }


        /// <summary>
        /// Pushes a new XR layer containing only this object.
        /// </summary>
        public static bool NewStackVRLayerObj(GameObject obj, Action func)
        {
            VRTopLayerList.Add(new List<GameObject>());
            VRcloseTopLayerActionsList.Add(() => { });

            VRTopLayerList[VRTopLayerList.Count - 1].Add(obj);
            if (func != null)
            {
                VRcloseTopLayerActionsList[VRcloseTopLayerActionsList.Count - 1] += func;
            }
            return true;
        }

        /// <summary>
        /// Adds to the top XR layer and extends that layer's close action; the return value is
        /// always true.
        /// </summary>
        public static bool AddVRLayerObj(GameObject obj, Action func = null)
        {
            VRTopLayerList[VRTopLayerList.Count - 1].Add(obj);
            if (func != null)
            {
                VRcloseTopLayerActionsList[VRcloseTopLayerActionsList.Count - 1] += func;
            }
            return true;
        }

    }
}
