/*
 * Builds one user's pointing ray, from an XR controller origin, the cave cameras or the desktop
 * camera, and raycasts it against the current tool's layers. It also shares mouse and trigger
 * buttons among UI, navigation and tools. On a press, each button index's capture slot is set to
 * UI if the pointer is over a canvas, or else to the asking context, and the slot is cleared on
 * release, so only that context sees hold and up. MouseInputData reads this for three mouse
 * buttons. In XR, Update also finds the nearest visible UI panel under the ray and draws the
 * pointer line and cursor.
 */
using UnityEngine;
using WelmeTor.Viewer;
using WelmeTor.UnityApp.Cave;

namespace WelmeTor.UnityApp
{
	[System.Serializable]
	public struct MouseButtonData
	{
		private int _number;

		/// <summary>
		/// A default struct reads as not set up, so MouseInputData.Update calls Setup once on first
		/// use.
		/// </summary>
		private bool _isSetupDone;
		public bool Down;
		public bool Up;
		public bool Hold;

		public void Setup(int number)
		{
			_number = number;
			Down = false; Up = false; Hold = false;
			_isSetupDone = true;
		}

		public bool IsSetup() => _isSetupDone;

		public void Update(PointerManager pointer)
		{
			// Hold is read before Down makes the capture, so on the press frame Hold is still
			// false, and Down claims the slot for Nav.
			Hold = pointer.GetButtonHold(CaptureType.Nav, _number);
			Down = pointer.GetButtonDown(CaptureType.Nav, _number);
			// Up returns the old capture and clears the slot, so it goes after Hold and Down.
			Up = pointer.GetButtonUp(CaptureType.Nav, _number);
		}

		public void Reset()
		{
			Hold = false; Down = false; Up = false;
		}
	}

	[System.Serializable]
	public struct MouseInputData
	{
		public MouseButtonData LeftMB;
		public MouseButtonData RightMB;
		public MouseButtonData MiddleMB;

		public Vector2 MouseAxes;
		public float WheelAxis;
		public Vector2 CursorPosition;

		public void Update(PointerManager pointer)
		{
			if(!LeftMB.IsSetup()) LeftMB.Setup(0);
			if(!RightMB.IsSetup()) RightMB.Setup(1);
			if(!MiddleMB.IsSetup()) MiddleMB.Setup(2);

			LeftMB.Update(pointer);
			RightMB.Update(pointer);
			MiddleMB.Update(pointer);

			MouseAxes = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
			// The wheel counts only while the desktop window has focus and the mouse is over it.
			WheelAxis = DesktopUser.Instance._isFocused && DesktopUser.Instance.IsMouseOverGameWindow ? Input.GetAxis("Mouse ScrollWheel") : 0.0f;
			CursorPosition = Input.mousePosition;

			// Scrolling over UI is blocked unless some button is held by navigation or a tool.
			if (pointer.AnyOnCanvas(false, 0,1,2) && !pointer.AnyIgnoreUI(0,1,2))
			{
				WheelAxis = 0;
			}
		}
	}
	
	public class PointerManager : MonoBehaviour 
	{
		public UserToolManager ToolManager;
		/// <summary>
		/// Set each frame by CheckUIActivation when the ray hits a registered panel.
		/// </summary>
		private bool _xrpreciseUIWorldPointSet = false;
		private Vector3 _xrpreciseUIWorldPoint = Vector3.zero;

		[SerializeField]
		private User _user;
		[SerializeField]
		private bool _isXR = false;
		[SerializeField]
		private LayerMask _effectiveLayer;
		[SerializeField]
		private Transform _origin;
		[SerializeField]
		private Vector3 _originOffset;
		[SerializeField]
		private Transform _oculusOrigin;
		[SerializeField]
		private Transform _viveOrigin;
		[SerializeField]
		private Transform _mROrigin;
		[SerializeField, Header("Test Capturing")]
		private CaptureType[] _captureList = new CaptureType[3];
		[SerializeField]
        private GameObject _rendererLine;
		[SerializeField]
		private GameObject _rendererCursor;
        [SerializeField]
        private float _rendererWidth;
		[SerializeField]
		private float _rendererCursorRadius;
		[Header("Pointer renderer")]
		public Color DefaultColor;
		public Color InvalidColor;
		/// <summary>
		/// True when CheckUIActivation found a visible panel under the XR ray.
		/// </summary>
		private bool onActiveCanvas;
		[SerializeField] private WelmeTor.UnityApp.UI.UIFloatingPanelController _floatingPanel;
		/// <summary>
		/// Desktop users point from the keyboard camera, and XR users from the controller origin.
		/// </summary>
		public Transform Origin
		{
			get 
			{
				if(!_isXR) 
					return _user.KBCam.transform;
				return _origin;
			}
		}
		/// <summary>
		/// Falls back to the XR input module's UI point when no panel was hit this frame.
		/// </summary>
		public Vector3 XRPreciseUIWorldPointAsPerFrame 
		{
			get {
				if (!_xrpreciseUIWorldPointSet) {
					return UI.XRStandaloneInputModule.Helper_pointerOnUIWorldPosition;
				}
				return _xrpreciseUIWorldPoint;
			}
		}
		void Awake()
		{
			// XR mode is chosen by whether an XRUserRigController is found in the parent chain.
			_user = GetComponentInParent<User>();
			if (GetComponentInParent<XRUserRigController>() != null)
			{
				_isXR = true;
				ToolManager = _user.XRToolManager;
				SetPointerOrigin();
			}
			else
				ToolManager = User.LocalInstance.KBToolManager;
		}

		void OnEnable() // should be awake but if user instantiate before local instance colocluders will fail
		{
			_captureList = new CaptureType[3]{CaptureType.None, CaptureType.None, CaptureType.None};
			ClearOffset();
		}

		void Update() 
		{
			if (_isXR)
			{
				CheckUIActivation();
				UpdateRenderer();
			}
		}

        void OnDisable()
        {
            _captureList[0] = CaptureType.None;
            _captureList[1] = CaptureType.None;
            _captureList[2] = CaptureType.None;
            ClearOffset();
        }

		public bool IsMine() => _user.IsMine();

		public Ray GetRay(bool useOffset = false)
		{
			if (_isXR) 
			{
				// The offset is in the origin's local space, so it is rotated with the origin
				// before it is added.
				return new Ray(this.Origin.position + Origin.rotation * (useOffset ? _originOffset : Vector3.zero), Origin.forward);
			}
			else if(GlobalData.Settings.caveSettings.IsActive && !CaveManager.Instance.UsingIgloo && !CaveManager.Instance.UsingMVR && !_isXR)
			{
				// In cave mode the ray comes from the cave camera under the mouse.
				CaveCameraController.CaveCams.TryGetPointingRay(Input.mousePosition, out Ray ray);
				
				return ray;
			}
			else 
			{
				// A touch takes priority over the mouse position.
				if (Input.touches.Length > 0)
				{
					return _user.KBCam.ScreenPointToRay(Input.touches[0].position);
				}
				return _user.KBCam.ScreenPointToRay(Input.mousePosition);
			}
		}
		public bool GetRaycastHit(out RaycastHit hit, bool useOffset = false, bool flipBackface = false, float distance = 10000.0f, LayerMask? overrideMask = null)
		{
			hit = new RaycastHit();

			var ray = GetRay(useOffset);
			// Reloads the current tool's layer mask so a null overrideMask uses the tool that is
			// active now.
			CheckMask();

			// With the XR side panel open, it returns false over a canvas and otherwise tries the
			// UI layers before the world.
			if (_isXR && ReactiveStruct.GetGlobalValue<bool>("VRUI", "ShowSidePanel"))
			{

				if(this.IsOnCanvas())
					return false;
				else if (onActiveCanvas) // Check some additional case
					return false;
				else if (RaycastWrapper.Raycast(ray.origin, ray.direction, out hit, distance, ToolManager.GetUIMask()))
				{
				    // A normal that points away from the viewer (under 90 degrees from the ray
				    // direction) is flipped to face the ray.
				    if (flipBackface && Vector3.Angle(ray.direction, hit.normal) < 90.0f)
                        hit.normal = -hit.normal;
                    return true;
				}
			}


            // Reached when the UI raycast misses or doesn't apply.
            if (RaycastWrapper.RaycastIgnoreHiddenDoors(ray.origin, ray.direction, out hit, overrideMask ?? _effectiveLayer, distance, false))
			{
                if(flipBackface && Vector3.Angle(ray.direction, hit.normal) < 90.0f)
                    hit.normal = -hit.normal;
                return true;
			}

			return false;
		}

		public void SetOffset(Vector3 offset)
		{
			_originOffset = offset;
		}

		public void ClearOffset()
		{
			_originOffset = Vector3.zero;
		}


        private bool InternalIsOnCanvas()
        {
            if (_isXR)
            {
	            // The XR answer needs an XRStandaloneInputModule on the current EventSystem.
	            if(UnityEngine.EventSystems.EventSystem.current.GetComponent<UI.XRStandaloneInputModule>())
	            {
		            return UI.XRStandaloneInputModule.Helper_isPointerOnUI;
	            }
	            else
	            {
		            Debug.LogWarning("Unable to decide xr pointer, check xr input setup");
		            return false;
	            }
            }
            else
            {
				return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
            }
        }

		/// <summary>
		/// Both parameters are ignored; this always checks button 0 in non-raw mode.
		/// </summary>
		public bool IsOnCanvas(bool includeIgnoreUI = true, bool includeCapture = true) => OnCanvas(false, 0);

		public bool OnCanvas(bool raw = false, int number = 0)
		{
			bool isOnCanvas = InternalIsOnCanvas();

			if (raw) return isOnCanvas;
			// Trace: a slot held by Tool or Nav gives false even over UI, a slot held by UI gives
			// true even off the canvas, and None gives the raw result.
			return _captureList[number] != CaptureType.Tool && _captureList[number] != CaptureType.Nav && (isOnCanvas || _captureList[number] == CaptureType.UI);
		}

		public bool AnyOnCanvas(bool raw = false, params int[] number)
		{
            bool result = false;

            foreach (int num in number)
				result |= OnCanvas(raw, num);

            return result;
		}

        public bool AnyIgnoreUI(params int[] number)
        {
            bool result = false;

            foreach (int num in number)
                result |= IgnoreUI(num);

            return result;
        }

		public bool GetButtonDown(CaptureType context, int number = 0)
		{
			// Any active touch blocks mouse buttons. In XR the trigger stands in for every button
			// number.
			bool val = _isXR ? XRDeviceManager.GetTriggerDown() : Input.touches.Length == 0 && Input.GetMouseButtonDown(number);
			if (val && _captureList[number] == CaptureType.None)
			{
				// Only the first press into a free slot claims it: UI if over a canvas, otherwise
				// the context that asked first.
				_captureList[number] = InternalIsOnCanvas() ? CaptureType.UI : context;
			}
			return val && context == _captureList[number];
		}

		public bool GetButtonHold(CaptureType context, int number = 0)
		{
			bool val = _isXR ? XRDeviceManager.GetTriggerHold() : Input.touches.Length == 0 && Input.GetMouseButton(number);
			return val && context == _captureList[number];
		}

		public bool GetButtonUp(CaptureType context, int number = 0)
		{
			bool val = _isXR ? XRDeviceManager.GetTriggerUp() : Input.touches.Length == 0 && Input.GetMouseButtonUp(number);
			// The old owner is kept before the slot is cleared so that owner still gets its Up.
			var vrOrWall = _captureList[number];
			if (val) _captureList[number] = CaptureType.None;
			return val && context == vrOrWall;
		}

		public bool IgnoreUI(int number = 0) =>  _captureList[number] == CaptureType.Nav || _captureList[number] == CaptureType.Tool;

		private void SetPointerOrigin()
		{
			var name = _user.DeviceName;

			// Oculus or Cosmos and Mixed Reality names use the Oculus offset, Vive names use the
			// Vive offset, and other names keep the origin unchanged. The "acer" test is
			// case-sensitive.
			if (name.ToLower().Contains("oculus") || name.ToLower().Contains("cosmos"))
			{
				Origin.localPosition = _oculusOrigin.localPosition;
				Origin.localRotation = _oculusOrigin.localRotation;
			}
			else if (name.ToLower().Contains("mix") || name.Contains("acer"))//WindowsMR
			{
				Origin.localPosition = _oculusOrigin.localPosition;
				Origin.localRotation = _oculusOrigin.localRotation;
			}
			else if (name.ToLower().Contains("vive") && !name.ToLower().Contains("cosmos"))
			{
				Origin.localPosition = _viveOrigin.localPosition;
				Origin.localRotation = _viveOrigin.localRotation;
			}
		}

		private bool CheckRendererVisibility()
		{
			// Only XR shows the line, when the tool asks for it or the pointer is over a canvas.
			return (_isXR && (ToolManager.RendererVisible() || IsOnCanvas() ));
		}

		private void UpdateRenderer()
        {
            if (_floatingPanel != null && _floatingPanel.IsBigPanelOpen && !IsMine() && _isXR) //isMine can be false sometimes on room leave, if it still prints setting state of destroyed objects
            {
	            if (_rendererLine != null) _rendererLine.SetActive(false);
	            if (_rendererCursor != null) _rendererCursor.SetActive(false);
                return;
            }

            if (_rendererLine == null)
				return;
			bool visible = CheckRendererVisibility();
			
            _rendererLine.SetActive(visible);
			if(_rendererCursor != null) _rendererCursor.SetActive(visible);
			if (!visible) return;
			bool hit = GetRaycastHit(out RaycastHit rayhit, true);
			var dist = hit ? rayhit.point : this.Origin.position + Origin.forward * 1000;
			// A hit on a UI panel replaces the world point and counts as a hit.
			if (onActiveCanvas && IsMine())
			{
				hit = true;
				dist = XRPreciseUIWorldPointAsPerFrame;
			}
			Color col = (hit ? DefaultColor : InvalidColor);

            // The line is placed at the midpoint, pointed along the segment and stretched along
            // local z to its length.
            Vector3 diff = (Origin.position - dist);
            _rendererLine.transform.forward = diff.normalized;
            var mag = diff.magnitude;
            _rendererLine.transform.position = (Origin.position + dist ) / 2;
            _rendererLine.transform.localScale = new Vector3(_rendererWidth, _rendererWidth, mag);
            _rendererLine.GetComponentInChildren<MeshRenderer>().material.color = col;
			
            if(_rendererCursor == null) return;
			_rendererCursor.SetActive(visible);
			_rendererCursor.transform.position = dist;
			_rendererCursor.transform.localScale = Vector3.one * _rendererCursorRadius;
			_rendererCursor.GetComponentInChildren<MeshRenderer>().material.color = col;
 		}

		private void CheckMask()
		{
			_effectiveLayer = ToolManager.GetCurrentToolMask();
		}
		
		private void CheckUIActivation() 
		{
			if (!_isXR) return;
			_xrpreciseUIWorldPointSet = false;
			// While button 0 is held by a tool or navigation, panel detection is skipped and
			// onActiveCanvas keeps its last value.
			if (_captureList[0] == CaptureType.Tool || _captureList[0] == CaptureType.Nav) return;
			if (!UI.XRStandaloneInputModule.Helper_isPointerOnUI)
			{
				VRUIFilter.ResetCanvasGroups();
			}
			VRUIFilter nearestUI = null;
			float distanceToUI = float.MaxValue;
			foreach (var ui in VRUIFilter.RegisteredFilters)
			{
				// Fully transparent panels are ignored.
				if(ui.SelfGroup.alpha.Equals(0)) continue;

				float distance = 0;
				Vector3[] worldCorners =  new Vector3[4];
				ui.GetComponent<RectTransform>().GetWorldCorners(worldCorners);
				// Plane through the panel's first corner, facing the panel's forward direction.
				Plane testPlane = new Plane(ui.transform.forward, worldCorners[0]);

				if (testPlane.Raycast(GetRay(), out distance))
				{

					Vector3 intercept = GetRay().GetPoint(distance);

					// The panel rectangle is tested as two triangles, corners 0-1-2 and 0-3-2.
					if (VRCMathUtil.PointInTriangle(intercept, worldCorners[0], worldCorners[1], worldCorners[2]) 
					    || VRCMathUtil.PointInTriangle(intercept, worldCorners[0], worldCorners[3], worldCorners[2]))
					{
						// This is somewhat equivalent of EventSystem.current.IsPointerOverGameObject() for XR 
						//  but the view is actually not the view shown in user POV
						if (distance < distanceToUI)
						{
							_xrpreciseUIWorldPoint = intercept;
							_xrpreciseUIWorldPointSet = true;
							nearestUI = ui;
							distanceToUI = distance;
						}
					}
				}
			}
			
			// The nearest panel gets its canvas groups updated; with no panel, all groups are
			// reset.
			onActiveCanvas = false;
			if (nearestUI != null)
			{
				onActiveCanvas = true;
				VRUIFilter.UpdateCanvasGroups(nearestUI);
			}
			else
			{
				VRUIFilter.ResetCanvasGroups();
			}
		}
    }
}
