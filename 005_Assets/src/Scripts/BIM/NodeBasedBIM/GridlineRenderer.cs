/*
 * Draws the building grid as line objects with end labels and intersection markers, with one copy
 * for the desktop view and one for the XR view, and moves them to the floor levels nearest each
 * viewer. Start builds two identical sets: an upper one drawn in red and a lower one drawn in
 * green. Each entry is a [desktop, XR] pair that the rest of the class indexes with iskb ? 0 : 1.
 * While the object is enabled, per-frame streams track each camera position, ask BIMManager for
 * the nearest levels above and below, and call SetPosByLevel to show, lift and recolour the
 * matching copies. Other streams cast the desktop and XR pointer rays against the grid layers and
 * show a tag naming the two crossing gridlines and their level.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using WelmeTor.BIM;
using WelmeTor.Viewer;
using UniRx;

namespace WelmeTor.UnityApp {
    public class GridlineRenderer : MonoBehaviour {
        /// <summary>
        /// Per-level map from each gridline to its [desktop, XR] line objects, read by
        /// SetColorByLevel; the indexer there throws KeyNotFoundException for a level that was
        /// never added.
        /// </summary>
        Dictionary<Level, Dictionary<GridLine, GameObject[]>> LevelGroupObject = new Dictionary<Level, Dictionary<GridLine, GameObject[]>>();
        /// <summary>
        /// Maps each intersection marker object to the level it currently sits on and the two
        /// gridlines that cross there; the hover streams look markers up here to build the tag
        /// text, and SetPosByLevel rewrites the level part whenever it moves a marker.
        /// </summary>
        Dictionary<GameObject, KeyValuePair<Level, GridLine[]>> IntersectionColliders = new Dictionary<GameObject, KeyValuePair<Level, GridLine[]>>();
        /// <summary>
        /// Per-level list of [desktop, XR] marker pairs, read by SetCollidersActive and
        /// SetColliderSize.
        /// </summary>
        Dictionary<Level, List<GameObject[]>> LevelIntersectionMap = new Dictionary<Level, List<GameObject[]>>();
        
        public static GridlineRenderer Instance;
        public GameObject GridLinePrefab;
        public GameObject IntersectionPrefab;
        /// <summary>
        /// Parent of every desktop copy, so the KBUI ShowGrid flag can hide all of them with a
        /// single SetActive.
        /// </summary>
        GameObject kbgos;
        /// <summary>
        /// Parent of every XR copy, switched by the VRUI ShowGrid flag.
        /// </summary>
        GameObject vrgos;
        private void Awake() {
            // A second renderer destroys only this component and returns, leaving the first one as
            // Instance.
            if(Instance!= null)
            {
                Destroy(this);
                return;
            }
            Instance = this;
            kbgos = new GameObject("KBLines");
            vrgos = new GameObject("XRLines");

            kbgos.transform.SetParent(transform, false);
            vrgos.transform.SetParent(transform, false);
            // EveryUpdate is driven by UniRx's main-thread dispatcher rather than by this object,
            // so the stream keeps ticking while the object is inactive and can switch it back on;
            // AddTo(this) disposes it when the component is destroyed.
            Observable.EveryUpdate()
                .Select((_) =>
                {
                    // Visible only with a local user, outside the welcome room, and with at least
                    // one gridline loaded.
                    return User.LocalInstance!=null&&!User.LocalInstance.InWelcomeRoom&&BIMManager.Instance.GridLines.Count>0;
                })
                .Subscribe(a => {
                    gameObject.SetActive(a);
                }).AddTo(this);
            // Starts hidden; the stream above turns it on once its condition holds, and Start
            // first runs then, so it builds from gridlines that are already loaded.
            gameObject.SetActive(false);
        }
        /// <summary>
        /// Subscriptions created in OnEnable and disposed in OnDisable, so each activation owns
        /// exactly one set of streams.
        /// </summary>
        List<IDisposable> Subs = new List<IDisposable>();
        /// <summary>
        /// Upper and lower sets built in Start: each gridline maps to its [desktop, XR] copies, Up
        /// is placed on the nearest level above the camera and Low on the nearest level below.
        /// </summary>
        Dictionary<GridLine, GameObject[]> Up = new Dictionary<GridLine, GameObject[]>(),
            Low = new Dictionary<GridLine, GameObject[]>();
        /// <summary>
        /// Marker pairs for the upper and lower sets, in the same [desktop, XR] order.
        /// </summary>
        List<GameObject[]> UpIntersection = new List<GameObject[]>(), LowIntersection = new List<GameObject[]>();
        private void OnEnable() {
            
            // Desktop camera stream: while the KBUI ShowGrid flag is on, it maps the camera
            // position to its nearest levels above and below.
            Subs.Add(Observable.EveryUpdate()
                .Select(_ => User.LocalInstance.KBCam.transform.position)
                .Where((_) =>
                {
                    return ReactiveStruct.GetGlobalValue<bool>("KBUI","ShowGrid");
                })
                .Select(a => new { above = BIMManager.Instance.GetNearestLevelAbove(a), below = BIMManager.Instance.GetNearestLevelBelow(a) })
                .DistinctUntilChanged()
                .Subscribe(a => {
                    SetPosByLevel(a.above, a.below, true);
                }));
            // XR camera stream, limited to devices other than "Desktop" and gated by the VRUI
            // flag; it drives the XR copies through the same level lookup.
            Subs.Add(Observable.EveryUpdate()
                .Where(_ => User.LocalInstance!=null&& User.LocalInstance.DeviceName != "Desktop")
                .Select(_ => User.LocalInstance.XRRig.Eye.transform.position)
                .Where((_) =>
                {
                    return ReactiveStruct.GetGlobalValue<bool>("VRUI", "ShowGrid");
                })
                .Select(a => new { above = BIMManager.Instance.GetNearestLevelAbove(a), below = BIMManager.Instance.GetNearestLevelBelow(a) })
                .DistinctUntilChanged()
                .Subscribe(a => {
                    SetPosByLevel(a.above, a.below, false);
                }));
            // Desktop hover: each frame casts the pointer ray up to 1000 units against the
            // GridLineKB layer only.
            Subs.Add(Observable.EveryUpdate()
                .Select(_ => User.LocalInstance.KBToolManager.Pointer.GetRay())
                .Select(a => {
                    RaycastHit hit = new RaycastHit();
                    RaycastWrapper.Raycast(a, out  hit, 1000, LayerMask.GetMask("GridLineKB"));
                    return hit;
                })
                .Subscribe(a => {
                    // The tag shows only when the pointer is off the UI canvas, the user is not
                    // typing, and the hit object is a registered marker; a hit on a line object on
                    // the same layer falls through to the else branch and hides the tag.
                    if (!User.LocalInstance.KBToolManager.Pointer.IsOnCanvas(true, true)&&!DesktopUser.Instance.Texting 
                        && a.collider!=null && IntersectionColliders.ContainsKey(a.collider.gameObject))
                    {
                        var levELSet = IntersectionColliders[a.collider.gameObject];
                        // Label example: gridlines named A and 3 crossing on level L2 give "A-3 :
                        // L2", placed at the marker with the desktop camera.
                        GridLineIntersectionTagController.Toggle(levELSet.Value[0].GivenName+"-"+levELSet.Value[1].GivenName+" : "+levELSet.Key.GivenName
                        , a.collider.gameObject.transform.position, true, true, DesktopCameraController.Instance.Cam);
                    }
                    else
                    {
                        GridLineIntersectionTagController.Toggle("", Vector3.zero, false, true, null);
                    }
                    
                    
                }));
            // XR hover, run only when an XR device is present.
            Subs.Add(Observable.EveryUpdate()
                .Where(_ => User.LocalInstance!=null &&  XRDeviceManager.HasXR())
                .Subscribe(_ => {
                    PointerManager user = User.LocalInstance.XRToolManager.Pointer;
                    if (user.enabled)
                    {
                        RaycastHit guiHit;
                        user.GetRaycastHit(out guiHit, false, false);
                        RaycastHit cullHit;
                        var dis = Mathf.Infinity;
                        Collider collider = null;
                        // Direct hit on a marker: keeps its collider and distance, and the
                        // distance stays Infinity when nothing is hit.
                        var cullEnabled = RaycastWrapper.Raycast(user.GetRay(), out cullHit, 1000, LayerMask.GetMask("GridLineXR"));
                        if (cullEnabled)
                        {
                            collider = cullHit.collider;
                            dis = cullHit.distance;
                        }
                        if (guiHit.collider != null)
                        {
                            // The second ray starts at the pointer's own hit point and continues
                            // along the eye-to-point direction to find a marker behind that
                            // surface. Its collider replaces the direct one only if the pointer's
                            // hit point is nearer the eye: with a direct marker at 6 units and the
                            // pointer's hit at 2, the marker behind wins, but a direct marker at
                            // 1.5 is kept.
                            if (!user.IsOnCanvas(true, true)&& RaycastWrapper.Raycast(new Ray(guiHit.point, guiHit.point - User.LocalInstance.XRRig.Eye.position), out cullHit, 1000, LayerMask.GetMask("GridLineXR")))
                            {
                                if ((guiHit.point - User.LocalInstance.XRRig.Eye.position).magnitude < dis)
                                {
                                    collider = cullHit.collider;
                                }
                            }
                        }
                        if (!user.IsOnCanvas(true,true)  && collider != null)
                        {
                            // Reads the crossing gridlines and the level for the chosen marker to
                            // label the XR tag.
                            var levELSet = IntersectionColliders[collider.gameObject];
                            GridLineIntersectionTagController.Toggle(levELSet.Value[0].GivenName + "-" + levELSet.Value[1].GivenName + " : " + levELSet.Key.GivenName
                                , collider.gameObject.transform.position, true, false, User.LocalInstance.XRCam);
                        }

                        else
                        {
                            GridLineIntersectionTagController.Toggle("", Vector3.zero, false, false, null);
                        }
                    }
                    else
                    {
                        GridLineIntersectionTagController.Toggle("", Vector3.zero, false, false, null);
                    }

                }));
        }

        /// <summary>
        /// Disposing stops the per-frame streams, and clearing the list lets the next OnEnable
        /// start empty; without this, every re-enable would add another copy of each stream.
        /// </summary>
        private void OnDisable() {
            foreach (var i in Subs) {
                i.Dispose();
            }
            Subs.Clear();
        }
        void Start()
        {

            // These flag subscriptions are not put in Subs, so they stay active across enable and
            // disable.
            ReactiveStruct.GetGlobalDict("KBUI").GetValueAsObservable<bool>("ShowGrid").Subscribe((a) =>
            {
                kbgos.SetActive(a);
            });
            ReactiveStruct.GetGlobalDict("VRUI").GetValueAsObservable<bool>("ShowGrid").Subscribe((a) =>
            {
                vrgos.SetActive(a);
            });
            // Two passes build identical sets: pass 0 fills Up and UpIntersection, and pass 1
            // fills Low and LowIntersection, so the two can sit on different levels at the same
            // time.
            for (int j = 0; j<2 ;j++)
            {


                foreach (var i in BIMManager.Instance.GridLines)
                {
                    // Desktop copy under kbgos; its endpoints use elevation 0 in source space
                    // until SetPosByLevel lifts them.
                    var gos1 = Instantiate(GridLinePrefab, Vector3.zero, Quaternion.identity, kbgos.transform);
                    gos1.GetComponent<LineRenderer>().positionCount = 2;
                    gos1.GetComponent<LineRenderer>().SetPositions(
                        new Vector3[] {
                    BIMManager.Instance.SourceToUnityPoint(new Vector3((float)i.PointA_x, 0, (float)i.PointA_z)),
                    BIMManager.Instance.SourceToUnityPoint(new Vector3((float)i.PointB_x, 0, (float)i.PointB_z))
                        }
                        );
                    gos1.layer = LayerMask.NameToLayer("GridLineKB");
                    // Child 0 and child 1 hold the labels at end A and end B, each set to the
                    // gridline's name.
                    gos1.transform.GetChild(0).GetComponentInChildren<GridLineIntersectionTagController>().SetUp(i.GivenName,
                        BIMManager.Instance.SourceToUnityPoint(new Vector3((float)i.PointA_x, 0, (float)i.PointA_z)), true, true, DesktopCameraController.Instance.Cam);
                    gos1.transform.GetChild(1).GetComponentInChildren<GridLineIntersectionTagController>().SetUp(i.GivenName, 
                        BIMManager.Instance.SourceToUnityPoint(new Vector3((float)i.PointB_x, 0, (float)i.PointB_z)), true, true, DesktopCameraController.Instance.Cam);
                    gos1.transform.GetChild(0).gameObject.layer = LayerMask.NameToLayer("GridLineKB");
                    gos1.transform.GetChild(1).gameObject.layer = LayerMask.NameToLayer("GridLineKB");

                    // XR copy with the same endpoints, placed under vrgos, layered for the XR ray
                    // and labelled for the XR camera.
                    var gos2 = Instantiate(GridLinePrefab, Vector3.zero, Quaternion.identity, vrgos.transform);
                    gos2.GetComponent<LineRenderer>().positionCount = 2;
                    gos2.GetComponent<LineRenderer>().SetPositions(
                        new Vector3[] {
                    BIMManager.Instance.SourceToUnityPoint(new Vector3((float)i.PointA_x, 0, (float)i.PointA_z)),
                    BIMManager.Instance.SourceToUnityPoint(new Vector3((float)i.PointB_x, 0, (float)i.PointB_z))
                        }
                        );
                    gos2.layer = LayerMask.NameToLayer("GridLineXR");
                    gos2.transform.GetChild(0).GetComponentInChildren<GridLineIntersectionTagController>().SetUp(i.GivenName,
                        BIMManager.Instance.SourceToUnityPoint(new Vector3((float)i.PointA_x, 0, (float)i.PointA_z)), true, true, User.LocalInstance.XRCam);
                    gos2.transform.GetChild(1).GetComponentInChildren<GridLineIntersectionTagController>().SetUp(i.GivenName,
                        BIMManager.Instance.SourceToUnityPoint(new Vector3((float)i.PointB_x, 0, (float)i.PointB_z)), true, true, User.LocalInstance.XRCam);
                    gos2.transform.GetChild(0).gameObject.layer = LayerMask.NameToLayer("GridLineXR");
                    gos2.transform.GetChild(1).gameObject.layer = LayerMask.NameToLayer("GridLineXR");

                    // Stored as [desktop, XR], the order that every iskb ? 0 : 1 lookup relies on.
                    if (j ==0)
                    {
                        Up[i] = new GameObject[] { gos1, gos2 };
                    }
                    else
                    {
                        Low[i] = new GameObject[] { gos1, gos2 };
                    }
                }

                // Each intersection entry gives a source-space point as its Key and the two
                // crossing gridlines as its Value.
                foreach (var i in BIMManager.Instance.Intersections)
                {
                    var gos1 = Instantiate(IntersectionPrefab, BIMManager.Instance.SourceToUnityPoint(i.Key), Quaternion.identity);
                    gos1.layer = LayerMask.NameToLayer("GridLineKB");
                    var gos2 = Instantiate(IntersectionPrefab, BIMManager.Instance.SourceToUnityPoint(i.Key), Quaternion.identity);
                    gos2.layer = LayerMask.NameToLayer("GridLineXR");
                    // Passing true keeps the world position computed at Instantiate.
                    gos1.transform.SetParent(kbgos.transform, true);
                    gos2.transform.SetParent(vrgos.transform, true);

                    // Both copies start with a default Level; SetPosByLevel replaces it with the
                    // level the marker is moved to, and the hover tag text reads that level.
                    IntersectionColliders[gos1] = new KeyValuePair<Level, GridLine[]>(new Level(), new GridLine[] { i.Value.Key, i.Value.Value });
                    IntersectionColliders[gos2] = new KeyValuePair<Level, GridLine[]>(new Level(), new GridLine[] { i.Value.Key, i.Value.Value });
                    if (j ==0)
                    {
                        UpIntersection.Add(new GameObject[] { gos1,gos2 });
                    }
                    else
                    {
                        LowIntersection.Add(new GameObject[] { gos1,gos2 });
                    }
                }

            }
        }

        void OnCameraMoved(Vector3 pos, bool iskb) {
            bool showGrid = ReactiveStruct.GetGlobalValue<bool>(iskb?"KBUI":"VRUI", "ShowGrid");
        }

        void SetPosByLevel(Level up, Level down, bool iskb) {
            // Visibility comes first: a Level whose GivenName is null hides every line and marker
            // of that set in the chosen view only, and leaves the other view's copies as they are.
            foreach (var i in Up) {
                i.Value[iskb?0:1].SetActive(up.GivenName != null);
            }
            foreach (var i in UpIntersection) {
                i[iskb ? 0 : 1].SetActive(up.GivenName != null);
            }
            foreach (var i in Low)
            {
                i.Value[iskb ? 0 : 1].SetActive(down.GivenName != null);
            }
            foreach (var i in LowIntersection)
            {
                i[iskb ? 0 : 1].SetActive(down.GivenName != null);
            }

            if (up.GivenName != null) {
                foreach (var i in Up) {
                    // x and z come from the desktop copy (index 0); this holds for both views
                    // because both copies got the same endpoints in Start, and only Y is changed
                    // here.
                    var val = i.Value[0].GetComponent<LineRenderer>().GetPosition(0);
                    var val2= i.Value[0].GetComponent<LineRenderer>().GetPosition(1);
                    // Example: if the elevation converts to 3, endpoints (1,0,5) and (9,0,5)
                    // become (1,3,5) and (9,3,5).
                    var pos =new Vector3[] { new Vector3(val.x, BIMManager.Instance.SourceElevationToUnitySpace((float)up.Elevation), val.z),
                        new Vector3(val2.x, BIMManager.Instance.SourceElevationToUnitySpace((float)up.Elevation), val2.z) };
                    i.Value[iskb ? 0 : 1].GetComponent<LineRenderer>().SetPositions(pos);
                    i.Value[iskb ? 0 : 1].GetComponent<LineRenderer>().SetPositions(pos);
                    // The upper set, lines and both end labels, is drawn red at 0.9 alpha.
                    i.Value[iskb ? 0 : 1].GetComponent<LineRenderer>().endColor = new Color(1f,0.1f,0.1f,0.9f);
                    i.Value[iskb ? 0 : 1].GetComponent<LineRenderer>().startColor =  new Color(1f,0.1f,0.1f,0.9f);
                    i.Value[iskb ? 0 : 1].transform.GetChild(0).GetComponentInChildren<TextMeshPro>().color = new Color(1f,0.1f,0.1f,0.9f);
                    i.Value[iskb ? 0 : 1].transform.GetChild(1).GetComponentInChildren<TextMeshPro>().color = new Color(1f,0.1f,0.1f,0.9f);
                }
                foreach (var i in UpIntersection) {
                    
                    // Markers keep their x and z and take the level's height.
                    i[iskb ? 0 : 1].transform.position =
                       new Vector3(i[iskb ? 0 : 1].transform.position.x, BIMManager.Instance.SourceElevationToUnitySpace((float)up.Elevation), i[iskb ? 0 : 1].transform.position.z);
                    // Rewriting the entry makes the hover tag name this level.
                    IntersectionColliders[i[iskb ? 0 : 1]] = new KeyValuePair<Level, GridLine[]>(up, IntersectionColliders[i[iskb ? 0 : 1]].Value);
                }
            }
            // Same steps for the lower set, using the level below and green.
            if (down.GivenName != null)
            {
                foreach (var i in Low)
                {
                    var val = i.Value[0].GetComponent<LineRenderer>().GetPosition(0);
                    var val2 = i.Value[0].GetComponent<LineRenderer>().GetPosition(1);
                    var pos = new Vector3[] { new Vector3(val.x, BIMManager.Instance.SourceElevationToUnitySpace((float)down.Elevation), val.z),
                        new Vector3(val2.x, BIMManager.Instance.SourceElevationToUnitySpace((float)down.Elevation), val2.z) };
                    i.Value[iskb ? 0 : 1].GetComponent<LineRenderer>().SetPositions(pos);
                    i.Value[iskb ? 0 : 1].GetComponent<LineRenderer>().SetPositions(pos);
                    i.Value[iskb ? 0 : 1].GetComponent<LineRenderer>().endColor = new Color(0.1f,1f,0.1f,0.9f);
                    i.Value[iskb ? 0 : 1].GetComponent<LineRenderer>().startColor =  new Color(0.1f,1f,0.1f,0.9f);
                    i.Value[iskb ? 0 : 1].transform.GetChild(0).GetComponentInChildren<TextMeshPro>().color = new Color(0.1f,1f,0.1f,0.9f);
                    i.Value[iskb ? 0 : 1].transform.GetChild(1).GetComponentInChildren<TextMeshPro>().color = new Color(0.1f,1f,0.1f,0.9f);
                }
                foreach (var i in LowIntersection)
                {

                    i[iskb ? 0 : 1].transform.position =
                       new Vector3(i[iskb ? 0 : 1].transform.position.x, BIMManager.Instance.SourceElevationToUnitySpace((float)down.Elevation), i[iskb ? 0 : 1].transform.position.z);
                    IntersectionColliders[i[iskb ? 0 : 1]] = new KeyValuePair<Level, GridLine[]>(down, IntersectionColliders[i[iskb ? 0 : 1]].Value);
                }
            }
        }

        /// <summary>
        /// Colours both ends of the chosen view's copy for every gridline stored for this level in
        /// LevelGroupObject.
        /// </summary>
        void SetColorByLevel(Color color, Level level, bool iskb) {
            foreach (var i in LevelGroupObject[level]) {
                i.Value[iskb?0:1].GetComponent<LineRenderer>().endColor = color;
                i.Value[iskb ? 0 : 1].GetComponent<LineRenderer>().startColor = color;
            }
        }

        /// <summary>
        /// Shows or hides the chosen view's copy of every marker stored for this level.
        /// </summary>
        void SetCollidersActive(bool active, Level level, bool iskb) {
            foreach (var i in LevelIntersectionMap[level]) {
                i[iskb ? 0 : 1].SetActive(active);
            }
        }

        void SetColliderSize(Vector3 pos, Level level, bool iskb) {
            foreach (var i in LevelIntersectionMap[level]) {
                // Scale is a tenth of the distance to pos, clamped to 0.1..1: at 5 units it is
                // 0.5, at 0.5 it is clamped up to 0.1, and at 30 it is clamped down to 1.
                i[iskb ? 0 : 1].transform.localScale = Vector3.one * Mathf.Clamp((i[iskb ? 0 : 1].transform.position - pos).magnitude / 10, 0.1f, 1);
            }
        }
    }
}
