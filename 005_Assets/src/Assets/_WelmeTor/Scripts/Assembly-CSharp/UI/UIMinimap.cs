/*
 * Draws a top-down map panel for the local user's UI from cached map tiles, with markers for other
 * users, for located comments and issues and, on the big map, for the local user. Start runs only
 * on the locally owned UI; it subscribes to session, setting and content streams and then enables
 * or disables the component, which switches Update on and off. Each late update moves and rotates
 * the map from the camera and lists the tiles needed to cover the panel. Update then assigns the
 * tile sprites, moves the markers and handles zoom and panning, and a click on the map moves the
 * user to the clicked point.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WelmeTor.Viewer;
using UniRx;
using WelmeTor.UGC;

namespace WelmeTor.UnityApp.UI
{
    /// <summary>
    /// UI for minimap interactions
    /// </summary>
    public class UIMinimap : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        /// <summary>
        /// Moved by the inverse of the viewed world X/Z position; tiles and markers are parented
        /// here and positioned in world units.
        /// </summary>
        [SerializeField]
        private RectTransform _mapPositionTarget = null;
        /// <summary>
        /// Rotated to the camera heading and scaled by 256 / 2^_scaleLevel, which turns world units
        /// into panel units.
        /// </summary>
        [SerializeField]
        private RectTransform _mapRotationTarget = null;
        [SerializeField]
        private RectTransform _cursor = null;
        [SerializeField]
        private RectTransform _localUserRep = null;
        /// <summary>
        /// Marker instantiated for each located comment, issue or hub issue.
        /// </summary>
        [SerializeField]
        private UIMinimapCommentRep _commentRepPrefab = null;
        [SerializeField]
        private Button _commentToggle = null;
        [SerializeField]
        private Image _commentToggleIcon;
        /// <summary>
        /// Whether comment markers are shown; flipped by ToggleComments and read by
        /// HandleCommentVisbility.
        /// </summary>
        [SerializeField]
        private bool _commentVis;
        [SerializeField]
        private Button _zoomOut = null;
        [SerializeField]
        private Button _zoomIn = null;
        [SerializeField]
        private GameObject _zoomButtonHolder = null;
        [SerializeField]
        private GameObject _userRepPrefab = null;
        /// <summary>
        /// The big map stays north-up, is centred on _mapOffset, pans with the middle mouse button
        /// and shows the local user marker.
        /// </summary>
        [SerializeField]
        private bool _bigMap;

        /// <summary>
        /// Zoom exponent: one world unit spans 256 / 2^_scaleLevel panel units, so lower values
        /// zoom in; at 4 that is 16 units per metre. The wheel can leave it fractional.
        /// </summary>
        [SerializeField]
        private float _scaleLevel = 4f;
        /// <summary>
        /// Log2 of 1.5 times the larger scene side; a 100 x 60 bound gives log2(150) ≈ 7.23. Every
        /// zoom path clamps to this, the wheel on the big map to 2 below it.
        /// </summary>
        [SerializeField]
        private float _maxScaleLevel { get { return Mathf.Log(Mathf.Max(BIMManager.Instance.SceneBound.size.x, BIMManager.Instance.SceneBound.size.z) * 1.5f, 2); } }

        /// <summary>
        /// Tiles needed in the current frame, rebuilt by SetMapPosition each late update; LoadTiles
        /// frees any tile not in this list.
        /// </summary>
        private List<TileKey> _currentKeys;
        /// <summary>
        /// Tile images that exist now, including stale ones that are kept until every needed tile
        /// has a sprite.
        /// </summary>
        private Dictionary<TileKey, GameObject> _currentTiles = new Dictionary<TileKey, GameObject>();

        private Dictionary<User, GameObject> _remoteUserRep = new Dictionary<User, GameObject>();

        /// <summary>
        /// Comment markers keyed by comment guid or hub issue ID, so add, update and delete events
        /// can find the same marker.
        /// </summary>
        private Dictionary<string, UIMinimapCommentRep> _commentRep = new Dictionary<string, UIMinimapCommentRep>();

        private User _user;
        private bool _hover = false;
        /// <summary>
        /// Big-map centre in world units: x holds world X and y holds world Z.
        /// </summary>
        private Vector2 _mapOffset = new Vector2(0,0);

        private bool _isXR;
        /// <summary>
        /// Set from outside; while true the map cursor is hidden and clicks on the panel are
        /// ignored.
        /// </summary>
        public bool HoverChild = false;
        public GameObject _instructionScreen;

        /// <summary>
        /// Each of these four holds the instance that most recently ran Start with that XR and
        /// big-map combination.
        /// </summary>
        public static UIMinimap KBVersion; //static instance 
        public static UIMinimap KBVersionBIG; //static instance 
        public static UIMinimap VRVersion; //static instance 
        public static UIMinimap VRVersionBIG; //static instance 


        void Start()
        {
            // UI that does not belong to the local user stays inert; Update makes the same check.
            if (!UserUIRoot.IsMine(transform)) return;

            _user = GetComponentInParent<User>();
            _isXR = UserUIRoot.IsXR(transform);   
            
            
            if (_isXR)
            {
                if (_bigMap)
                {                
                    VRVersionBIG = this;
                }
                else
                {
                    VRVersion = this;
                }
            }
            else
            {

                if (_bigMap)
                {
                    KBVersionBIG = this;
                }
                else
                {
                    KBVersion = this;
                }
            }



            // Zoom-in lowers the exponent and zoom-out raises it, each by one whole step and
            // clamped to [0, _maxScaleLevel].
            if (_zoomIn != null && _zoomButtonHolder != null)
            {
                _zoomButtonHolder.SetActive(true);
                _zoomIn.OnClickAsObservable().Subscribe(_ => 
                {
                    _scaleLevel = Mathf.Clamp(_scaleLevel - 1, 0, _maxScaleLevel);
                }).AddTo(this);

                _zoomOut.OnClickAsObservable().Subscribe(_ =>
                {
                    _scaleLevel = Mathf.Clamp(_scaleLevel + 1, 0, _maxScaleLevel);
                }).AddTo(this);
            }

            // Sets the starting zoom: 4 for the small map, floor(_maxScaleLevel - 2) for the big
            // one, e.g. 5 for a maximum of 7.23.
            if (!_bigMap)
            {
                _scaleLevel = 4;
            }
            else
            {
                _scaleLevel = Mathf.FloorToInt(_maxScaleLevel - 2);
            }

            // DoOnSubscribe first adds a marker for every user already in the list, then each
            // later addition other than the local user and any user that already has a marker.
            SessionManager.Instance.UserList.ObserveAdd().Select(a => a.Value).Where(a => a != User.LocalInstance && !_remoteUserRep.ContainsKey(a)).DoOnSubscribe(() =>
            {
                foreach (var user in SessionManager.Instance.UserList)
                {
                    HandleUserJoined(user);
                }
            }).Subscribe(a =>
            {
                HandleUserJoined(a);
            }).AddTo(this);

            SessionManager.Instance.UserList.ObserveRemove().Select(a => a.Value).Where(a => a != User.LocalInstance && _remoteUserRep.ContainsKey(a)).Subscribe(a =>
            {
                HandleUserLeft(a);
            }).AddTo(this);

            // The map is active outside the welcome room, and for the small map only while the
            // side panel setting is on. DistinctUntilChanged passes only changes, so enabled and
            // the zoom buttons are set once per transition.
            Observable.EveryUpdate().Select(_ => !_user.InWelcomeRoom && (_bigMap ||
                ReactiveStruct.GetGlobalValue<bool>(_isXR? "VRUI" : "KBUI", "ShowSidePanel"))).DistinctUntilChanged().Subscribe(a =>
                {
                    enabled = a;

                    if (_zoomIn != null)
                    {
                        _zoomIn.interactable = a;
                        _zoomOut.interactable = a;
                    }
                }).AddTo(this);



            if (!_bigMap)
            { 
                // The small map shows its instruction screen only while the user is in the welcome
                // room.
                Observable.EveryUpdate().Select(_ => _user.InWelcomeRoom).DistinctUntilChanged().Subscribe(a =>
                {
                     _instructionScreen.SetActive(a);
                }).AddTo(this);
            }

            // Runs after the camera moves each frame. The Where test is needed because
            // EveryLateUpdate keeps firing while the component is disabled.
            Observable.EveryLateUpdate().Where(_ => enabled).Select(_ => UserUIRoot.GetCamera(transform).transform).Subscribe(a =>
            {


                if (_bigMap)
                {
                   
                    // The big map keeps the camera height but centres on the pan offset, with a
                    // fixed forward so north stays up.
                    SetMapPosition(new Vector3(_mapOffset.x, a.position.y, _mapOffset.y), Vector3.forward);
                    HandleLocalUserPosition(a);
                }
                else
                {

                    // The small map follows the camera position and turns with its heading.
                    SetMapPosition(a.position, a.forward);
                }

                if (_commentToggle != null)
                {
                    HandleCommentVisbility(a.position);
                }
            }).AddTo(this);

            if (!GlobalData.Options.IsStandalone)
            {
                // Tints the local user marker with the user's colour and about 78% of its alpha,
                // once when subscribing and again on each colour change.
                Observable.EveryUpdate().Select(_ => User.LocalInstance.userColor.Value).DistinctUntilChanged().DoOnSubscribe(() =>
                {
                    var color = User.LocalInstance.GetUserColor(User.LocalInstance.userColor.Value);
                    _localUserRep.GetComponentInChildren<Image>().color = new Color(color.r, color.g, color.b, color.a * 0.784313774f);
                }).Subscribe(a =>
                {
                    var color = User.LocalInstance.GetUserColor(a);
                    _localUserRep.GetComponentInChildren<Image>().color = new Color(color.r, color.g, color.b, color.a * 0.784313774f);
                }).AddTo(this);
            }

            if (_commentToggle != null)
            {

                _commentToggle.OnClickAsObservable().Subscribe(_ =>
                {
                    ToggleComments();
                }).AddTo(this);

                // UGC issue events are handled only when no backend hub is selected; hub issues
                // come from issueDictionary below.
                UGCManager.Instance.GetAddStream<Issue>().Subscribe(x =>
                {
                    if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
                    {
                        HandleNewComment(x.Key._id, x.Key.uid, x.Value);
                    }
                }).AddTo(this);
                UGCManager.Instance.GetChangesStream<Issue>().Subscribe(x =>
                {
                    if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
                    {
                        HandleCommentUpdate(x.Key._id, x.Key.uid, x.Value);
                    }
                }).AddTo(this);
                UGCManager.Instance.GetRemoveStream<Issue>().Subscribe(x =>
                {
                    if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
                    {
                        HandleCommentDeleted(x.Key._id);
                    }
                }).AddTo(this);

                // Existing hub issues get markers first, then add, replace and remove events on
                // the dictionary keep them in step.
                foreach(var hubIssue in UGCManager.Instance.issueDictionary)
                {
                    HandleNewComment(hubIssue.Value);
                }
                UGCManager.Instance.issueDictionary.ObserveAdd().Subscribe(x =>
                {
                    HandleNewComment(x.Value);
                }).AddTo(this);
                UGCManager.Instance.issueDictionary.ObserveReplace().Subscribe(x =>
                {
                    HandleCommentUpdate(x.Key, x.NewValue);
                }).AddTo(this);
                UGCManager.Instance.issueDictionary.ObserveRemove().Subscribe(x =>
                {
                    HandleCommentDeleted(x.Key);
                }).AddTo(this);
                _commentToggleIcon.sprite = _commentVis ? Resources.Load<Sprite>("UI Graphics/EnableComment") : Resources.Load<Sprite>("UI Graphics/DisableComment");
            }

            // Sets the same enabled state the per-frame stream computes, so the first frame
            // already matches the settings.
            enabled = (_user.InWelcomeRoom == false && (_bigMap || ReactiveStruct.GetGlobalValue<bool>(_isXR ? "VRUI" : "KBUI", "ShowSidePanel")));
        }

        void Update()
        {
            if (!UserUIRoot.IsMine(transform)) return;
            HandleCursorPos();
            HandleWheelZoom();
            HandleUserPosition();            

            // Runs before the next late update, so it works on the keys that SetMapPosition built
            // in the previous frame. On the first frame _currentTiles is still empty, so the null
            // _currentKeys is not read.
            LoadTiles();

            if (!_bigMap) return;

            HandlePanning();
        }


        /// <summary>
        /// Flips comment visibility and swaps the toggle icon; the markers themselves change in the
        /// next HandleCommentVisbility pass.
        /// </summary>
        public void ToggleComments()
        {
            _commentVis = !_commentVis;
            _commentToggleIcon.sprite = _commentVis ? Resources.Load<Sprite>("UI Graphics/EnableComment") : Resources.Load<Sprite>("UI Graphics/DisableComment");
        }

        /// <summary>
        /// Returns the big map to its starting centre and zoom.
        /// </summary>
        public void ResetMap()
        {
            _mapOffset = new Vector2(0,0);
            _scaleLevel = Mathf.FloorToInt(_maxScaleLevel - 2);
        }

        /// <summary>
        /// Big map only: this marker is placed in panel units rather than under the map target, so
        /// the world offset from the map centre is scaled by hand. At level 5 the factor is 8, so a
        /// user at X = 12 with an offset X of 4 is drawn at 64.
        /// </summary>
        void HandleLocalUserPosition(Transform target)
        {
            float distMultiplier = 256 / Mathf.Pow(2, _scaleLevel);

            _localUserRep.anchoredPosition = new Vector2((target.position.x - _mapOffset.x) * distMultiplier, (target.position.z - _mapOffset.y) * distMultiplier);
            _localUserRep.localRotation = Quaternion.Euler(0, 0, -target.eulerAngles.y);
            _localUserRep.gameObject.SetActive(true);
        }

        /// <summary>
        /// Shows the map cursor at the pointer while it hovers the panel, no child hides the map
        /// and the cursor sprite is in its normal mode.
        /// </summary>
        void HandleCursorPos()
        {
            if (_cursor == null) return;
            if (!_isXR)
            {
                CursorSpriteManager.Instance.isHovering = HoverChild;
            }

            if (_hover && !HoverChild && CursorSpriteManager.Instance.currentSpriteMode == CURSORSPRITE.NORMAL)
            {
                _cursor.gameObject.SetActive(true);

                
                Vector2 screenPoint;
                if (UserUIRoot.ScreentToLocalPointInRect(GetComponent<RectTransform>(), out screenPoint))
                {
                    _cursor.anchoredPosition = screenPoint;
                }
            }
            else
            {
                _cursor.gameObject.SetActive(false);
            }
        }

        void HandlePanning()
        {
            // Does nothing when the pointer is ignoring UI.
            if (UserUIRoot.GetPointer(transform).IgnoreUI()) return;

            bool shouldPan = false;

            // Remembers where the middle button went down so the first drag frame measures from
            // there and not from an old position.
            if (_hover && Input.GetMouseButtonDown(2))
            {
                _lastMousePos = Input.mousePosition;
            }

            //Check from clickbutton
            if (_hover && Input.GetMouseButton(2))
            {
                shouldPan = true;
            }

            //do the panning
            if (shouldPan)
            {
                Vector3 mousePos = Input.mousePosition;
                Vector3 delta = mousePos - _lastMousePos;

                // Screen pixels are turned into world units by the inverse of the map scale; at
                // level 6 one pixel is 0.25 units, so a 40-pixel drag moves the centre 10 units.
                float distMultiplier = Mathf.Pow(2, _scaleLevel) / 256;

                // The offset is subtracted so the map content follows the mouse.
                _mapOffset -= new Vector2(delta.x, delta.y) * distMultiplier;

                _lastMousePos = mousePos;
            }
        }

        /// <summary>
        /// Desktop only, and only while hovering the panel.
        /// </summary>
        void HandleWheelZoom()
        {
            if (_isXR) return;
            if (!_hover) return;
            // The scroll axis is negated so scrolling up lowers the exponent, which zooms in.
            float a = -Input.GetAxis("Mouse ScrollWheel");
            // Scales the zoom rate by frame time and clamps it to [0, max], or to [0, max - 2] on
            // the big map.
            _scaleLevel = Mathf.Clamp(_scaleLevel + a * Time.deltaTime * 50, 0, _maxScaleLevel - (_bigMap? 2 : 0));

        }

        /// <summary>
        /// Builds the map view for a world position and heading, then creates a tile image for each
        /// needed key that has none yet.
        /// </summary>
        void SetMapPosition(Vector3 worldPos, Vector3 forward)
        {
            Vector2 posXZ = new Vector2(worldPos.x, worldPos.z);
            _mapPositionTarget.anchoredPosition = -posXZ;

            // Heading is the signed yaw from world forward, ignoring pitch; rotating the map by it
            // keeps the view direction pointing up on the panel.
            float camAngle = Vector3.SignedAngle(Vector3.forward, new Vector3(forward.x, 0, forward.z), Vector3.up);
            _mapRotationTarget.localEulerAngles = new Vector3(0, 0, camAngle);

            _mapRotationTarget.localScale = new Vector3(256 / Mathf.Pow(2, _scaleLevel), 256 / Mathf.Pow(2, _scaleLevel), 1);

            // Tiles use the nearest whole zoom level, while the map scale above uses the exact,
            // possibly fractional, level.
            TileKey centerKey = TileKey.FromWorldPos(worldPos, Mathf.RoundToInt(_scaleLevel));
            centerKey.RenderMethod = TileRenderMethod.TopdownCamera;
            centerKey.WithGrid = ReactiveStruct.GetGlobalValue<bool>(_isXR? "VRUI": "KBUI", "ShowGrid");

            _currentKeys = GetKeys(centerKey);

            foreach (TileKey tk in _currentKeys)
            {
                if (!_currentTiles.ContainsKey(tk))
                {
                    // A new tile is a unit-sized image scaled by 2^ScaleLevel world units; it
                    // stays fully transparent until LoadTiles gives it a sprite.
                    UnityEngine.UI.Image img = new GameObject().AddComponent<UnityEngine.UI.Image>();
                    img.name = "[" + tk.RenderMethod + "]" + "[" + tk.ScaleLevel + "]" + "[" + tk.TilePos + "]";
                    img.transform.SetParent(_mapPositionTarget.transform, false);
                    img.GetComponent<RectTransform>().anchoredPosition = new Vector2(tk.ToWorldPos().x, tk.ToWorldPos().z);
                    img.GetComponent<RectTransform>().sizeDelta = Vector2.one;
                    img.GetComponent<RectTransform>().localScale = new Vector3(Mathf.Pow(2, (float)tk.ScaleLevel), Mathf.Pow(2, (float)tk.ScaleLevel), 1);
                    img.color = new Color(0, 0, 0, 0);
                    _currentTiles[tk] = img.gameObject;
                }
            }
        }

        /// <summary>
        /// Requests a sprite from the tile cache for each needed tile every frame, showing it
        /// opaque once it is loaded and transparent until then.
        /// </summary>
        void LoadTiles()
        {
            List<TileKey> keysToRemove = new List<TileKey>();
            bool allSpritesLoaded = true;

            foreach (KeyValuePair<TileKey, GameObject> kp in _currentTiles)
            {
                if (!_currentKeys.Contains(kp.Key))
                {
                    keysToRemove.Add(kp.Key);
                }
                else
                {
                    kp.Value.GetComponent<UnityEngine.UI.Image>().sprite = MiniMapTileCache.Instance.RequestTile(kp.Key);
                    if(kp.Value.GetComponent<UnityEngine.UI.Image>().sprite == null)
                    {
                        allSpritesLoaded = false;
                        kp.Value.GetComponent<UnityEngine.UI.Image>().color = new Color(0, 0, 0, 0);
                    }
                    else
                    {
                        kp.Value.GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 1);
                    }
                }
            }

            // Stale tiles are destroyed only after every needed tile has a sprite, so the old
            // tiles stay on screen while new ones load.
            if (!allSpritesLoaded) return;

            foreach (TileKey tk in keysToRemove)
            {
                Destroy(_currentTiles[tk]);
                _currentTiles.Remove(tk);
            }
        }

        /// <summary>
        /// retrieve necessary keys to cover minimap panel
        /// The minimap panel must not rotate in local space
        /// </summary>
        /// <param name="centerKey"></param>
        /// <returns></returns>
        List<TileKey> GetKeys(TileKey centerKey)
        {
            List<TileKey> keys = new List<TileKey>();
            keys.Add(centerKey);

            // Corners of this panel's rect, moved into map-target space, where x and y are world X
            // and Z.
            Rect recSize = GetComponent<RectTransform>().rect;

            //check how many tiles is required to fill the panel
            Vector3[] points = new Vector3[4];
            points[0] = (_mapPositionTarget.transform.worldToLocalMatrix * transform.localToWorldMatrix).MultiplyPoint(new Vector2(recSize.xMax, recSize.yMax));
            points[1] = (_mapPositionTarget.transform.worldToLocalMatrix * transform.localToWorldMatrix).MultiplyPoint(new Vector2(recSize.xMax, recSize.yMin));
            points[2] = (_mapPositionTarget.transform.worldToLocalMatrix * transform.localToWorldMatrix).MultiplyPoint(new Vector2(recSize.xMin, recSize.yMax));
            points[3] = (_mapPositionTarget.transform.worldToLocalMatrix * transform.localToWorldMatrix).MultiplyPoint(new Vector2(recSize.xMin, recSize.yMin));

            //convert 2d position to 3d
            for (int i = 0; i < 4; i++)
            {
                // Swaps y and z so the corners line up with the X/Z coordinates that TestOverLap
                // compares against tile corners.
                points[i] = new Vector3(points[i].x, points[i].z, points[i].y);
            }

            // Grows rings of tiles around the centre key until a ring has no tile overlapping the
            // panel; the loop stops before ring 10, so at most 9 rings are added.
            int layer = 1;
            bool stop = false;
            while (!stop && layer < 10) //only test 10 layers
            {
                stop = true;
                //Loop through to find next points that will be required
                List<TileKey> tksInRange = TestSurrounding(layer, centerKey, points);
                if (tksInRange.Count > 0)
                {
                    keys.AddRange(tksInRange);
                    stop = false;
                    layer++;
                }
            }

            return keys;
        }

        /// <summary>
        /// Returns the tiles of square ring number layer around the centre at the same height and
        /// settings that overlap the quad; ring 1 has 8 candidates and ring 2 has 16.
        /// </summary>
        List<TileKey> TestSurrounding(int layer, TileKey centerKey, Vector3[] quad)
        {
            List<TileKey> tksRes = new List<TileKey>();
            for (int i = -layer; i <= layer; i++)
            {
                for (int j = -layer; j <= layer; j++)
                {
                    // Skips inner cells, which keeps only those with |i| or |j| equal to layer,
                    // the outer border of the square.
                    if (Mathf.Abs(i) != layer && Mathf.Abs(j) != layer) continue;
                    TileKey tk = new TileKey()
                    {
                        ScaleLevel = centerKey.ScaleLevel,
                        RenderMethod = centerKey.RenderMethod,
                        TilePos = new Vector3Int(centerKey.TilePos.x + i, centerKey.TilePos.y, centerKey.TilePos.z + j),
                        WithGrid = centerKey.WithGrid
                    };
                    if (TestOverLap(tk, quad))
                    {
                        tksRes.Add(tk);
                    }
                }
            }

            return tksRes;
        }

        /// <summary>
        /// check if a given quad is overlapping the tilekey
        /// </summary>
        /// <param name="tk"></param>
        /// <param name="quad"></param>
        /// <returns></returns>
        bool TestOverLap(TileKey tk, Vector3[] quad)
        {
            // Treats the corner at (1,1) as the upper and the one at (0,0) as the lower X/Z bound
            // in the tests below.
            Vector3 corner1 = tk.CornerWorldPos(Vector2.one);
            Vector3 corner2 = tk.CornerWorldPos(Vector2.zero);

            //Test point inside tilekey
            foreach (Vector3 p in quad)
            {
                // Catches a panel corner lying inside the tile, which covers panels smaller than a
                // tile.
                if (p.x <= corner1.x && p.x >= corner2.x && p.z <= corner1.z && p.z >= corner2.z)
                {
                    return true;
                }
            }

            Vector3 corner3 = tk.CornerWorldPos(new Vector2(1, 0));
            Vector3 corner4 = tk.CornerWorldPos(new Vector2(0, 1));


            //test point inside quad
            if (VRCMathUtil.PointInTriangle(corner1, quad[0], quad[1], quad[2]) || VRCMathUtil.PointInTriangle(corner1, quad[1], quad[2], quad[3]))
            {
                return true;
            }

            if (VRCMathUtil.PointInTriangle(corner2, quad[0], quad[1], quad[2]) || VRCMathUtil.PointInTriangle(corner2, quad[1], quad[2], quad[3]))
            {
                return true;
            }

            if (VRCMathUtil.PointInTriangle(corner3, quad[0], quad[1], quad[2]) || VRCMathUtil.PointInTriangle(corner3, quad[1], quad[2], quad[3]))
            {
                return true;
            }

            if (VRCMathUtil.PointInTriangle(corner4, quad[0], quad[1], quad[2]) || VRCMathUtil.PointInTriangle(corner4, quad[1], quad[2], quad[3]))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a hidden marker for a remote user; HandleUserPosition shows it once it has been
        /// placed.
        /// </summary>
        void HandleUserJoined(User user)
        {
            if (user == User.LocalInstance)
            {
                return;
            }

            GameObject go = Instantiate(_userRepPrefab);
            go.SetActive(false);

            // Keeps the marker tint in step with the user's colour by polling every frame; the
            // first value is applied on subscribe.
            Observable.EveryUpdate().Select(_ => user.userColor.Value).DistinctUntilChanged().DoOnSubscribe(() =>
            {
                var color = User.LocalInstance.GetUserColor(user.userColor.Value);
                go.GetComponentInChildren<Image>().color = new Color(color.r, color.g, color.b, color.a * 0.784313774f);
            }).Subscribe(a =>
            {
                var color = User.LocalInstance.GetUserColor(a);
                go.GetComponentInChildren<Image>().color = new Color(color.r, color.g, color.b, color.a * 0.784313774f);
            }).AddTo(this);

            // Shows the user's initials and updates them when the name changes.
            Observable.EveryUpdate().Select(_ => user.RxUserName.Value).DistinctUntilChanged().DoOnSubscribe(() =>
            {
                go.GetComponentInChildren<Text>().text = GetInitials(user.RxUserName.Value);
            }).Subscribe(a =>
            {
                go.GetComponentInChildren<Text>().text = GetInitials(a);
            }).AddTo(this);

            go.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ =>
            {
                OnListItemClick(user);
            }).AddTo(this);

            go.transform.SetParent(_mapPositionTarget.transform, false);


            // Uses the XR rig neck when the user is in XR, otherwise the desktop camera.
            Vector3 pos = user.IsXRUserPresent() ? user.XRRig.Neck.position : user.KBCam.transform.position;
            Quaternion rot = user.IsXRUserPresent() ? user.XRRig.Neck.rotation : user.KBCam.transform.rotation;
            // The inverse map scale cancels the map target's scale, so the marker keeps a fixed
            // size on screen at any zoom.
            go.transform.localScale = Vector3.one * Mathf.Pow(2, _scaleLevel) / 256;
            // Map-target space keeps world X in x and world Z in y.
            go.transform.localPosition = new Vector3(pos.x, pos.z, 0);
            // Negative yaw, because a UI Z rotation turns the other way from a world Y rotation.
            go.transform.localRotation = Quaternion.Euler(0, 0, -rot.eulerAngles.y);

            _remoteUserRep[user] = go;
        }

        /// <summary>
        /// Destroys the user's marker if there is one; removing a missing key is harmless.
        /// </summary>
        void HandleUserLeft(User user)
        {
            GameObject go;
            if (_remoteUserRep.TryGetValue(user, out go))
            {
                Destroy(go);
            }
            _remoteUserRep.Remove(user);
        }

        /// <summary>
        /// Moves, rescales and shows every remote marker each frame, since users move and the zoom
        /// may change.
        /// </summary>
        void HandleUserPosition()
        {
            foreach (KeyValuePair<User, GameObject> kp in _remoteUserRep)
            {
                User u = kp.Key;
                Vector3 pos = u.IsXRUserPresent() ? u.XRRig.Neck.position : u.KBCam.transform.position;
                Quaternion rot = u.IsXRUserPresent() ? u.XRRig.Neck.rotation : u.KBCam.transform.rotation;
                kp.Value.transform.localPosition = new Vector3(pos.x, pos.z, 0);
                kp.Value.transform.localScale = Vector3.one * Mathf.Pow(2, _scaleLevel) / 256;
                kp.Value.transform.localRotation = Quaternion.Euler(0, 0, -rot.eulerAngles.y);
                // Resets the Tag child to world rotation zero, so it does not turn with the
                // marker.
                kp.Value.transform.Find("Tag").rotation = Quaternion.Euler(0, 0, 0);
                // Last sibling is drawn last, so markers stay above the tile images.
                kp.Value.transform.SetAsLastSibling();
                kp.Value.SetActive(true);
            }
        }
        
        /// <summary>
        /// Adds a hidden marker for a comment with a position; HandleCommentVisbility sets its
        /// scale and shows it.
        /// </summary>
        void HandleNewComment(string guid, string uid, Comment comment)
        {



            if (comment.x != null)
            {
                UIMinimapCommentRep go = Instantiate(_commentRepPrefab);
                go.gameObject.SetActive(false);
                go.transform.SetParent(_mapPositionTarget.transform, false);

                // When the props call for it, the UGC offset is added to the comment's own
                // position and s fields before the marker is placed.
                if (UGCManager.CheckRequireOffset(comment.props))
                {
                    comment.x += UGCManager.GetOffset.x;
                    comment.y += UGCManager.GetOffset.y;
                    comment.z += UGCManager.GetOffset.z;
                    comment.sx += UGCManager.GetOffset.x;
                    comment.sy += UGCManager.GetOffset.y;
                    comment.sz += UGCManager.GetOffset.z;
                }

                // Moves the position into scene coordinates by removing the scene offset; the
                // Value reads depend on x being non-null, as checked above.
                Vector3 pos = new Vector3(comment.x.Value, comment.y.Value, comment.z.Value) - BIMManager.SceneOffSet;

                go.transform.localScale = Vector3.one * Mathf.Pow(2, _scaleLevel) / 256;
                go.transform.localPosition = new Vector3(pos.x, pos.z, 0);
                go.SetupComment(uid, comment);

                _commentRep[guid] = go;
            }
        }

        /// <summary>
        /// Same as the comment version, but for an issue, which is turned into a comment for the
        /// marker.
        /// </summary>
        void HandleNewComment(string guid, string uid, Issue issue)
        {
            if (issue.x != null)
            {
                UIMinimapCommentRep go = Instantiate(_commentRepPrefab);
                go.gameObject.SetActive(false);
                go.transform.SetParent(_mapPositionTarget.transform, false);

                if (UGCManager.CheckRequireOffset(issue.props))
                {
                    issue.x += UGCManager.GetOffset.x;
                    issue.y += UGCManager.GetOffset.y;
                    issue.z += UGCManager.GetOffset.z;
                    issue.sx += UGCManager.GetOffset.x;
                    issue.sy += UGCManager.GetOffset.y;
                    issue.sz += UGCManager.GetOffset.z;
                }

                Vector3 pos = new Vector3(issue.x.Value, issue.y.Value, issue.z.Value) - BIMManager.SceneOffSet;

                go.transform.localScale = Vector3.one * Mathf.Pow(2, _scaleLevel) / 256;
                go.transform.localPosition = new Vector3(pos.x, pos.z, 0);
                go.SetupComment(issue.CreationAuthor, issue.ConvertIssueToComment());

                _commentRep[guid] = go;
            }
        }

        /// <summary>
        /// Hub issues are placed at the camera position of their first viewport; with no viewports
        /// no marker is made and null is returned.
        /// </summary>
        GameObject HandleNewComment(HubIssue hubIssue)
        {
            if (hubIssue.Viewports != null && hubIssue.Viewports.Count > 0)
            {
                UIMinimapCommentRep go = Instantiate(_commentRepPrefab);
                go.gameObject.SetActive(false);
                go.transform.SetParent(_mapPositionTarget.transform, false);

                Vector3 pos = hubIssue.Viewports[0].PerspectiveCamera.CamPosition - BIMManager.SceneOffSet;

                go.transform.localScale = Vector3.one * Mathf.Pow(2, _scaleLevel) / 256;
                go.transform.localPosition = new Vector3(pos.x, pos.z, 0);
                go.SetupComment(hubIssue.CreationAuthor, hubIssue.ConvertHubIssueToIssue().ConvertIssueToComment());

                _commentRep[hubIssue.ID] = go;
                return go.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Destroys the marker and drops the key; an unknown guid changes nothing.
        /// </summary>
        public void HandleCommentDeleted(string guid)
        {
            UIMinimapCommentRep comment;
            if(_commentRep.TryGetValue(guid, out comment))
            {
                Destroy(comment.gameObject);
            }
            _commentRep.Remove(guid);
        }

        /// <summary>
        /// Only existing markers are refreshed; no marker is created for an unknown guid, and the
        /// position given here is not applied.
        /// </summary>
        void HandleCommentUpdate(string guid, string uid, Comment comment)
        {
            UIMinimapCommentRep commentRep;
            if (_commentRep.TryGetValue(guid, out commentRep))
            {
                commentRep.SetupComment(uid, comment);
            }
        }

        void HandleCommentUpdate(string guid, string uid, Issue comment)
        {
            HandleCommentUpdate(guid, uid, comment.ConvertIssueToComment());
        }

        /// <summary>
        /// Hub issues with no viewport are ignored, matching HandleNewComment.
        /// </summary>
        void HandleCommentUpdate(string guid, HubIssue hubIssue)
        {
            if (hubIssue.Viewports != null && hubIssue.Viewports.Count > 0)
            {
                HandleCommentUpdate(guid, hubIssue.CreationAuthor, hubIssue.ConvertHubIssueToIssue().ConvertIssueToComment());
            }
        }

        /// <summary>
        /// Runs each late update when a comment toggle exists. It rescales markers by 2^level/400,
        /// which makes them 0.64 the size of user markers, and puts them above other map content.
        /// </summary>
        void HandleCommentVisbility(Vector3 userPos)
        {
            foreach (KeyValuePair<string, UIMinimapCommentRep> kp in _commentRep)
            {
                UIMinimapCommentRep c = kp.Value;
                c.transform.localScale = Vector3.one * Mathf.Pow(2, _scaleLevel) / 400;
                c.transform.SetAsLastSibling();

                // A comment is shown only when visibility is on and its level-1 tile has the same
                // Y index as the user's, so it must be in the same height band as the camera.
                TileKey commentKey = TileKey.FromWorldPos(c.CommentPos, 1);
                TileKey userKey = TileKey.FromWorldPos(userPos, 1);

                c.gameObject.SetActive(_commentVis && commentKey.TilePos.y == userKey.TilePos.y);
            }
        }

        /// <summary>
        /// Moves the user to the clicked map point; desktop clicks must use the left button.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {

            if(!_isXR && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            
            if (HoverChild) return;
            if (CursorSpriteManager.Instance.currentSpriteMode != CURSORSPRITE.NORMAL) return;

            Vector2 screenPoint;
            if (UserUIRoot.ScreentToLocalPointInRect(GetComponent<RectTransform>(), out screenPoint))
            {
                Vector3 localPoint = new Vector3(screenPoint.x, screenPoint.y, 0);
               
                // Turns the panel point into map-target space, where x and y are the world X and Z
                // of the clicked point.
                Vector3 mapPoint = (_mapPositionTarget.transform.worldToLocalMatrix * transform.localToWorldMatrix).MultiplyPoint3x4(localPoint);

                if (_isXR)
                {
                    // XR keeps the current eye height and teleports the rig so the head ends up at
                    // the target.
                    var destinationPos = new Vector3(mapPoint.x, _user.XRRig.Eye.position.y, mapPoint.y);
                    _user.TeleportXRTo(_user.XRRig.GetPosFromHeadPos(destinationPos));
                }
                else
                {

                    // Desktop keeps the current camera height and moves only horizontally.
                    var destinationPos = new Vector3(mapPoint.x, DesktopCameraController.Instance.Cam.transform.position.y, mapPoint.y);
                    _user.SetKBCameraPos(destinationPos);
                }
            }
        }


        /// <summary>
        /// Reached by clicking a remote user marker: XR teleports next to that user, desktop takes
        /// that user's followable pose.
        /// </summary>
        void OnListItemClick(User user)
        {

            if (_isXR)
            {
                if (user == User.LocalInstance) return;

               

                // An XR user is reached at their rig position; a desktop user at the rig position
                // that puts our head at their camera.
                if (user.RxXRUserPresence.Value == true)
                {
                    User.LocalInstance.TeleportXRTo(user.XRRig.transform.position);
                }
                else
                {
                
                    User.LocalInstance.TeleportXRTo(User.LocalInstance.XRRig.GetPosFromHeadPos(user.KBCam.transform.position));

                }

            }
            else
            {
                if (user.CanBeFollowed())
                {

                   _user.SetKBCameraPos(user.GetFollowableTransform().position);

                   // The second argument is true only when the followed transform has no
                   // XRUserRigController parent.
                   _user.SetKBCameraRot(user.GetFollowableTransform().rotation, user.GetFollowableTransform().GetComponentInParent<XRUserRigController>()? false : true);

                }

            }
        }

        /// <summary>
        /// Last mouse position during a middle-button pan, in screen pixels.
        /// </summary>
        Vector3 _lastMousePos;

        /// <summary>
        /// Entry of the cursor in the minimap surface
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerEnter(PointerEventData eventData)
        {
            _hover = true;
        }

        /// <summary>
        /// Exit of the cursor in the minimap surface
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerExit(PointerEventData eventData)
        {
            _hover = false;
        }



        /// <summary>
        /// Builds uppercase initials from the first character of each of the first two
        /// space-separated parts; empty parts still count toward the two. "ada lovelace king" gives
        /// "AL", and " bob" gives "B".
        /// </summary>
        public string GetInitials(string _name)
        {
            string dest = "";
            int count = 0;
            foreach (string s in _name.ToUpper().Split(' '))
            {
                count += 1;
                if (s.Length > 0)
                {
                    dest += s[0];
                }

                if (count == 2)
                {
                    break;
                }
            }


            return dest;
        }
    }
}
