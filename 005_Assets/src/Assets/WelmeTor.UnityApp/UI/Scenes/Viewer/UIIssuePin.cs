/*
 * Places issue markers in the 3D scene and keeps two pins for each issue: one for the keyboard
 * view and one for the XR view. Both are held in static maps keyed by issue ID, alongside at most
 * one preview pin per view for an issue that does not exist yet. CreateOrUpdatePinForIssue builds
 * missing pins through SetupFor and recolors existing ones, and every color becomes a material in
 * a shared static cache. Each LateUpdate picks a camera and hides pins that are behind it.
 * Keyboard pins are projected to a fixed screen depth, while XR pins stay at their world position,
 * and both are scaled by distance.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
namespace WelmeTor.UnityApp.UI.Scenes.Viewer
{
    public class UIIssuePin : MonoBehaviour
    {        
        // Development Thought/Considerations:
        //  We want to be able to link an issue to the UI without having a direct Inspector link.
        
        [SerializeField] public HubIssue _issue;
        
        /// <summary>
        /// World position of the pin, taken from the issue's pin position.
        /// The object reads this value in the update loop to place itself.
        /// </summary>
        [SerializeField] private Vector3 worldSpace;
        [SerializeField] private GameObject graphicTarget;
        
        /// <summary>
        ///  Gets set via SetupForPreview().
        /// </summary>
        [SerializeField] private bool _isPreview;
        /// <summary>
        /// Selects the keyboard camera and screen-projected placement; when false, the pin uses the
        /// XR camera and layer, and cave mode forces it to false.
        /// </summary>
        [SerializeField] private bool _iskb;
        [SerializeField] private Camera _camref;
        
        private bool highlighted;
        

        /// <summary>
        /// Entries can point at destroyed pins; CreateOrUpdatePinForIssue checks the Unity null
        /// test and rebuilds them.
        /// </summary>
        private static readonly Dictionary<string, UIIssuePin> _issueMap = new Dictionary<string, UIIssuePin>();

        private static readonly Dictionary<string, UIIssuePin> _issueMapVR = new Dictionary<string, UIIssuePin>();

        /// <summary>
        /// These flags are read in LateUpdate for preview pins only; non-preview pins ignore them.
        /// </summary>
        private static bool _globalVis = true;
        private static bool _globalVisVR = true;

        /// <summary>
        /// Pins of the same color share one material instance, so editing a cached material
        /// recolors every pin of that color; ClearAll does not empty this cache.
        /// </summary>
        public static Dictionary<Color, Material> _materialMap = new Dictionary<Color, Material>();
        /// <summary>
        /// Captured in SetupFor from graphicTarget's x scale; ToggleHighlight tweens between this
        /// value and 1.5 times it.
        /// </summary>
        private float baseScale;
        /// <summary>
        /// Only one pin is highlighted at a time, and HighlightPin only looks it up among keyboard
        /// pins.
        /// </summary>
        private static UIIssuePin _currSelected;
        private static UIIssuePin _pinForNewIssue;
        private static UIIssuePin _pinForNewIssueVR;
        public static Color _previewColor;
        public static Color _previewColorVR;

        private static UIIssuePin CreatePinObject()
        {
            return Instantiate(Resources.Load<UIIssuePin>("UIIssuePin"));
        }

        public static void HighlightPin(HubIssue issue = null)
        {
            // The old selection is shrunk even when the new issue is not found, so calling with no
            // argument just clears the highlight.
            if (_currSelected != null) { _currSelected.ToggleHighlight(false); }
            if (issue == null || string.IsNullOrEmpty(issue.ID) ||
                !_issueMap.TryGetValue(issue.ID, out var pin))
            {
                return;
            }
            pin.ToggleHighlight(true);
            _currSelected = pin;
        }

        public static List<GameObject> CreateOrUpdatePinForIssue(HubIssue issue)
        {
            var returnObjects = new List<GameObject>();
            // Only used to recolor existing pins; new pins work out their color inside SetupFor.
            var color = HubColorManager.GetColorType(issue.Type);
            // A null ID makes the Dictionary lookup throw ArgumentNullException, since only the
            // XR-side steps run after this line.
            if (!_issueMap.TryGetValue(issue.ID, out var pin) || pin == null)
            {
                pin = CreatePinObject();
                _issueMap[issue.ID] = pin;
                pin.SetupFor(issue,true);
            }
            else
            {
                pin.UpdateColor(color);
            }

            if (!_issueMapVR.TryGetValue(issue.ID, out var pinVR) || pinVR == null)
            {
                pinVR = CreatePinObject();
                _issueMapVR[issue.ID] = pinVR;
                pinVR.SetupFor(issue,false);
            }
            else
            {
                pinVR.UpdateColor(color);
            }
            // The returned list always holds two objects: the keyboard pin first, then the XR pin.
            returnObjects.Add(pin.gameObject);
            returnObjects.Add(pinVR.gameObject);
            return returnObjects;
        }

        public static void CreateOrUpdatePreview(Vector3 newPinWorldSpace, bool isKB)
        {
            // Creates the preview pin for the requested view on first use and reuses it on later
            // calls.
            if (isKB && _pinForNewIssue == null)
            {
                _pinForNewIssue = CreatePinObject();
            }
            else if (!isKB && _pinForNewIssueVR == null)
            {
                _pinForNewIssueVR = CreatePinObject();
            }

            if (isKB)
            {
                _pinForNewIssue.SetupForPreview(newPinWorldSpace,true);
            }
            else
            {
                _pinForNewIssueVR.SetupForPreview(newPinWorldSpace,false);
            }

            // Re-enables the flag because an earlier HidePreviewPin may have cleared it.
            ShowPreviewPin(isKB);
        }

        /// <summary>
        /// Only clears the flag; LateUpdate deactivates the graphic on its next run, and the pin
        /// object stays alive for reuse.
        /// </summary>
        public static void HidePreviewPin(bool isKB)
        {
            if (isKB)
            {
                _globalVis = false;
            }
            else
            {
                _globalVisVR = false;
            }
        }

        public static void ShowPreviewPin(bool isKB){
            if (isKB)
            {
                _globalVis = true;
            }
            else
            {
                _globalVisVR = true;
            }
        }

        public void SetupForPreview(Vector3 newPinWorldSpace, bool iskb)
        {
            worldSpace = newPinWorldSpace;

            // Must be set before SetupFor so that the preview color replaces the type color.
            _isPreview = true;
            
            // Builds a throwaway issue so SetupFor can be reused; it never enters _issueMap, so
            // previews are neither highlighted nor destroyed by ClearAll.
            var tempIssueVarForPreview = new HubIssue();
            tempIssueVarForPreview.Type = TagInputController.KBVersionHub.GetDefaultIDType();
            tempIssueVarForPreview.PinPosition[0] = newPinWorldSpace.x;
            tempIssueVarForPreview.PinPosition[1] = newPinWorldSpace.y;
            tempIssueVarForPreview.PinPosition[2] = newPinWorldSpace.z;


            SetupFor(tempIssueVarForPreview,iskb);
        }

        public static void SetPreviewColor(Color previewColor, bool isKB)
        {
            if (isKB)
            {
                _previewColor = previewColor;
            }
            else
            {
                _previewColorVR = previewColor;
            }
        }

        public void SetupFor(HubIssue issue,bool isKB)
        {
            _issue = issue;
            _iskb = isKB;
            baseScale = graphicTarget.transform.localScale.x;
            var issuePos = new Vector3((float)issue.PinPosition[0], (float)issue.PinPosition[1], (float)issue.PinPosition[2]);

            // XR pins move both the root and the graphic to the GridLineXR layer; keyboard pins
            // keep the prefab's layer.
            if (!_iskb)
            {
                graphicTarget.layer = LayerMask.NameToLayer("GridLineXR");
                gameObject.layer = LayerMask.NameToLayer("GridLineXR");
            }

            worldSpace = issuePos;
            var colorTyp = HubColorManager.GetColorType(issue.Type);
            // Preview pins take the color given to SetPreviewColor for their view.
            if (_isPreview)
            {
                if (isKB)
                {
                    colorTyp = _previewColor;
                }
                else
                {
                    colorTyp = _previewColorVR;
                }
            }
            UpdateColor(colorTyp);
        }

        public void UpdateColor(Color color)
        {
            // For example, the first red pin clones its current material and sets its _TintColor;
            // later red pins reuse that clone.
            if (_materialMap.ContainsKey(color))
            {
                graphicTarget.GetComponent<MeshRenderer>().material = _materialMap[color];
            }
            else
            {
                _materialMap[color] = Instantiate(graphicTarget.GetComponent<MeshRenderer>().material);
                _materialMap[color].SetColor("_TintColor",color);
                graphicTarget.GetComponent<MeshRenderer>().material = _materialMap[color];
            }
        }

        private void ToggleHighlight(bool highLight)
        {
            highlighted = highLight;
            // With baseScale 0.2, highlighting tweens to a uniform 0.3 over half a second with an
            // elastic ease, and unhighlighting tweens back to 0.2.
            LeanTween.scale(graphicTarget, Vector3.one * (highLight ? baseScale * 1.5f : baseScale), 0.5f).setEaseOutElastic();
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, but the maps are emptied at once; preview
        /// pins and cached materials remain.
        /// </summary>
        public static void ClearAll()
        {
            foreach (var kvp in _issueMap)
            {
                Destroy(kvp.Value.gameObject);
            }

            _issueMap.Clear();
            foreach (var kvp in _issueMapVR)
            {
                Destroy(kvp.Value.gameObject);
            }

            _issueMapVR.Clear();
        }

        private void LateUpdate()
        {
            // With no local user, the pin keeps whatever position, scale and visibility it had.
            if (!User.LocalInstance)
            {
                return;
            }
            var _thisPin = this;
            
            // The visibility flag is chosen by identity: only the XR preview pin reads
            // _globalVisVR, and every other preview reads _globalVis.
            if (_isPreview && !(this == _pinForNewIssueVR ? _globalVisVR : _globalVis))
            {
                _thisPin.graphicTarget.gameObject.SetActive(false);
                return;
            }
            if (_iskb)
            {
                _camref = User.LocalInstance.KBCam;
            }
            else
            {
                _camref = User.LocalInstance.XRCam;
            }
            
            // In cave mode, the camera whose view covers the pin's world point is used, and
            // placement switches to world space.
            if (GlobalData.Settings.caveSettings.IsActive)
            {
                _iskb = false;
                _camref = CaveCameraController.CaveCams.GetCameraFromWorldPoint(this.worldSpace);
            }

            //Don't place the object if the object is behind the camera
            if (_camref != null)
            {
                
                //Camera forward direction
                Vector3 camForward = _camref.transform.forward;
                //Camera -> object direction
                Vector3 camObjDirection = worldSpace - _camref.transform.position;
                
                // A negative dot product means the pin lies behind the camera plane; with forward
                // (0,0,1) and the pin at (0,0,-3) relative, the result is -3 and the pin is
                // hidden.
                float dotBwtn = Vector3.Dot(camForward, camObjDirection);

                if ((dotBwtn < 0)||User.LocalInstance.InWelcomeRoom) //camera forward and cam object direction pointing in opp direction
                {
                    _thisPin.graphicTarget.gameObject.SetActive(false);
                }
                else
                {
                    _thisPin.graphicTarget.gameObject.SetActive(true);
                    var screenPoint = _camref.WorldToScreenPoint(worldSpace);
                    // Keyboard pins are projected to a fixed depth of 0.5; the XR value is not
                    // used, because XR pins take worldSpace directly below.
                    screenPoint.z = _iskb ? 0.5f : 2f;

                    // Clamping to at least 1 keeps the 5/d factor below from growing past 5.
                    float d = Mathf.Clamp(Vector3.Distance(this.worldSpace, _camref.transform.position), 1f, float.MaxValue);
                    

                    float refD = 5f;
                    // For example, d=2 gives 2.5, d=10 gives 0.5 clamped to 1, and d≤1 gives 5, so
                    // keyboard pins grow up to fivefold within 5 units.
                    float fac = Mathf.Clamp(refD / d, 1f, refD);
                    
                    // True when the line between the pin and the camera hits the Inspection layer;
                    // only XR pins are hidden by it.
                    bool isHidden = RaycastWrapper.LinecastIgnoreHiddenDoors(worldSpace, _camref.transform.position, LayerMask.GetMask("Inspection"));


                    if (Vector3.Distance(worldSpace, _camref.transform.position) < 0.175f || (!_iskb && isHidden))
                    {
                        _thisPin.transform.localScale = Vector3.zero;
                    }
                    else
                    {
                        // Keyboard pins range from 0.07 to 0.35. XR pins are 0.3 times the
                        // distance, capped at 25 (7.5), so their apparent size stays roughly
                        // constant up to that cap.
                        _thisPin.transform.localScale = (_iskb ? 0.07f * fac : 0.3f * Mathf.Min(d,25f)) * Vector3.one;
                    }
                    _thisPin.transform.position = _iskb ? _camref.ScreenToWorldPoint(screenPoint) : worldSpace;

                    // The pin is turned to match the camera's facing so it is seen face-on.
                    _thisPin.transform.forward = _camref.transform.forward;

                }
            }
        }
    }
}
