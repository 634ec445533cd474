/*
 * Turns keyboard, mouse-button and axis input into scene camera navigation, selection, grid
 * snapping and focus for a Sim_SceneComponent. Each LateUpdate compares this frame's orbit, pan
 * and free-move requests with the flags kept from the previous frame. From that it finds where a
 * mode starts or ends, updates the cursor at those edges, then runs exactly one branch: orbit,
 * free move, pan or idle. OnActiveWindowChanged clears those flags when the window stops being
 * active. A UniRx stream set up in Start, separate from LateUpdate, turns a middle-button double
 * click into a focus on the user assets container.
 */
using System;
using System.Collections.Generic;
using Battlehub.RTCommon;
using Battlehub.RTHandles;
using UnityEngine;
using UnityEngine.UIElements;
using UniRx;

namespace WelmeTor.UnityApp.Simulation
{
    public class Sim_SceneComponentInput : RuntimeSelectionInput
    {
        /// <summary>
        /// This is a class cast, so it throws InvalidCastException if m_component is any other
        /// component type.
        /// </summary>
        public Sim_SceneComponent SceneComponent
        {
            get { return (Sim_SceneComponent)m_component; }
        }

		/// <summary>
		/// When false, LateUpdate returns before any handling, so selection, snapping and focus
		/// stop along with camera movement.
		/// </summary>
		public bool isCameraControl = true;
        /// <summary>
        /// The four speed keys are polled with GetKey, so holding one resets FreeMoveSensitivity
        /// and shows its message every frame. If several are held the later check wins, e.g. Alpha1
        /// and Alpha4 together give 5.
        /// </summary>
        public KeyCode MoveSpeedSlow = KeyCode.Alpha1;
        public KeyCode MoveSpeedNormal = KeyCode.Alpha2;
        public KeyCode MoveSpeedFast = KeyCode.Alpha3;
        public KeyCode MoveSpeedVeryFast = KeyCode.Alpha4;
        /// <summary>
        /// Doubles FreeMoveSensitivity for the current frame only, e.g. Fast 1 becomes 2. LeftShift
        /// is also the default FocusActiveKey and SnapToGridKey2.
        /// </summary>
        public KeyCode Accelerate = KeyCode.LeftShift;
        /// <summary>
        /// Also read by BeginOrbitAction, and by PanAction when the View tool is current and no
        /// tool is active.
        /// </summary>
        public MouseButton OrbitButton = MouseButton.RightMouse;
		public MouseButton FocusButton = MouseButton.MiddleMouse;
		public KeyCode FocusKey = KeyCode.F;
		public KeyCode FocusActiveKey = KeyCode.LeftShift;
		public KeyCode SnapToGridKey = KeyCode.G;
        public KeyCode SnapToGridKey2 = KeyCode.LeftShift;
        public KeyCode RotateKey = KeyCode.LeftAlt;
        public KeyCode RotateKey2 = KeyCode.RightAlt;
        public KeyCode RotateKey3 = KeyCode.AltGr;
        public KeyCode MoveDownKey = KeyCode.Q;
        public KeyCode MoveUpKey = KeyCode.E;
        public MouseButton PanButton = MouseButton.MiddleMouse;
        public MouseButton FreeButton = MouseButton.LeftMouse;
        public float RotateXSensitivity = 5.0f;
        public float RotateYSensitivity = 5.0f;
        public float MoveZSensitivity = 1.0f;
        public float FreeMoveSensitivity = 1f;
        public float FreeZoomSensitivity = 1f;
        public float FreeRotateSensitivity = 5f;
        /// <summary>
        /// When true, holding OrbitButton alone starts orbiting; otherwise one of the rotate keys
        /// must also be held.
        /// </summary>
        public bool SwapLRMB;

        /// <summary>
        /// When false, the start of an orbit sends rotate=false to the cursor. The rotate cursor
        /// only appears at the first frame with nonzero orbit or zoom input.
        /// </summary>
        [SerializeField]
        private bool m_beginRotateImmediately = true;
        [SerializeField]
        private bool m_beginFreeMoveImmediately = true;

        protected bool BeginFreeMoveImmediately
        {
            get { return m_beginFreeMoveImmediately; }
            set { m_beginFreeMoveImmediately = value; }
        }

        protected bool BeginRotateImmediately
        {
            get { return m_beginRotateImmediately; }
            set { m_beginRotateImmediately = value; }
        }
        
        /// <summary>
        /// Modes from the previous frame, combined with this frame's requests to detect start
        /// (false→true) and end (true→false) edges.
        /// </summary>
        private bool m_orbit = false;
        /// <summary>
        /// Ensure the deferred cursor update inside the orbit and free-move branches runs once per
        /// drag. They are cleared whenever their mode is off.
        /// </summary>
        private bool m_orbitCursorUpdated = false;
        private bool m_pan = false;
        private bool m_freeMove = false;
        private bool m_freeMoveCursorUpdated = false;
        /// <summary>
        /// Window activity recorded at the last ActiveWindowChanged, so modes are reset only when
        /// leaving an active window.
        /// </summary>
        private bool m_isActive = false;

        protected override void Awake()
        {
            base.Awake();
            IOC.Register<Sim_SceneComponentInput>(this);
        }

        protected override void Start()
        {
            base.Start();
            m_component.Editor.ActiveWindowChanged += OnActiveWindowChanged;
            // EveryUpdate emits once per frame, filtered to frames where mouse button 2 is
            // released. This reads UnityEngine.Input directly, not the editor's IInput.
            IObservable<long> middleButtonUp = Observable.EveryUpdate().Where(frame => Input.GetMouseButtonUp(2));
            // Throttle fires 250 ms after the last release and closes the buffer. For example,
            // releases at 0 and 180 ms close a two-item buffer at 430 ms, which counts as a double
            // click; a triple click also passes.
            middleButtonUp.Buffer(middleButtonUp.Throttle(TimeSpan.FromMilliseconds(250))).Where(w => w.Count >= 2).Subscribe(OnMiddleButtonDoubleClick);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Guards the unsubscribe so it does not dereference a missing component or editor.
            if (m_component != null && m_component.Editor != null)
            {
                m_component.Editor.ActiveWindowChanged -= OnActiveWindowChanged;
            }
        }

        protected override void LateUpdate()
        {
            if (!m_component.IsWindowActive)
            {
                return;
            }

            if (!isCameraControl)
            {
                return;
            }

            bool isWindowOver = m_component.Window.IsPointerOver;

            IInput input = m_component.Editor.Input;
            RuntimeTools tools = m_component.Editor.Tools;

            if (input.GetKey(MoveSpeedSlow))
            {
                FreeMoveSensitivity = 0.125f;
                MessageManager.Instance.Show("Slow", "Move Speed Changed", LogSeverity.Normal);
            }
            if (input.GetKey(MoveSpeedNormal))
            {
                FreeMoveSensitivity = 0.25f;
                MessageManager.Instance.Show("Normal", "Move Speed Changed", LogSeverity.Normal);
            }
            if (input.GetKey(MoveSpeedFast))
            {
                FreeMoveSensitivity = 1f;
                MessageManager.Instance.Show("Fast", "Move Speed Changed", LogSeverity.Normal);
            }
            if (input.GetKey(MoveSpeedVeryFast))
            {
                FreeMoveSensitivity = 5f;
                MessageManager.Instance.Show("Very Fast", "Move Speed Changed", LogSeverity.Normal);
            }

            // Read once and reused both for the SwapLRMB start condition and for choosing the
            // orbit sub-branch.
            bool orbitPointer = OrbitAction();
            bool beginOrbit = (RotateAction() || SwapLRMB && orbitPointer) && SceneComponent.CanOrbit;
            bool beginPan = PanAction() && SceneComponent.CanPan;
            bool beginFreeMove = FreeMoveAction() && SceneComponent.CanFreeMove;
            // With a non-View tool, pan takes priority over orbit. With the View tool both can be
            // set, and the branch chain below then prefers orbit.
            if (beginPan && tools.Current != RuntimeTool.View)
            {
                beginOrbit = false;
            }

            // An orbit can only start while the pointer is over the window. Once started, it
            // continues after the pointer leaves.
            bool enableOrbit = !m_orbit & beginOrbit;
            if (enableOrbit)
            {
                if (!isWindowOver)
                {
                    beginOrbit = false;
                    enableOrbit = false;
                }
            }
            // Compares the old flag with the final request, after any outside-window cancellation.
            bool disableOrbit = m_orbit & !beginOrbit;
            m_orbit = beginOrbit;
            if (!m_orbit)
            {
                m_orbitCursorUpdated = false;
            }

            // Unlike orbit, enablePan is not cleared when the pointer is outside. The cursor check
            // below can still see it while m_pan stays false.
            bool enablePan = !m_pan & beginPan;
            if (enablePan)
            {
                if (!isWindowOver)
                {
                    beginPan = false;
                }
            }
            bool disablePan = m_pan & !beginPan;
            m_pan = beginPan;

            bool enableFreeMove = !m_freeMove & beginFreeMove;
            if (enableFreeMove)
            {
                if (!isWindowOver)
                {
                    beginFreeMove = false;
                }
            }
            bool disableFreeMove = m_freeMove & !beginFreeMove;
            m_freeMove = beginFreeMove;
            if (!m_freeMove)
            {
                m_freeMoveCursorUpdated = false;
            }

            Vector3 pointerXY = input.GetPointerXY(0);

            // Tells the tools a navigation mode is held while any of the three flags is set.
            tools.IsViewing = m_orbit || m_pan || m_freeMove;

            // The cursor is refreshed only on mode edges, not every frame.
            if (enablePan || disablePan || (enableOrbit && m_beginRotateImmediately) || disableOrbit || (enableFreeMove && m_beginFreeMoveImmediately) || disableFreeMove)
            {
                UpdateCursorState(isWindowOver, m_pan, m_orbit && m_beginRotateImmediately, m_freeMove && m_beginFreeMoveImmediately);
            }

            // Computed before branching and used by both free move and idle, so
            // Horizontal/Vertical and Q/E move the camera without a mouse button. For example,
            // Horizontal 1 at Normal 0.25 with Shift held gives x = 0.5.
            Vector3 freeMoveAxis = MoveAxes() * (input.GetKey(Accelerate) ? FreeMoveSensitivity * 2f : FreeMoveSensitivity);
            if (m_orbit)
            {
                if (orbitPointer)
                {
                    Vector2 orbit = RotateAxes();
                    float zoom = ZoomAxis();

                    // BeginOrbit runs only on the press frame; Orbit then runs every frame with
                    // scaled axes.
                    if (BeginOrbitAction())
                    {
                        SceneComponent.BeginOrbit();
                    }
                    
                    SceneComponent.Orbit(orbit.x * RotateXSensitivity, orbit.y * RotateYSensitivity, zoom * MoveZSensitivity);
                    if (!m_orbitCursorUpdated)
                    {
                        if(orbit != Vector2.zero || zoom != 0)
                        {
                            UpdateCursorState(isWindowOver, m_pan, m_orbit, m_freeMove);
                            m_orbitCursorUpdated = true;
                            return;
                        }
                    }

                }
                else
                {
                    // The orbit mode is held without the pointer button, e.g. a rotate key only.
                    // The zoom axis then zooms along the pointer ray, rotated from camera forward
                    // into camera space; a pointer at screen centre gives roughly identity.
                    Transform camTransform = m_component.Window.Camera.transform;
                    Ray pointerRay = m_component.Window.Pointer;
                    float zoom = ZoomAxis();
                    
                    SceneComponent.Zoom(zoom * MoveZSensitivity, Quaternion.FromToRotation(Vector3.forward, camTransform.InverseTransformVector(pointerRay.direction).normalized));
                    return;
                }
            }
            else if (m_freeMove)
            {
                Vector2 lookAxis = RotateAxes() * FreeRotateSensitivity;
                // Free-move zoom is scaled to a quarter of FreeZoomSensitivity.
                float zoom = ZoomAxis() * FreeZoomSensitivity * 0.25f;
                SceneComponent.FreeMove(lookAxis, freeMoveAxis, zoom);
                if (!m_freeMoveCursorUpdated)
                {
                    if (lookAxis != Vector2.zero || freeMoveAxis != Vector3.zero || zoom != 0)
                    {
                        UpdateCursorState(isWindowOver, m_pan, m_orbit, m_freeMove);
                        m_freeMoveCursorUpdated = true;
                        return;
                    }
                }
            }
            else if (m_pan)
            {
                // BeginPan anchors the pointer position only on the first pan frame; Pan follows
                // the current position every frame.
                if (enablePan)
                {
                    SceneComponent.BeginPan(pointerXY);
                }
                SceneComponent.Pan(pointerXY);
            }
            else
            {
                // Keyboard movement applies even with the pointer outside the window. Zoom,
                // selection, snapping and focus require the pointer to be over it.
                SceneComponent.FreeMove(Vector2.zero, freeMoveAxis, 0);
                
                if (isWindowOver)
                {
                    SceneComponent.Zoom(ZoomAxis() * MoveZSensitivity, Quaternion.identity);

                    // Called every idle frame before SelectAction is tested.
                    BeginSelectAction();
                    if (SelectAction())
                    {
                        SelectGO();
                    }

                    if (SnapToGridAction())
                    {
                        SceneComponent.SnapToGrid();
                    }

                    if (FocusAction())
                    {
                        // Shift+F focuses all selected objects. Plain F focuses only when there is
                        // an active transform without a Terrain component; otherwise nothing
                        // happens.
                        if (FocusActiveAction())
                        {
                            SceneComponent.Focus(FocusMode.AllSelected);
                        }
                        else
                        {
                            if(SceneComponent.Selection.activeTransform != null)
                            {
                                if(SceneComponent.Selection.activeTransform.GetComponent<Terrain>() == null)
                                {
                                    SceneComponent.Focus(FocusMode.Default);
                                }
                            }
                        }
                    }

                    if (SelectAllAction())
                    {
                        SceneComponent.SelectAll();
                    }
                }
            }
        }

        /// <summary>
        /// This and the action methods below are virtual hooks, so a subclass can remap input
        /// without changing LateUpdate.
        /// </summary>
        protected virtual void UpdateCursorState(bool isPointerOverEditorArea, bool pan, bool rotate, bool freeMove)
        {
            SceneComponent.UpdateCursorState(isPointerOverEditorArea, pan, rotate, freeMove);
        }

        protected virtual bool RotateAction()
        {
            IInput input = m_component.Editor.Input;
            // True while any of the three Alt-style keys is held.
            return input.GetKey(RotateKey) || input.GetKey(RotateKey2) || input.GetKey(RotateKey3);
        }

        protected virtual bool OrbitAction()
        {
            return m_component.Editor.Input.GetPointer((int)OrbitButton);
        }

        protected virtual bool BeginOrbitAction()
        {
            return m_component.Editor.Input.GetPointerDown((int)OrbitButton);
        }

        protected virtual bool PanAction()
        {
            IInput input = m_component.Editor.Input;
            RuntimeTools tools = m_component.Editor.Tools;
            // && binds tighter than ||: PanButton alone pans, or OrbitButton pans only with the
            // View tool current and no active tool.
            return input.GetPointer((int)PanButton) || input.GetPointer((int)OrbitButton) && tools.Current == RuntimeTool.View && tools.ActiveTool == null;
        }

        protected virtual bool FreeMoveAction()
        {
            return m_component.Editor.Input.GetPointer((int)FreeButton);
        }

        protected virtual bool SnapToGridAction()
        {
            IInput input = m_component.Editor.Input;
            // Requires G pressed on this exact frame while Shift is held, so holding both does not
            // repeat the snap.
            return input.GetKeyDown(SnapToGridKey) && input.GetKey(SnapToGridKey2);
        }

        protected virtual bool FocusAction()
        {
            return m_component.Editor.Input.GetKeyDown(FocusKey);
        }

        protected virtual bool FocusActiveAction()
        {
            return m_component.Editor.Input.GetKey(FocusActiveKey);
        }

        protected virtual Vector3 MoveAxes()
        {
            IInput input = m_component.Editor.Input;
            float x = input.GetAxis(InputAxis.Horizontal);
            float y = input.GetAxis(InputAxis.Vertical);
            float z = 0f;
            // Up wins if both keys are held; z is ±0.5 before the sensitivity scaling in
            // LateUpdate.
            if (input.GetKey(MoveUpKey))
            {
                z = 0.5f;
            }
            else if (input.GetKey(MoveDownKey))
            {
                z = -0.5f;
            }
            return new Vector3(x, y, z);
        }

        protected virtual Vector2 RotateAxes()
        {
            IInput input = m_component.Editor.Input;
            float x = input.GetAxis(InputAxis.X);
            float y = input.GetAxis(InputAxis.Y);
            return new Vector2(x, y);
        }

        protected virtual float ZoomAxis()
        {
            return m_component.Editor.Input.GetAxis(InputAxis.Z);
        }

        private void OnActiveWindowChanged(RuntimeWindow window)
        {
            // Clears cursor and modes only if the window was active before, then records its new
            // state. Activation therefore starts from clean flags.
            if (m_component != null)
            {
                if (m_isActive)
                {
                    UpdateCursorState(false, false, false, false);
                    m_pan = false;
                    m_orbit = false;
                    m_freeMove = false;
                }
                m_isActive = m_component.IsWindowActive;
            }
        }

        private void OnMiddleButtonDoubleClick(IList<long> clicks)
        {
            // The click list is unused, and nothing checks window activity or isCameraControl
            // before focusing.
            SceneComponent.FocusUserAssetsContainer();
        }
    }
}
