/*
 * Shows a user's teleport landing marker, and while presenting in XR also shows markers for the
 * other XR users around the same point. The owning instance watches its Teleport component each
 * frame and syncs the visibility flag and position under two keys only when they change; remote
 * copies receive them in OnRemoteReceiveUpdate. Update creates the marker when missing, places and
 * resizes it from the head height, and keeps a pool of extra markers sized to the number of other
 * XR users. In the welcome room every marker is moved into model space and shrunk.
 */
using Mirror;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using WelmeTor.UnityApp;
using WelmeTor.UnityApp.Cave;
using WelmeTor.UnityApp.Network;
using WelmeTor.UnityApp.UI;

namespace WelmeTor.UnityApp
{
    public class TeleportPreview : VRCNetBehaviour
    {
        [SerializeField]
        private GameObject _previewPrefab;

        public GameObject _previewObj;

        /// <summary>
        /// One pooled marker per other XR user, grown and trimmed in Update.
        /// </summary>
        private Stack<GameObject> _otherUserPreview = new Stack<GameObject>();
        /// <summary>
        /// Set by the owner's update streams or by received network data; read every frame in
        /// Update.
        /// </summary>
        private bool _showPreview;
        private Vector3 _showPos;

        [SerializeField]
        private Material _otherUserMaterial;

        bool _isXR;

        private User _user;
        private Teleport _teleport;

        /// <summary>
        /// Network keys for the visibility flag and the position.
        /// </summary>
        private static readonly string TELE_PREVIEW_VIS = "TeleVis";
        private static readonly string TELE_PREVIEW_POS = "TelePos";

        //on start function.
        protected override void Start()
        {
            _isXR = GetComponentInParent<UserToolManager>().IsXR;
            _user = GetComponentInParent<User>();

            base.Start();
        }

        private void OnDisable()
        {
            if (_previewObj != null) //if preview has been initiated
            {
                _previewObj.SetActive(false);
            }

            foreach (GameObject g in _otherUserPreview)
            {
                if (g != null)
                {
                    g.SetActive(false);
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            //continuously Check if object exists (should be created initially) 
            if (_previewObj == null)
            {
                // Created when missing, so a destroyed marker is recreated on the next frame.
                _previewObj = Instantiate(_previewPrefab, this.transform);
            }

            //continuously Check value of showPreview boolean, if show and the user is the local user
            if (_showPreview)
            {
                // Remote copies always draw; the local user's copy draws only while the cursor is
                // in normal mode.
                if(_user != User.LocalInstance || (_user == User.LocalInstance && CursorSpriteManager.Instance.currentSpriteMode == CURSORSPRITE.NORMAL))
                {
                    // update some values for convenience
                    _isXR = GetComponentInParent<UserToolManager>().IsXR || ReactiveStruct.GetGlobalValue<string>("KBUI", "TeleportTarget") == "XR";

                    //Changes the content of the object accordingly.
                    //active
                    _previewObj.SetActive(true);

                    //transform with resizer
                    _previewObj.transform.position = _showPos + (_isXR ? Vector3.ProjectOnPlane(_user.XRRig.HeadLocalPos(), Vector3.up): Vector3.zero);
                    // Resize receives the gap between the target head height and the prefab's
                    // original head position: the user's real head height in XR, or UserHeight -
                    // 0.1 on desktop.
                    _previewObj.GetComponent<PreviewResizer>().Resize(new Vector3(0, (_isXR ? _user.XRRig.HeadLocalPos().y : ReactiveStruct.GetGlobalValue<float>("KBUI", "UserHeight") - 0.1f), 0) - _previewObj.GetComponent<PreviewResizer>().GetHeadOriginalLocalPosition());
                    RescalePreviewInModelview(_previewObj);

                    //Phase II. Other user preview.
                    var renderingEnable = _showPreview && _isXR && !User.LocalInstance.InWelcomeRoom && User.LocalInstance.RxPresenting.Value;
                    
                    //I. Get total number of users
                    var validUser = SessionManager.Instance.UserList.Where(x => x.IsXRUserPresent() && x != User.LocalInstance);

                    //II. delete or instantiate preview
                    if (_otherUserPreview.Count > validUser.Count())
                    {
                        // Makes the pool size match the number of other XR users; validUser is a
                        // deferred LINQ query, so it is re-run at every Count() and foreach.
                        int removeCount = _otherUserPreview.Count - validUser.Count();
                        for (int i = 0; i < removeCount; i++)
                        {
                            Destroy(_otherUserPreview.Pop());
                        }
                    }
                    else if (_otherUserPreview.Count < validUser.Count())
                    {
                        int addCount = validUser.Count() - _otherUserPreview.Count;
                        for (int i = 0; i < addCount; i++)
                        {
                            var obj = Instantiate(_previewPrefab, transform);
                            // Pooled markers use _otherUserMaterial on head and body to tell them
                            // apart from the user's own marker.
                            obj.GetComponent<PreviewResizer>().Head.GetComponent<MeshRenderer>().material = _otherUserMaterial;
                            obj.GetComponent<PreviewResizer>().Body.GetComponent<MeshRenderer>().material = _otherUserMaterial;
                            _otherUserPreview.Push(obj);
                        }
                    }

                    //III. set their position
                    foreach (var i in _otherUserPreview)
                    {
                        // All pooled markers share one state: visible only in XR, outside the
                        // welcome room, while presenting.
                        i.SetActive(renderingEnable);
                    }

                    // Stack.ToArray lists items in pop order, and markers are matched to users by
                    // position in this array.
                    var otherPreviewArray = _otherUserPreview.ToArray();
                    int total = 0;
                    foreach (var u in validUser)
                    {
                        if(u == User.LocalInstance) { continue; }
                        // Inactive markers are skipped without advancing total; since all markers
                        // share one state, either every user is placed or none is.
                        if (!otherPreviewArray[total].activeSelf) { continue; }

                        // Each marker sits at the shared destination, shifted by that user's
                        // horizontal head offset within their rig.
                        otherPreviewArray[total].transform.position = _showPos + Vector3.ProjectOnPlane(u.XRRig.HeadLocalPos(), Vector3.up);
                        otherPreviewArray[total].GetComponent<PreviewResizer>().Resize(u.XRRig.HeadLocalPos() - otherPreviewArray[total].GetComponent<PreviewResizer>().GetHeadOriginalLocalPosition());
                        RescalePreviewInModelview(otherPreviewArray[total]);
                        total++;
                    }

                    return;
                }
            }
            // Reached when the preview is hidden or the cursor check fails; every marker is
            // hidden.
            _previewObj.SetActive(false);
            foreach (GameObject g in _otherUserPreview)
            {
                g.SetActive(false);
            }
        }

        //rescale preview if is inside the modelview room
        private void RescalePreviewInModelview(GameObject obj)
        {
            // Welcome-room markers are converted into model coordinates and scaled to 0.1;
            // elsewhere the scale is reset to 1.
            if (User.LocalInstance.InWelcomeRoom)
            {
                obj.transform.position = BIMManager.Instance.NormalToModelPosition(obj.transform.position);
            }
            obj.transform.localScale = User.LocalInstance.InWelcomeRoom ? new Vector3(0.1f, 0.1f, 0.1f) : Vector3.one;
        }

        public override void OnRemoteReceiveUpdate(Dictionary<string, byte[]> receivedData)
        {
            base.OnRemoteReceiveUpdate(receivedData);

            if (receivedData.TryGetValue(TELE_PREVIEW_VIS, out var data))
            {
                // A remote marker shows only when the sender's flag is true and both the sending
                // user and the local user are in the welcome room.
                _showPreview = this.Deserialize<bool>(data) && (_user.InWelcomeRoom && User.LocalInstance.InWelcomeRoom);
            }

            if (receivedData.TryGetValue(TELE_PREVIEW_POS, out data))
            {
                _showPos = this.Deserialize<Vector3>(data);
            }
        }

        public override Dictionary<string, byte[]> GetNetInitData()
        {
            // Packs the current flag and position under the same keys that OnRemoteReceiveUpdate
            // reads.
            var data = new Dictionary<string, byte[]>();
            data.Add(TELE_PREVIEW_VIS, this.Serialize(_showPreview));
            data.Add(TELE_PREVIEW_POS, this.Serialize(_showPos));

            return data;
        }

        //When authority is started
        public override void OnStartAuthority()
        {
            base.OnStartAuthority();
            _teleport = GetComponent<Teleport>(); 

            // The first stream emits when "preview wanted and tool enabled" changes. The second
            // emits position changes only while the tool is enabled. Each emission is synced and
            // also stored locally so the owner's own Update uses it.
            AddSub(Observable.EveryUpdate().Where(_ => gameObject != null && gameObject.activeSelf && _teleport != null).Select(_ => _teleport._previewDisplayBool && _teleport.enabled).DistinctUntilChanged().Subscribe(a => { this.SyncValue(TELE_PREVIEW_VIS, a); _showPreview = a; }));
            AddSub(Observable.EveryUpdate().Where(_ => gameObject != null && gameObject.activeSelf && _teleport != null && _teleport.enabled).Select(_ => _teleport._previewLocation).DistinctUntilChanged().Subscribe(a => { this.SyncValue(TELE_PREVIEW_POS, a); _showPos = a; }));
        }
    }
}
