/*
 * Drives a multi-wall stereo projection rig. At Awake, CaveCameraController picks the active wall
 * rigs and sizes each wall's pixel slot from the summed desktop width. Every Update it turns the
 * "Cave" global settings into a normalized viewer offset and pushes it to each
 * SingleCaveCameraController. Every FixedUpdate each wall rebuilds its eye projections, then
 * either drives its cameras directly or renders into textures shown on a quad. The mouse and
 * world-point helpers map between desktop pixels, where each slot is split into left-eye and
 * right-eye halves, and the wall cameras; the rig also follows the local user's KBCam pose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using WelmeTor.UnityApp.Cave;
using WelmeTor.Viewer;

namespace WelmeTor.UnityApp
{
    public class CaveCameraController : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake; a later instance that finds it non-null destroys its own
        /// component and returns before touching any state.
        /// </summary>
        public static CaveCameraController CaveCams;

        /// <summary>
        /// Viewer position relative to the front wall in half-wall units, rewritten every Update: x
        /// and y are clamped to [-1, 1] and z to [-10, 0.9].
        /// </summary>
        public Vector3 NormalizedOffset;

        public float Separation;
        public float HalfWallSize;

        public bool UseRenderTexture;
        public bool UseOneDisplay;
        /// <summary>
        /// Pixel width of one wall slot on the desktop, holding both eye halves unless NativeStereo
        /// is on; Awake sets it to the total screen width divided by the number of active walls.
        /// </summary>
        public int SingleWidth;
        public int SingleHeight;

        public bool NativeStereo;

        /// <summary>
        /// ScreenType value of the first active wall; subtracting it from a wall's ScreenType gives
        /// that wall's slot index. Awake raises it to 1 when the left wall is off.
        /// </summary>
        public int MinScreenId;

        public Camera leftUICam;
        public Camera rightUICam;

        private VRCDefaultCaveAdapter caveAdapter;

        /// <summary>
        /// Active wall rigs in child order, filled in Awake; its length sets the slot count, the
        /// last-slot checks and the mouse wrapper setup.
        /// </summary>
        public SingleCaveCameraController[] Cams;

        /// <summary>
        /// Folds a desktop mouse x onto the eye half that GetCamera renders from: the left half of
        /// its slot, or the right half for the last slot. With SingleWidth 3840 and three walls, x
        /// 6000 is in slot 1 and becomes 6000 % 1920 + 3840 = 4080, while x 8000 is in slot 2 and
        /// becomes 320 + 7680 + 1920 = 9920. The slot is clamped to 0..2, y is kept and z becomes
        /// 0.
        /// </summary>
        public Vector3 GetCalibratedMousePoint(Vector3 mousePos)
        {
            var screenId = Mathf.Clamp(Mathf.FloorToInt(mousePos.x / SingleWidth), 0, 2);
            if (NativeStereo)
                return mousePos;
            float offsetX = 0;

            if (screenId == Cams.Length - 1)
            {
                offsetX = SingleWidth / 2;
            }

            return new Vector3(mousePos.x % (SingleWidth / 2) + screenId * SingleWidth + offsetX, mousePos.y);
        }

        /// <summary>
        /// Maps mouse x to a slot and adds MinScreenId so it can be compared with ScreenType.
        /// Returns the Right camera for the last slot (unless NativeStereo) and Left otherwise,
        /// matching GetCalibratedMousePoint, and falls back to the local user's KBCam when no wall
        /// matches.
        /// </summary>
        public Camera GetCamera(Vector3 mousePos)
        {
            var screenId = Mathf.Clamp(Mathf.FloorToInt(mousePos.x / SingleWidth), 0, 2) + MinScreenId;

			foreach (var cam in Cams)
			{
				if ((int)cam.ScreenType != screenId) continue;
				if ((int)cam.ScreenType - MinScreenId == Cams.Length - 1 && !NativeStereo)
				{
					return cam.Right;
				}
				else
				{
					return cam.Left;
				}
			}

            return User.LocalInstance.KBCam;
        }

		/// <summary>
		/// Makes the same eye choice as the mouse overload but matches by wall type, with the same
		/// KBCam fallback.
		/// </summary>
		public Camera GetCamera(CaveScreenType type)
		{
			foreach (var cam in Cams)
			{
				if (cam.ScreenType != type) continue;
				if ((int)cam.ScreenType - MinScreenId == Cams.Length - 1 && !NativeStereo)
				{
					return cam.Right;
				}
				else
				{
					return cam.Left;
				}
			}
			return User.LocalInstance.KBCam;
		}

		/// <summary>
		/// Returns the first active rig of this type, or null when Awake filtered that wall out.
		/// </summary>
		public SingleCaveCameraController GetCameraController(CaveScreenType type)
		{
			foreach (var cam in Cams)
			{
				if (cam.ScreenType != type) continue;
				return cam;
			}
			return null;
		}


		/// <summary>
		/// Picks the camera from the raw mouse position but converts the calibrated point, so the
		/// pixel lands inside that camera's eye half.
		/// </summary>
		public Vector3 GetScreenToWorldPos(Vector3 mousePos)
        {
            var cam = GetCamera(mousePos);

            return cam.ScreenToWorldPoint(GetCalibratedMousePoint(mousePos));
        }

        public Camera GetCameraFromWorldPoint(Vector3 worldPos)
        {
            if (GetCameraControllerFromWorldPoint(worldPos) == null)
                return null;
            return GetCameraControllerFromWorldPoint(worldPos).Left;
        }

        /// <summary>
        /// Projects the point with each wall's Left camera and subtracts that wall's slot offset
        /// from x. The first wall wins where the point lies inside the slot (the full width under
        /// NativeStereo, otherwise the left-eye half) and not behind the camera. Example:
        /// SingleWidth 3840, slot 1, screen x 5000 gives xPos 1160, which is inside the 1920-pixel
        /// half.
        /// </summary>
        public SingleCaveCameraController GetCameraControllerFromWorldPoint(Vector3 worldPos)
        {
            foreach (var cam in Cams)
            {
                var screenPos = cam.Left.WorldToScreenPoint(worldPos);
                var xPos = screenPos.x - SingleWidth * ((int)cam.ScreenType - MinScreenId);
                if (NativeStereo && xPos < SingleWidth && xPos > 0 && screenPos.z >= 0)
                {
                    return cam;
                }
                if (xPos < SingleWidth / 2 && xPos > 0 && screenPos.z >= 0)
                {
                    return cam;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false only when the selected camera is null; the ray also passes through the
        /// calibrated point and is drawn for 0.1 seconds as a debug line.
        /// </summary>
        public bool TryGetPointingRay(Vector3 mousePos, out Ray ray)
        {
            ray = new Ray();
            var cam = GetCamera(mousePos);
            if (cam == null)
                return false;
            ray = cam.ScreenPointToRay(GetCalibratedMousePoint(mousePos));
            Debug.DrawRay(ray.origin, ray.direction * 100, Color.red, 0.1f);
            return true;
        }

        private void Awake()
        {
            print("cave controller awakens");
            if (CaveCams != null)
            {
                Debug.LogWarning("Duplicated CaveCam found");
                DestroyImmediate(this);
                return;
            }

            // The adapter is fetched before HandleCaveStart and before any of its LeftWall,
            // RightWall and NativeStereo values are read below.
            caveAdapter = GetComponentInParent<VRCDefaultCaveAdapter>();
            CaveCams = this;
            caveAdapter.HandleCaveStart();

            var dict = ReactiveStruct.GetGlobalDict("Cave");

            // A change to any key present in the Cave dictionary at this point makes the adapter
            // reload its settings; the subscription ends with this component.
            dict.createSubscriptionContext().AddTo(this).SubscribeMultiple(dict.ToList().Select(x => x.Key).ToList(), () =>
            {
                caveAdapter.UpdateCaveSettingFromReact();
            });

            // With separate outputs, every connected display is activated so each wall camera can
            // target its own display.
            if (!UseOneDisplay)
            {
                foreach (var display in Display.displays)
                {
                    display.Activate();
                }
            }

            var camsFromChild = GetComponentsInChildren<SingleCaveCameraController>(true);

            var filteredCam = new List<SingleCaveCameraController>();

            // Front is always kept. Left and Right are kept and activated only when the adapter
            // enables them, and are otherwise deactivated, so disabled walls neither render nor
            // receive offsets in Update.
            foreach (var cam in camsFromChild)
            {
                if (cam.ScreenType == CaveScreenType.Front)
                {
                    filteredCam.Add(cam);
                }
                if (cam.ScreenType == CaveScreenType.Left)
                {
                    if (caveAdapter.LeftWall)
                    {
                        cam.gameObject.SetActive(true);
                        filteredCam.Add(cam);
                    }
                    else
                    {
                        cam.gameObject.SetActive(false);
                    }
                }
                if (cam.ScreenType == CaveScreenType.Right)
                {
                    if (caveAdapter.RightWall)
                    {
                        cam.gameObject.SetActive(true);
                        filteredCam.Add(cam);
                    }
                    else
                    {
                        cam.gameObject.SetActive(false);
                    }
                }
            }

            Cams = filteredCam.ToArray();

            // Without a left wall the front takes slot 0, so slot indices count from ScreenType 1.
            if (!caveAdapter.LeftWall)
            {
                MinScreenId = 1;
            }

            int screenWidth = Screen.width;
            int screenHeight = Screen.height;

            screenWidth = 0;
            screenHeight = 0;
            // Sums monitor widths and keeps the tallest height. For example, three 3840x1080
            // outputs give 11520x1080 and, with three walls, a SingleWidth of 3840.
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                screenWidth += screen.Bounds.Width;
                screenHeight = Mathf.Max(screen.Bounds.Height, screenHeight);
            }

            SingleWidth = screenWidth / Cams.Length;
            Debug.Log(SingleWidth);
            SingleHeight = screenHeight;

            NativeStereo = caveAdapter.NativeStereo;

            // Under native stereo the mouse wrapper is switched off; otherwise it receives the
            // wall count and the eye-half width.
            if (NativeStereo)
            {
                GetComponent<MouseWrapperScript>().enabled = false;
            }
            else
            {
                GetComponent<MouseWrapperScript>().Setup(Cams.Length, SingleWidth / 2);
            }

            {
                // Either the eye cameras draw straight to the screen, or they are hidden and the
                // ObserverCamera shows the render-texture quad; texture setup depends on
                // SingleWidth and SingleHeight computed above.
                foreach (var cam in Cams)
                {
                    cam.Left.gameObject.SetActive(!UseRenderTexture);
                    cam.Right.gameObject.SetActive(!UseRenderTexture);
                    cam.ObserverCamera.gameObject.SetActive(UseRenderTexture);
                    if (UseRenderTexture)
                    {
                        cam.SetupRenderTextureCamera(UseOneDisplay, Cams.Length, SingleWidth, SingleHeight);
                    }

                    if (NativeStereo)
                    {
                        cam.NativeStereo = true;
                    }
                }

                // The shared texture read here exists only because the loop above created it.
                if (UseRenderTexture && UseOneDisplay)
                {
                    Screen.SetResolution(SingleCaveCameraController.ChainedRenderTexture.width, SingleCaveCameraController.ChainedRenderTexture.height, false, 30);
                }
            }

            Screen.SetResolution(screenWidth, screenHeight, true);
        }

        /// <summary>
        /// Tells the adapter the rig has closed, pairing with the HandleCaveStart call in Awake.
        /// </summary>
        private void OnDisable()
        {
            print("cave controller Disabled");
            caveAdapter.HandleCaveClosed();
        }

        /// <summary>
        /// Pose copied from the local user's KBCam in Update and applied to this rig.
        /// </summary>
        private Vector3 _targetPos;
        private Quaternion _targetRot;
        private float _updateCount;

        public Canvas UIHolder;

        private void Start()
        {
            print("cave controller Start");
            _targetPos = transform.position;
            _targetRot = transform.rotation;
            Time.timeScale = 1;
            if (!NativeStereo)
                Application.targetFrameRate = 30;

            // On each frame where doors exist and AutoHideDoor is on, this casts along the front
            // camera's view and runs the hit through RaycastAgainsDoors with a distance predicate.
            // The previous and current results then go to UpdateHiddenDoors. Pairwise emits
            // nothing until two frames have passed the filter.
            Observable.EveryUpdate().Where(_ => !BIMManager.Instance._noDoors.Value && ReactiveStruct.GetGlobalValue<bool>("Settings", "AutoHideDoor"))
            .Select(_ =>
            {
                RaycastHit hit;
                RaycastWrapper.Raycast(new Ray(GetCamera(CaveScreenType.Front).transform.position, GetCamera(CaveScreenType.Front).transform.forward), out hit, 100, LayerMask.GetMask(new string[] { "Inspection", "WalkableUGC", "Doors", "UI" }));
                return hit;
            }).Select((a) =>
            {
                RaycastHit doorHit;
                return RaycastWrapper.RaycastAgainsDoors(a, GetCamera(CaveScreenType.Front).transform.forward, out doorHit, LayerMask.GetMask(new string[] { "Inspection", "WalkableUGC", "Doors", "UI" }), (hit) =>
                {
                    int groupId;
                    List<GameObject> list;
                    // The predicate measures from the front camera to the centre of the hit
                    // object's group. It falls back to the hit point when the group can't be
                    // resolved or no member gave a centre, and it is true within 1 unit beyond the
                    // front WallDistance.
                    if (SceneBuilderManager.Instance.Scene.TryGetGroupId(hit, out groupId) &&
                        SceneBuilderManager.Instance.Scene.TryGetGameObjects(groupId, out list))
                    {
                        Vector3 center = Vector3.zero;
                        int count = 0;
                        // Each object adds its position plus its mesh's local bounds centre; an
                        // object that throws, such as one with no MeshFilter, is logged and left
                        // out of the average.
                        foreach (var go in list)
                        {
                            try
                            {
                                var trans = go.transform.position;
                                var goMesh = go.GetComponent<MeshFilter>().sharedMesh;
                                center += trans + goMesh.bounds.center;
                                count++;
                            }
                            catch (Exception e)
                            {
                                Debug.LogError($"[CaveController] Error. {e}");
                            }
                        }

                        if (count != 0)
                        {
                            center /= count;
                            return (center - GetCamera(CaveScreenType.Front).transform.position).magnitude < 1 + GetCameraController(CaveScreenType.Front).WallDistance;
                        }
                    }
                    return (hit.point - GetCamera(CaveScreenType.Front).transform.position).magnitude < 1 + GetCameraController(CaveScreenType.Front).WallDistance;
                });
            }).Pairwise().Subscribe((a) =>
            {
                BIMManager.Instance.UpdateHiddenDoors(a.Previous, a.Current);
            }).AddTo(this);
        }


        /// <summary>
        /// Runs every FixedUpdate. Each wall rebuilds its projection from the latest offsets, then
        /// either renders into its texture or configures its eye cameras for Unity's normal
        /// rendering.
        /// </summary>
        public void RPCRender(Vector3 position, Quaternion rotation)
        {
            foreach (var cam in Cams)
            {
                if (UseRenderTexture)
                {
                    cam.RenderToTexture(UseOneDisplay, Cams.Length, SingleWidth, SingleHeight);
                }
                else
                {
                    cam.RPCRender(UseOneDisplay, Cams.Length, SingleWidth, SingleHeight);
                }
            }

            _updateCount++;
        }

        private void FixedUpdate()
        {
            RPCRender(_targetPos, _targetRot);
        }

        private void Update()
        {
            // Settings are re-read every frame, so wall size, separation and viewer position
            // follow live changes.
            Separation = ReactiveStruct.GetGlobalValue<float>("Cave", "Separation");

            // Wall width is clamped to 1..5, halved and rounded to 0.01: 3.333 becomes 1.67.
            HalfWallSize = Mathf.Clamp(ReactiveStruct.GetGlobalValue<float>("Cave", "WallWidth"), 1, 5) / 2;
            HalfWallSize = Mathf.Round(HalfWallSize * 100) / 100;

            // Half the wall's height, from its half width and the slot's pixel aspect:
            // HalfWallSize 1.6 with a 1920x1080 slot gives 0.9.
            float realScreenHalfHeight = HalfWallSize * 1 * SingleHeight / SingleWidth;

            // Eye height above the screen centre, in half-heights: UserHeight 1.7 and
            // DistanceAboveFloor 0.5 with a half-height of 0.9 give (1.7 - 0.1 - 0.5 - 0.9) / 0.9
            // ≈ 0.22.
            float offsetY = (ReactiveStruct.GetGlobalValue<float>("Cave", "UserHeight") - 0.1f - ReactiveStruct.GetGlobalValue<float>("Cave", "DistanceAboveFloor") - realScreenHalfHeight) / realScreenHalfHeight;

            // z measures how far the viewer stands ahead of the centred distance (HalfWallSize),
            // in half-wall units. HalfWallSize 1.5 and DistanceToWall 1.2 give z = 0.3 / 1.5 =
            // 0.2, which UpdateOffset turns back into a wall distance of 1.2.
            NormalizedOffset = new Vector3(ReactiveStruct.GetGlobalValue<float>("Cave", "OffsetX") / HalfWallSize, offsetY, (HalfWallSize - Mathf.Round(Mathf.Clamp(ReactiveStruct.GetGlobalValue<float>("Cave", "DistanceToWall"), 0.5f, 5) * 100) / 100) / HalfWallSize);
            NormalizedOffset = new Vector3(Mathf.Clamp(NormalizedOffset.x, -1, 1), Mathf.Clamp(NormalizedOffset.y, -1, 1),Mathf.Clamp(NormalizedOffset.z, -10, 0.9f));
            // This call skips inactive children, so only enabled walls are updated.
            foreach (var cam in GetComponentsInChildren<SingleCaveCameraController>())
            {
                cam.Separation = Separation;
                cam.ScreenHalfWidth = HalfWallSize;
                cam.UpdateOffset(NormalizedOffset);
            }

            if (UIHolder != null)
            {
                var distanceToFloor = GetCameraController(CaveScreenType.Front).WallDistance;
                UIHolder.GetComponent<RectTransform>().sizeDelta = new Vector2(SingleWidth, SingleHeight);

                // conversionRate is pixels per unit at distance 1 from the front camera. Scaling
                // by WallDistance / conversionRate makes SingleHeight pixels span the visible
                // height at the wall, 2 · WallDistance · tan(fov/2). The canvas sits at that
                // distance, shifted against the viewer offset so it stays fixed on the wall.
                var conversionRate = (SingleHeight / 2 / Mathf.Tan(Mathf.Deg2Rad * GetCamera(CaveScreenType.Front).fieldOfView / 2));
                var distanceToFloorInWallDistanceMetters = 2 * distanceToFloor * Mathf.Tan(Mathf.Deg2Rad * GetCamera(CaveScreenType.Front).fieldOfView / 2);

                UIHolder.transform.localPosition = new Vector3(-NormalizedOffset.x * HalfWallSize, -NormalizedOffset.y * distanceToFloorInWallDistanceMetters / 2, distanceToFloor);
                UIHolder.transform.localScale = new Vector3(distanceToFloor / conversionRate, distanceToFloor / conversionRate, 1);
            }

            // Without a local user the rig keeps its last pose.
            if (User.LocalInstance != null)
            {
                _targetPos = User.LocalInstance.KBCam.transform.position;
                _targetRot = User.LocalInstance.KBCam.transform.rotation;
            }

            transform.position = _targetPos;
            transform.rotation = _targetRot;
        }

    }

    /// <summary>
    /// Per-wall rig with left and right eye cameras. It converts the shared viewer offset into this
    /// wall's frame and rebuilds each eye's off-axis projection on every render.
    /// </summary>
    public class SingleCaveCameraController : MonoBehaviour
    {
        public CaveScreenType ScreenType;
        public Camera Left;
        public Camera Right;

        /// <summary>
        /// Eye separation; the parent overwrites it every Update, and the native-stereo setup
        /// zeroes it after handing it to the camera.
        /// </summary>
        public float Separation = 0.022f;

        public float ScreenHalfWidth = 2;
        /// <summary>
        /// Viewer distance to this wall, recomputed by UpdateOffset and used for the field of view
        /// and stereo convergence.
        /// </summary>
        public float WallDistance = 2;

        public bool NativeStereo;

        private float horizontalObliqueness = 0;
        private float verticalObliqueness = 0;

        private Vector3 offset;

        /// <summary>
        /// The wall distance of a centred viewer, which equals the half width.
        /// </summary>
        private float originalWallDistance
        {
            get
            {
                return ScreenHalfWidth;
            }
        }

        public Camera RenderTextureCamera;
        public Camera ObserverCamera;
        public GameObject Quad;
        private Material _targetMaterial;

        /// <summary>
        /// Yaw beyond 90 degrees between this side wall and the front, in 0..90; SetupCamera sets
        /// it and UpdateOffset reads it, so it stays 0 until the first render.
        /// </summary>
        public float Rotation = 0;

        [SerializeField]
        private RenderTexture _targetTexture;

        public Camera LeftUICam;
        public Camera RightUICam;

        public bool Use3DUI;

        private string renderInfo;


        /// <summary>
        /// The material is also fetched in SetupRenderTextureCamera, which the parent's Awake can
        /// call before this Start runs.
        /// </summary>
        private void Start()
        {
            if (_targetMaterial == null)
            {
                _targetMaterial = Quad.GetComponent<MeshRenderer>().material;
            }
        }

        /// <summary>
        /// Rebuilds one camera's projection for this wall and eye. It orients the wall, sizes the
        /// viewport, sets a field of view that spans the wall from WallDistance, then shifts the
        /// frustum off-axis by the viewer offset and by half the eye separation. It runs on every
        /// render, so setting changes apply on the next frame.
        /// </summary>
        private void SetupCamera(Camera cam, bool leftEye, bool useSingleTexture = false, int screenAmount = 1, int screenWitdh = 1920, int screenHeight = 1080)
        {
            int sign = 1;

            switch (ScreenType)
            {
                case CaveScreenType.Front:
                    this.transform.localEulerAngles = Vector3.zero;
                    // A flip setting negates the eye offset and its projection shift, swapping
                    // which eye sits on which side.
                    sign = ReactiveStruct.GetGlobalValue<bool>("Cave", "FlipFront") ? -1 : 1;
                    break;
                case CaveScreenType.Left:
                    // LeftAngle 120 gives Rotation 30 and a yaw of -60; the right wall mirrors
                    // this with 90 - Rotation.
                    Rotation = Mathf.Clamp(ReactiveStruct.GetGlobalValue<float>("Cave", "LeftAngle"), 90, 180) - 90;

                    this.transform.localEulerAngles = Vector3.up * (-90 + Rotation);
                    sign = ReactiveStruct.GetGlobalValue<bool>("Cave", "FlipLeft") ? -1 : 1;
                    break;
                case CaveScreenType.Right:
                    Rotation = Mathf.Clamp(ReactiveStruct.GetGlobalValue<float>("Cave", "RightAngle"), 90, 180) - 90;

                    this.transform.localEulerAngles = Vector3.up * (90 - Rotation);
                    sign = ReactiveStruct.GetGlobalValue<bool>("Cave", "FlipRight") ? -1 : 1;
                    break;
            }

            int eyeSign = leftEye ? -1 : 1;

            // Every camera set up here uses the Left camera's display; with a single texture or
            // only one display, it uses display 0.
            var targetDisplay = Left.targetDisplay;

            Display display = targetDisplay < Display.displays.Length && Display.displays.Length > 1 && !useSingleTexture ? Display.displays[targetDisplay] : Display.displays[0];

            int width = useSingleTexture ? screenWitdh : display.renderingWidth;
            int height = useSingleTexture ? screenHeight : display.renderingHeight;

            float aspect = (float)width / (float)height;
            cam.aspect = aspect;
            // The reset comes first because once SetObliqueness has assigned projectionMatrix,
            // Unity stops rebuilding it from fieldOfView and aspect.
            cam.ResetProjectionMatrix();
            if (NativeStereo)
                cam.ResetStereoProjectionMatrices();

            // Each eye takes half the width, left at 0 and right at 0.5. With one shared texture
            // the halves shrink by the wall count and move into this wall's slot: with three
            // walls, slot 1, right eye, width is 1/6 and x is 0.5/3 + 1/3 = 0.5.
            var rect = cam.rect;
            rect.width = useSingleTexture ? 0.5f / screenAmount : 0.5f;
            rect.x = leftEye ? 0f : 0.5f;
            rect.x = useSingleTexture ? rect.x / screenAmount : rect.x;
            rect.x += useSingleTexture ? ((int)ScreenType * 1.0f - GetComponentInParent<CaveCameraController>().MinScreenId) / screenAmount : 0;
            // Native stereo draws both eyes with one full-width camera and hands separation and
            // convergence to Unity; Separation then stays 0 until the parent's next Update.
            if (NativeStereo)
            {
                rect.width = useSingleTexture ? 1f / screenAmount : 1f;
                rect.x = 0;
                rect.x += useSingleTexture ? ((int)ScreenType * 1.0f - GetComponentInParent<CaveCameraController>().MinScreenId) / screenAmount : 0;
                cam.stereoSeparation = sign * Separation;
                cam.stereoConvergence = WallDistance;
                Separation = 0;
            }
            cam.rect = rect;

            renderInfo = ScreenType + " " + cam.rect + " " + width + " " + height;
            // Vertical half-angle that covers the wall's half height (ScreenHalfWidth / aspect) at
            // WallDistance: half width 1.5, distance 1.5 and aspect 16:9 give atan(0.5625) ≈
            // 29.4°, a 58.7° fov.
            float projectionHalfSize = Mathf.Atan(ScreenHalfWidth / WallDistance / aspect);
            cam.fieldOfView = 2 * Mathf.Rad2Deg * projectionHalfSize;

            if (NativeStereo)
            {
                horizontalObliqueness = -offset.x;
                verticalObliqueness = -offset.y;

                SetObliqueness(cam, horizontalObliqueness, verticalObliqueness);
            }
            else
            {
                // Each eye moves half the separation sideways, and its projection shifts back by
                // the same amount at the wall, in half-wall units, so both frusta cover the same
                // wall rectangle: separation 0.06 with half width 1.5 gives 0.02.
                cam.transform.localPosition = sign * Vector3.right * eyeSign * Separation / 2;
                horizontalObliqueness = sign * Separation / ScreenHalfWidth / 2;
                verticalObliqueness = -offset.y;

                SetObliqueness(cam, -eyeSign * horizontalObliqueness - offset.x, verticalObliqueness);
            }
        }

        void Update()
        {
        }

        /// <summary>
        /// With a single texture, every wall targets the one static ChainedRenderTexture, sized for
        /// all walls side by side and created once; otherwise each wall gets its own display-sized
        /// texture. When the texture is shared, only Front configures the quad and ObserverCamera,
        /// so one quad shows the whole strip.
        /// </summary>
        public void SetupRenderTextureCamera(bool useSingleTexture = false, int screenAmount = 1, int screenWitdh = 1920, int screenHeight = 1080)
        {
            var targetDisplay = ObserverCamera.targetDisplay;

            Display display = targetDisplay < Display.displays.Length && Display.displays.Length > 1 && !useSingleTexture ? Display.displays[targetDisplay] : Display.displays[0];

            var width = display.renderingWidth;
            var height = display.renderingHeight;

            if (useSingleTexture)
            {
                width = screenWitdh;
                height = screenHeight;
                if (ChainedRenderTexture == null)
                {
                    ChainedRenderTexture = new RenderTexture(width * screenAmount, height, 24);
                }

                _targetTexture = ChainedRenderTexture;
            }
            else
            {
                _targetTexture = new RenderTexture(width, height, 24);
            }

            RenderTextureCamera.targetTexture = _targetTexture;

            if (useSingleTexture && ScreenType != CaveScreenType.Front)
                return;

            if (_targetMaterial == null)
            {
                _targetMaterial = _targetMaterial = Quad.GetComponent<MeshRenderer>().material;
            }

            _targetMaterial.mainTexture = _targetTexture;
            // The quad is sized at 1 unit per 1000 pixels and placed half its width ahead; the fov
            // below gives a 90-degree horizontal view, which spans exactly that width at that
            // distance.
            Quad.transform.localScale = new Vector3(width * screenAmount / 1000.0f, height / 1000.0f, 1);
            Quad.transform.localPosition = new Vector3(0, 0, Quad.transform.localScale.x / 2);

            if (useSingleTexture)
            {
                // Aspect is multiplied in place, so each further call widens it again.
                ObserverCamera.aspect *= screenAmount;

            }
            ObserverCamera.fieldOfView = 2 * Mathf.Rad2Deg * Mathf.Atan(Mathf.Tan(Mathf.PI / 4) / ObserverCamera.aspect);
        }

        /// <summary>
        /// Renders both eyes through the same camera in turn; each SetupCamera pass sets the
        /// viewport to that eye's half, so both halves of the target get filled. The front wall
        /// then shows the last pass's renderInfo on its TextMesh.
        /// </summary>
        public void RenderToTexture(bool useSingleTexture = false, int caveAmount = 1, int screenWitdh = 1920, int screenHeight = 1080)
        {
            SetupCamera(RenderTextureCamera, true, useSingleTexture, caveAmount, screenWitdh, screenHeight);
            RenderTextureCamera.Render();
            SetupCamera(RenderTextureCamera, false, useSingleTexture, caveAmount, screenWitdh, screenHeight);
            RenderTextureCamera.Render();

            if (ScreenType == CaveScreenType.Front)
                GetComponentInChildren<TextMesh>().text = renderInfo;
        }

        /// <summary>
        /// Configures the eye cameras for Unity's own rendering rather than rendering them here;
        /// under native stereo Right is deactivated because Left draws both eyes.
        /// </summary>
        public void RPCRender(bool useSingleTexture = false, int caveAmount = 1, int screenWitdh = 1920, int screenHeight = 1080)
        {
            SetupCamera(Left, true, useSingleTexture, caveAmount, screenWitdh, screenHeight);
            if (NativeStereo)
            {
                Right.gameObject.SetActive(false);
            }
            else
            {
                SetupCamera(Right, false, useSingleTexture, caveAmount, screenWitdh, screenHeight);
            }

            // Needs both UI cameras assigned. With Use3DUI the UI layer is removed from the eye
            // cameras and drawn by UI cameras sharing the same projection; otherwise the eye
            // cameras draw the UI layer and the UI cameras are off.
            if (LeftUICam != null && RightUICam != null)
            {
                if (Use3DUI)
                {
                    LeftUICam.enabled = true;
                    Left.cullingMask = Left.cullingMask & ~(1 << LayerMask.NameToLayer("UI"));
                    SetupCamera(LeftUICam, true, useSingleTexture, caveAmount, screenWitdh, screenHeight);

                    if (!NativeStereo)
                    {
                        RightUICam.enabled = true;
                        Right.cullingMask = Right.cullingMask & ~(1 << LayerMask.NameToLayer("UI"));
                        SetupCamera(RightUICam, false, useSingleTexture, caveAmount, screenWitdh, screenHeight);
                    }
                    else
                    {
                        RightUICam.enabled = false;
                    }
                }

                else
                {
                    Left.cullingMask = Left.cullingMask | 1 << LayerMask.NameToLayer("UI");
                    Right.cullingMask = Right.cullingMask | 1 << LayerMask.NameToLayer("UI");
                    LeftUICam.enabled = false;
                    RightUICam.enabled = false;
                }
            }
        }

        /// <summary>
        /// Converts the front-relative offset into this wall's frame. A side wall locates the
        /// viewer from the corner point horizontalDis sideways and newWallDistance ahead, allowing
        /// for Rotation, then WallDistance is rebuilt from the new z. Example for the left wall
        /// with half width 1.5, Rotation 0 and main z 0.2: the distances are 1.2 and 1.5, the
        /// corner is 1.921 away at 51.34°, and the result is x 0.2, z 0. The viewer moves along the
        /// left wall while staying 1.5 from it.
        /// </summary>
        public void UpdateOffset(Vector3 mainOffset)
        {
            float newWallDistance = originalWallDistance - mainOffset.z * ScreenHalfWidth;
            float horizontalDis = ScreenHalfWidth;

            switch (ScreenType)
            {
                case CaveScreenType.Front:
                    offset = mainOffset;
                    break;
                case CaveScreenType.Left:
                    horizontalDis += mainOffset.x * ScreenHalfWidth;

                    float distanceToCenter = Mathf.Sqrt(newWallDistance * newWallDistance + horizontalDis * horizontalDis);
                    float degree = (90 + Rotation) - Mathf.Acos(horizontalDis / distanceToCenter) * Mathf.Rad2Deg;
                    degree *= Mathf.Deg2Rad;
                    offset = new Vector3((ScreenHalfWidth - Mathf.Cos(degree) * distanceToCenter) / ScreenHalfWidth, mainOffset.y, (ScreenHalfWidth - Mathf.Sin(degree) * distanceToCenter) / ScreenHalfWidth);
                    break;
                case CaveScreenType.Right:
                    horizontalDis -= mainOffset.x * ScreenHalfWidth;

                    distanceToCenter = Mathf.Sqrt(newWallDistance * newWallDistance + horizontalDis * horizontalDis);
                    degree = (90 + Rotation) - Mathf.Acos(horizontalDis / distanceToCenter) * Mathf.Rad2Deg;
                    degree *= Mathf.Deg2Rad;
                    offset = new Vector3((Mathf.Cos(degree) * distanceToCenter - ScreenHalfWidth) / ScreenHalfWidth, mainOffset.y, (ScreenHalfWidth - Mathf.Sin(degree) * distanceToCenter) / ScreenHalfWidth);
                    break;
            }
            WallDistance = originalWallDistance - offset.z * ScreenHalfWidth;
        }

        /// <summary>
        /// Entries [0,2] and [1,2] shift the image by that many half-widths and half-heights in
        /// clip space, so a value of 1 moves the centre to the edge; callers reset the matrix first
        /// because this writes on top of it.
        /// </summary>
        public static void SetObliqueness(Camera cam, float horizObl, float vertObl)
        {
            Matrix4x4 mat = cam.projectionMatrix;
            mat[0, 2] = horizObl;
            mat[1, 2] = vertObl;
            cam.projectionMatrix = mat;
        }

        /// <summary>
        /// Shared by all walls in single-texture mode; the first SetupRenderTextureCamera call
        /// creates it, and the parent reads its size to set the window.
        /// </summary>
        public static RenderTexture ChainedRenderTexture;
    }
}
