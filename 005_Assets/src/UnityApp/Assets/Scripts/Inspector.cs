using System;
using UnityEngine;
using UniRx;
using WelmeTor.UnityApp.UI.Scenes.Viewer;

namespace WelmeTor.UnityApp
{
    /// <summary>
    /// User Handling like picking up / selecting rendererObjects in the scene.
    /// </summary>
    public class Inspector : UserTool
    {
        #region Fields

        [SerializeField] private UserGenerateContent _selectedUserGenerateContent;

        /// <summary>
        /// If the user is moving
        /// </summary>
        private bool _moving;
        /// <summary>
        /// The target that is moved
        /// </summary>
        private GameObject _moveTarget;

        /// <summary>
        /// Target's position before moving
        /// </summary>
        private Vector3 _targetOriginalPos;
        /// <summary>
        /// Target's rotation before moving
        /// </summary>
        private Quaternion _targetOriginalRot;

        /// <summary>
        /// Ray the pointer originally pointed along
        /// </summary>
        private Ray _originalRay;

        /// <summary>
        /// Called when finish moving
        /// </summary>
        public Action OnMoveComplete;
        /// <summary>
        /// Called when moving, overrides default movement if set. Make sure to return moveTarget to original position when moving is canceled or ended.
        /// <para>PointerManager: PointerManager for use_</para>
        /// <para>GameObject: the target being moved_</para>
        /// </summary>
        public Action<PointerManager, GameObject> OnMoveUpdateOverride;

        /// <summary>
        /// watches the selected ugc so the pointer can detect if this tool has been "mooved" from.
        /// </summary>
        private IDisposable _ugcWatchSub;
        /// <summary>
        /// Fetched on the first enable only and kept across later disable and enable cycles.
        /// </summary>
        private HoverHandler _hoverHandler;
        #endregion
        protected override void OnEnable()
        {
            // Base enabling runs before the ownership check, so pointers are enabled for every
            // user.
            base.OnEnable(); // Important for user managers, because it enables the pointers.
            if (!IsMine())
            {
                return;
            }
            if (_hoverHandler != null)
            {
                return;
            }
            _hoverHandler = HoverHandlerManager.Instance.GetHoverHandler();
        }
        #region MonoMethods
        // Update is called once per frame
        protected void Update()
        {
            if (!IsMine())
            {
                return;
            }
            if (_moving)
            {
                // Hover is cleared every frame while moving, so no hover highlight appears during
                // a move.
                _hoverHandler.ClearHoverImmediate();
                // Use custom function instead
                if (OnMoveUpdateOverride != null)
                {
                    // The override replaces the default placement entirely, including any reset
                    // when there is no hit.
                    OnMoveUpdateOverride(_pointerManager, _moveTarget);
                    return;
                }
                else if (_moveTarget != null && _moveTarget.activeSelf)
                {
                    // XOR clears the UserGenerateContent bit only while _effectiveLayer contains
                    // it. If it does not, the bit is added instead. Colliders on the target are
                    // already disabled, so the ray does not hit the target itself.
                    int layerMask = _effectiveLayer ^ (1 << LayerMask.NameToLayer("UserGenerateContent"));
                    RaycastHit hit;
                    if (!_pointerManager.GetRaycastHit(out hit, false, true, layerMask) || OnUIOrLocked())
                    {
                        // With no hit, or with the pointer over UI or locked, the target snaps
                        // back to its start position every frame.
                        ResetMovingPos();
                    }
                    else
                    {
                        // Only the position follows the hit point. The rotation stays as it was.
                        _moveTarget.transform.position = hit.point;
                    }
                }
            }
            else
            {
                // Escape clears the selection only on desktop and only while the user is not
                // typing.
                if (!_isXR && Input.GetKeyUp(KeyCode.Escape) && !DesktopUser.Instance.Texting)
                {
                    ClearElement(true);
                    ClearIssue();
                    ClearUGC();

                }
                HandleHover();

            }

        }

        private void HandleHover()
        {
            if (OnUIOrLocked() || (_isXR && (_user.XRRig.IsFlying || _user.XRRig.IsTeleporting)) || (!_isXR && DesktopUser.Instance.CursorLocked))
            {
                _hoverHandler.ClearHoverImmediate();
                return;
            }
            // The return value is ignored. Hover receives the hit struct even when nothing was
            // hit.
            _pointerManager.GetRaycastHit(out RaycastHit hit);
            _hoverHandler.Hover(hit);
        }

        protected void OnDisable()
        {
            if (!IsMine())
            {
                return;
            }
            _hoverHandler.ClearHoverImmediate();
            ClearElement(false);
            ClearUGC();
        }

        #endregion MonoMethods

        /// <summary>
        /// Touch input acts on release and skips cancelled releases. Other input acts on press in
        /// ButtonPressed, so each input triggers exactly one interaction.
        /// </summary>
        public override void ButtonReleased(bool fromTouch, bool cancel)
        {
            if (!IsMine())
            {
                return;
            }
            base.ButtonReleased(fromTouch, cancel);
            if (!fromTouch)
            {
                return;
            }
            if (cancel)
            {
                return;
            }
            ToolInteraction();
        }

        public override void ButtonPressed(bool fromTouch)
        {
            if (!IsMine())
            {
                return;
            }
            base.ButtonPressed(fromTouch);
            if (fromTouch)
            {
                return;
            }
            ToolInteraction();
        }

        private void ClearElement(bool syncDB = true)
        {
            // An index of -1 clears the element selection.
            _user.SelectElement(-1);
        }

        private void ClearIssue()
        {
            _user.RxSelectedIssueId.Value = null;
            UIIssuePin.HighlightPin(null);
        }

        #region PublicMethods
        private void ToolInteraction()
        {
            //moving behavior: if user is holding object and press ball, place object permanently
            _pointerManager.GetRaycastHit(out RaycastHit hit);
            // While moving, any collider hit commits the current position. This check runs before
            // ValidHit, so it takes priority over selecting.
            if (_moving && hit.collider != null)
            {
                StopMoving(true);
                return;
            }
            //clicking on nothing behavior: if user clicks on nothing, clear info holder
            if (!ValidHit(hit))
            {
                dialogueController.CallDialogue("No object selected, clear infomation holder.", 1f);
                ClearElement(true);
                ClearUGC();
                return;
            }

            var layer = hit.collider.gameObject.layer;
            if (layer == LayerMask.NameToLayer("UserGenerateContent") || layer == LayerMask.NameToLayer("WalkableUGC"))
            {
                ClearElement(true);
                UserGenerateContent ugc = hit.collider.GetComponentInParent<UserGenerateContent>();
                // Comment UGC is not selected as UGC. It goes through the issue pin path instead.
                if (ugc != null && ugc.Type != UserGenerateContent.UGCType.Comment)
                {
                    _user.SelectUGC(ugc.Guid);
                    ClearIssue();
                }
                else
                {
                    ClearUGC();
                    if (hit.collider.gameObject.GetComponentInParent<UIIssuePin>())
                    {
                        UIIssuePin _uiIssuePin = hit.collider.gameObject.GetComponentInParent<UIIssuePin>();
                        _user.RxSelectedIssueId.Value = _uiIssuePin._issue.ID;
                        UIIssuePin.HighlightPin(_uiIssuePin._issue);

                    }
                    else
                    {
                        ClearIssue();
                    }
                }
            }
            else
            {
                ClearIssue();
                // A hit that maps to a BIM group selects that element. Otherwise the element
                // selection is cleared.
                if (BIMManager.TryGetGroupIDFromRaycastHit(hit, out int groupID))
                {
                    ClearUGC();
                    _user.SelectElement(groupID);
                    return;
                }
                ClearElement(true);
            }
        }
        /// <summary>
        /// Object Move Mode.
        /// If OnMoveUpdateOverride is null this object will be moved by default
        /// </summary>
        /// <param name="moveTarget">Target for OnMoveUpdateOverride</param>
        public void StartMoving(GameObject moveTarget)
        {
            if (!IsMine())
            {
                return;
            }
            // The tool is enabled so that Update runs the movement each frame.
            if (!enabled)
            {
                enabled = true;
            }

            _moving = true;
            _moveTarget = moveTarget;
            _targetOriginalPos = moveTarget.transform.position;
            _targetOriginalRot = moveTarget.transform.rotation;
            Transform tracedFrom = _pointerManager.Origin;
            _originalRay = new Ray(tracedFrom.position, _targetOriginalPos - tracedFrom.position);
            //Disable colliders of moveTarget and its children
            Collider[] colliders = _moveTarget.GetComponentsInChildren<Collider>();
            for (int i = 0; i < colliders.Length; i++)
            {
                colliders[i].enabled = false;
            }

            // When TakeWhile's predicate first fails, the stream completes, and completion stops
            // moving without keeping the new position. AddTo disposes the subscription if
            // moveTarget is destroyed.
            _ugcWatchSub = _user.RxSelectedUGCGuid.DistinctUntilChanged().TakeWhile(a => a == _user.SelectedUGCGuid)
                .Subscribe((_) => { }, () => { StopMoving(); })
                .AddTo(moveTarget);
        }

        /// <summary>
        /// Object stop Moving.
        /// Will call OnMoveComplete if complete is true.
        /// </summary>
        /// <param name="complete">True if the current state of moveTarget should be preserved,
        /// <br> Prevents resetting movingPos</br></param>
        public void StopMoving(bool complete = false)
        {
            if (!IsMine())
            {
                return;
            }
            // Cleanup runs only when a target exists. A repeated call only clears _moving.
            _moving = false;
            if (_moveTarget != null)
            {
                if (!complete)
                {
                    ResetMovingPos();
                }
                else if (OnMoveComplete != null)
                {
                    // OnMoveComplete runs before the colliders are re-enabled and before the
                    // callbacks are cleared.
                    OnMoveComplete();
                }
                //Enable colliders of moveTarget and its children
                Collider[] colliders = _moveTarget.GetComponentsInChildren<Collider>();
                for (int i = 0; i < colliders.Length; i++)
                {
                    colliders[i].enabled = true;
                }

                _ugcWatchSub?.Dispose();
                _ugcWatchSub = null;
                _moveTarget = null;
                // Both callbacks are cleared, so each move needs them set again. Otherwise the
                // next move uses the default placement.
                OnMoveComplete = null;
                OnMoveUpdateOverride = null;
            }
        }

        /// <summary>
        /// Requires a non-null _moveTarget. The shown callers only reach this while a target is
        /// set.
        /// </summary>
        public void ResetMovingPos()
        {
            if (!IsMine())
            {
                return;
            }

            _moveTarget.transform.position = _targetOriginalPos;
            _moveTarget.transform.rotation = _targetOriginalRot;
        }

        public bool IsMovingObject()
        {
            return _moving;
        }

        #endregion PublicMethods

        private void ClearUGC()
        {
            // An empty Guid clears the UGC selection, and an active move is abandoned with the
            // position reset.
            _user.SelectUGC("");
            if (_moving)
            {
                StopMoving(false);
            }
        }
    }
}
