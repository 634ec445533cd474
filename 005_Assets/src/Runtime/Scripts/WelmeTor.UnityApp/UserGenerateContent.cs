/*
 * Tracks one piece of user-created content in the scene and drives its hover and selection
 * highlighting. InitLocal stores the content's root objects and collects descendants named
 * Collider to carry the default highlight. It skips any root object that has its own
 * HoverAndSelectionStyle component; those components are notified directly instead. Hover must be
 * called on every frame the pointer is over the content, because Update clears the hover flag
 * after each frame and fades a smoothed intensity back toward zero. Select and Deselect apply or
 * remove the selection look, and while content is selected both Hover and Update do nothing.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using WelmeTor;
using WelmeTor.UnityApp.UI;

namespace WelmeTor.UnityApp
{
    public class UserGenerateContent : MonoBehaviour
    {
        public UGCType Type;
        /// <summary>
        /// Static and shared by every instance; nothing in this class adds to it.
        /// </summary>
        public static readonly HashSet<UGCType> UndoableUGCTypes = new();

        [Header("Hover and select style")]
        public Material SelectedMat;

        public Material HoverMat;
        public string Guid;
        public Dictionary<string, string> DisplayData = new();
        private bool _visibility = true;
        /// <summary>
        /// Last pointer hit point, which Update passes to the HoverAndSelectionStyle components.
        /// </summary>
        private Vector3 _hoverLocation = Vector3.zero;

        public float FadeIn = 0.2f;
        public float FadeOut = 0.4f;
        /// <summary>
        /// Set to an empty array in Awake, so the loops over it run without a null check before
        /// InitLocal.
        /// </summary>
        private GameObject[] _objects;
        /// <summary>
        /// Stays null when InitLocal finds no Collider objects, which is why every use checks for
        /// null.
        /// </summary>
        private List<GameObject> _defaultHoverSelectTargets;
        /// <summary>
        /// Recreated and reset whenever a default target starts showing or fully fades out, so each
        /// new fade begins near zero.
        /// </summary>
        private RenderTools.ValueSmoother smoother = new(0.5f, 1f, 0.004f);
        private bool _selected;
        private bool _hovered;
        private bool _prevHovered;
        public float SpawnedTimePoint = 1;

        public interface HoverAndSelectionStyle
        {
            void SetHoverIntensity(float value, bool hovering, bool hoverStart, bool hoverEnd, Vector3 point);
            void SetSelectedState(bool isSelected);
        }

        public interface PostProcessRoutine
        {
            void PostProcess(UserGenerateContent ugc);
        }

        public enum UGCType
        {
            Unknown,
            AnnotationFreehand,
            Comment,
            MeasurementThreeAxis,
            MeasurementAtoB,
            AnnotationStencil,
            PlacedPrefab
        }

        public interface UIRepresentation
        {
            void BuildUI(RectTransform root);
            void ClearUI(RectTransform root);
        }

        public bool HasGuid()
        {
            return Guid != "";
        }

        private void Awake()
        {
            // Starts the intensity near zero so the first hover fades in from nothing.
            smoother.reset(0.0001f);
            // Passing false keeps the local position, rotation and scale as set, so they become
            // relative to the scene transform.
            transform.SetParent(BIMManager.Instance.GetSceneTransform(), false);
            _objects = new GameObject[] { };
        }

        protected void Update()
        {
            if (_selected)
            {
                return;
            }

            var lastValue = smoother.getLastValue();
            // The target is 1 only if Hover ran since the last Update. lastValue is read first so
            // that a fade which has just reached zero still gets one final update.
            var value = smoother.smooth(_hovered ? 1 : 0, Time.deltaTime, _hovered ? FadeIn : FadeOut, 1, 0.004f);

            // Skips all material work once the intensity has settled at zero and the hover state
            // is unchanged.
            if (lastValue != 0 || value != 0 || _hovered != _prevHovered)
            {
                foreach (GameObject emph in _objects)
                {
                    HoverAndSelectionStyle hover = emph.GetComponent<HoverAndSelectionStyle>();
                    // hoverStart is true only on the first hovered frame, and hoverEnd only on the
                    // first frame after hovering stops.
                    if (hover != null)
                        hover.SetHoverIntensity(value, _hovered, _hovered && !_prevHovered, _prevHovered && !_hovered, _hoverLocation);
                }

                if (_defaultHoverSelectTargets != null)
                {
                    foreach (GameObject go in _defaultHoverSelectTargets)
                    {
                        LineRenderer lineComponent = go.GetComponent<LineRenderer>();
                        if (lineComponent != null)
                        {
                            lineComponent.material.SetFloat("_HighlightStrength", value);
                            // A line that has faded out is hidden and the smoother is rebuilt, so
                            // that Hover can re-enable the line and fade it in again from near
                            // zero.
                            if (value <= 0f)
                            {
                                lineComponent.enabled = false;
                                smoother = new RenderTools.ValueSmoother(0.5f, 1f, 0.004f);
                                smoother.reset(0.0001f);
                            }
                        }
                        else
                        {
                            MeshRenderer meshComponent = go.GetComponent<MeshRenderer>();
                            if (meshComponent == null) continue;
                            meshComponent.material.SetFloat("_HighlightStrength", value);
                            if (!(value <= 0)) continue;
                            // Hover and Select add a MeshRenderer when a Collider object has none;
                            // this destroys it once the fade reaches zero.
                            Destroy(meshComponent);
                            smoother = new RenderTools.ValueSmoother(0.5f, 1f, 0.004f);
                            smoother.reset(0.0001f);
                        }
                    }
                }
            }

            _prevHovered = _hovered;
            // Because the flag is cleared here, hover only lasts while Hover keeps being called
            // every frame.
            _hovered = false;
        }

        /// <summary>
        /// Fills the target list that the default highlight needs. PostProcess runs last so that
        /// routines see the final Guid and objects.
        /// </summary>
        public void InitLocal(string guid, GameObject[] objects)
        {
            Guid = guid;
            _objects = objects;

            List<GameObject> hoveredAndSelectStyleTargets = CollectHoverAndSelectStyleTargets(objects);
            if (hoveredAndSelectStyleTargets.Count > 0)
            {
                SetDefaultHoverAndSelectTargets(hoveredAndSelectStyleTargets);
            }

            PostProcess();
        }

        private List<GameObject> CollectHoverAndSelectStyleTargets(GameObject[] objects)
        {
            var result = new List<GameObject>();
            foreach (GameObject rootObject in objects)
            {
                //don't collect objects under prefabs that already have a hover and select style
                if (rootObject.GetComponent<HoverAndSelectionStyle>() != null)
                    continue;

                FindChildRecursive(rootObject.transform, ref result);
            }

            return result;
        }

        /// <summary>
        /// Depth-first search that stops at the first level where a direct child is named Collider.
        /// That child is collected and the current object's other children are not searched. For
        /// example, if Arm has children Collider and Hand, and Hand has its own Collider, only
        /// Arm's Collider is collected.
        /// </summary>
        private void FindChildRecursive(Transform go, ref List<GameObject> result)
        {
            if (result == null)
                result = new List<GameObject>();

            //there are multiple transform per object, but we only need the one called Collider
            Transform colliderTransform = go.Find("Collider");
            if (colliderTransform != null)
            {
                result.Add(colliderTransform.gameObject);
                return;
            }

            if (go.childCount == 0)
                return;

            foreach (Transform child in go)
            {
                FindChildRecursive(child, ref result);
            }
        }

        public GameObject[] GetObjects()
        {
            return _objects;
        }

        /// <summary>
        /// Calls every PostProcessRoutine on each active root object or its active descendants,
        /// passing this content; every call repeats every routine.
        /// </summary>
        public void PostProcess()
        {
            foreach (GameObject go in _objects)
            {
                var routines = go.GetComponentsInChildren<PostProcessRoutine>();
                foreach (PostProcessRoutine routine in routines)
                {
                    routine.PostProcess(this);
                }
            }
        }

        public void Select()
        {
            foreach (GameObject emph in _objects)
            {
                HoverAndSelectionStyle hover = emph.GetComponent<HoverAndSelectionStyle>();
                if (hover != null)
                    hover.SetSelectedState(true);
            }

            if (_defaultHoverSelectTargets != null)
            {
                foreach (GameObject go in _defaultHoverSelectTargets)
                {
                    var lineComponent = go.GetComponent<LineRenderer>();
                    if (lineComponent != null)
                    {
                        lineComponent.material = SelectedMat;
                        lineComponent.enabled = true;
                    }
                    else
                    {
                        //Setup Selection Effect for segments(subpart) of an object.
                        //For e.g. Dimensions, Hole, Cuts for a part Measurement has intensity change effect on all 6 sides if Measurement is Selected instead of subpart 
                        MeshRenderer meshComponent = go.GetComponent<MeshRenderer>();
                        if (meshComponent == null)
                        {
                            go.gameObject.AddComponent<MeshRenderer>();
                        }

                        // The component is fetched again because the one added above was not
                        // stored in the variable.
                        meshComponent = go.GetComponent<MeshRenderer>();
                        meshComponent.material = SelectedMat;
                        if (!meshComponent.material.HasProperty("_StripeDirection")) continue;

                        // Stripes use (1,1,0) when the object's up axis is between 20 and 160
                        // degrees from world forward, and (0,1,1) otherwise. An up axis matching
                        // world up is 90 degrees off and takes the first; an up axis along world
                        // forward is 0 degrees off and takes the second.
                        if ((Vector3.Angle(go.gameObject.transform.up, Vector3.forward) > 20) &&
                            (Vector3.Angle(go.gameObject.transform.up, Vector3.forward) < 160))
                            meshComponent.material.SetVector("_StripeDirection", new Vector4(1, 1, 0, 0));
                        else
                            meshComponent.material.SetVector("_StripeDirection", new Vector4(0, 1, 1, 0));
                    }
                }
            }

            _selected = true;
        }

        /// <summary>
        /// Lines are hidden and MeshRenderers are destroyed, so the next hover has to add a
        /// renderer again.
        /// </summary>
        public void Deselect()
        {
            foreach (GameObject emph in _objects)
            {
                HoverAndSelectionStyle hover = emph.GetComponent<HoverAndSelectionStyle>();
                if (hover != null)
                    hover.SetSelectedState(false);
            }

            //remove material
            if (_defaultHoverSelectTargets != null)
            {
                foreach (GameObject go in _defaultHoverSelectTargets)
                {
                    if (go.GetComponent<LineRenderer>() != null)
                        go.GetComponent<LineRenderer>().enabled = false;
                    else if (go.GetComponent<MeshRenderer>() != null)
                        Destroy(go.GetComponent<MeshRenderer>());
                }
            }

            _selected = false;
        }

        public void Hover(Vector3 hoverLocation)
        {
            if (_selected)
                return;

            _hovered = true;

            var bounds = new Bounds();
            // handles hover end point specially
            foreach (GameObject obj in _objects)
            {
                HoverAndSelectionStyle style = obj.GetComponent<HoverAndSelectionStyle>();
                if (style != null)
                {
                    // The point is stored only when at least one root object has its own style,
                    // since those styles are its only receivers.
                    _hoverLocation = hoverLocation;
                }
            }

            if (_defaultHoverSelectTargets != null)
            {
                foreach (GameObject go in _defaultHoverSelectTargets)
                {
                    if (_defaultHoverSelectTargets[0] == go)
                        bounds.center = go.transform.position;
                    else
                        bounds.center += go.transform.position / 2;

                    if (go.GetComponent<Renderer>() != null)
                    {
                        bounds.Encapsulate(go.GetComponent<Renderer>().bounds);
                    }

                    var lineComponent = go.GetComponent<LineRenderer>();
                    if (lineComponent != null)
                    {
                        // Only a hidden line is switched to HoverMat and has its fade restarted,
                        // so a line that is still fading keeps its current intensity.
                        if (!lineComponent.enabled)
                        {
                            lineComponent.material = HoverMat;
                            lineComponent.enabled = true;
                            smoother = new RenderTools.ValueSmoother(0.5f, 1f, 0.004f);
                            smoother.reset(0.0001f);
                        }

                        HoverHandlerManager.UpdateHighlight(lineComponent.material, hoverLocation, true);
                        // The highlight colour is taken from HoverMat with its alpha raised by
                        // half; for example, 0.4 becomes 0.6.
                        var color = HoverMat.GetColor("_HighlightColor");
                        color.a *= 1.5f;
                        lineComponent.material.SetColor("_HighlightColor", color);
                    }
                    else
                    {
                        //Setup Hover Effect for segments(subpart) of an object.
                        //For e.g. Dimensions, Hole, Cuts for a part Measurement has intensity change effect on all 6 sides if ray intersects with PointLocked Quad,  
                        MeshRenderer meshComponent = go.GetComponent<MeshRenderer>();
                        // A MeshRenderer with HoverMat is added only when none exists. Update
                        // destroys it after the fade ends, so the next hover adds a new one.
                        if (meshComponent == null)
                        {
                            meshComponent = go.gameObject.AddComponent<MeshRenderer>();
                            meshComponent.material = HoverMat;
                            smoother = new RenderTools.ValueSmoother(0.5f, 1f, 0.004f);
                            smoother.reset(0.0001f);
                            bounds.Encapsulate(go.GetComponent<Renderer>().bounds);
                        }

                        HoverHandlerManager.UpdateHighlight(meshComponent.material, hoverLocation, true);
                    }
                }
            }
        }

        private void SetDefaultHoverAndSelectTargets(List<GameObject> gameObjects)
        {
            _defaultHoverSelectTargets = gameObjects;
        }
    }
}
