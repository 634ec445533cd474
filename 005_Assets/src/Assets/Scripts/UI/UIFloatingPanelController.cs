/*
 * Shows, hides and moves a floating side panel owned by the local user and keeps its visibility in
 * sync over the network. The owner follows the global VRUI ShowSidePanel value: Toggle applies the
 * change locally and sends it under PanelVis, and remote copies apply received values through
 * InternalToggle. Visibility sets alpha, interactable and blocksRaycasts on the main canvas group
 * and each listed group. Every change stops dragging, and on the owner it also puts the panel back
 * in front of the camera. While _dragging is set, Update moves the panel along the pointer ray.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.UI
{
    public class UIFloatingPanelController : WelmeTor.UnityApp.Network.VRCNetBehaviour, IPointerDownHandler, IPointerUpHandler
    {

        private static readonly string KEY_VIS = "PanelVis";

        [SerializeField]
        private Transform _dragTarget;

        private bool _dragging = false;

        private PointerManager _pointer;

        [SerializeField]
        private CanvasGroup _canvasGroup;

        [SerializeField]
        private List<CanvasGroup> _canvasList;

        [SerializeField]
        private bool _vis;

        public bool IsBigPanelOpen
        {
            get { return _vis; }
        }

        private float _distance;
        private Vector3 _startPoint;
        private Vector3 _startPos;

        /// <summary>
        /// _pointer is fetched before base.Start. Copies owned by others are forced hidden and
        /// disabled, so Update never runs for them.
        /// </summary>
        protected override void Start()
        {
            _pointer = UserUIRoot.GetPointer(transform);
            base.Start();
            if (!IsMine())
            {
                InternalToggle(false);
                this.enabled = false;
                return;
            }
			ReactiveStruct.GetGlobalDict("VRUI")
                .GetValueAsObservable<bool>("ShowSidePanel")
                .Subscribe(a => Toggle(a))
                .AddTo(this);
        }

        private void Update()
        {
            if (!IsMine()) return;
            if (!_dragging) return;
            // Adds the offset between the point on the pointer ray at _distance and the grab point
            // to the panel's grab-time position; the panel also turns to match the pointer's
            // facing.
            var vector = _pointer.GetRay().GetPoint(_distance) - _startPoint;
            _dragTarget.position = _startPos + vector;
            _dragTarget.forward = _pointer.Origin.forward;
        }

        public void Toggle(bool vis) 
        {
            if (this.IsMine())
            {
                InternalToggle(vis);
                SyncValue<bool>(KEY_VIS, vis);
            }
        }

        /// <summary>
        /// _vis keeps the requested state even on non-owners, and that is what GetNetInitData
        /// sends, but non-owners always display the panel hidden.
        /// </summary>
        private void InternalToggle(bool vis)
        {
            _vis = vis;
            if (!this.IsMine())
            {
                vis = false;
            }
            foreach (var _canvas in _canvasList)
            {
                _canvas.alpha = vis ? 1 : 0;
                _canvas.interactable = vis;
                _canvas.blocksRaycasts = vis;
            }
            _canvasGroup.alpha = vis ? 1 : 0;
            _canvasGroup.interactable = vis;
            _canvasGroup.blocksRaycasts = vis;
            _dragging = false;
            if (IsMine())
            {
                ResetPos();
            }
        }

        private void ResetPos()
        {
            var cam = UserUIRoot.GetCamera(transform);

            var forward = new Vector3(cam.transform.forward.x, 0, cam.transform.forward.z).normalized;
            _dragTarget.forward = forward;
            // Puts the panel one unit ahead of the camera on the level forward direction, 0.15
            // below eye height. Example: a camera at (0, 1.6, 0) looking along +z puts it at (0,
            // 1.45, 1).
            _dragTarget.position = cam.transform.position + forward - Vector3.up * 0.15f;
        }

        /// <summary>
        /// The initial network state holds only the visibility flag under PanelVis.
        /// </summary>
        public override Dictionary<string, byte[]> GetNetInitData()
        {
            var data = new Dictionary<string, byte[]>();
            data.Add(KEY_VIS, Serialize(_vis));
            return data;
        }

        public override void OnRemoteReceiveUpdate(Dictionary<string, byte[]> receivedData)
        {
            byte[] value;
            if (receivedData.TryGetValue(KEY_VIS, out value))
            {
                InternalToggle(Deserialize<bool>(value));
            }
		}

        public void OnPointerDown(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Release ends any drag; only the owner's state changes.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (!IsMine())
            {
                return;
            }
            _dragging = false;
        }
    }
}
