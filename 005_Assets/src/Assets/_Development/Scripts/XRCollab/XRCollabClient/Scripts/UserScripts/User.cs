/*
 * Represents one networked participant: it keeps that participant's name, selection, device,
 * colour and presentation state, and replicates it to peers. The owning client sends its values
 * with SyncValue under the KEY_ constants, and peers apply them in OnRemoteReceiveUpdate.
 * OnStartAuthority runs only on the owner: it sets LocalInstance and wires the subscriptions that
 * push changes out and react to group session properties. Start registers every instance in
 * SessionManager.UserList and picks a colour from its list position. Each frame, Update casts rays
 * from the active cameras to hide doors through BIMManager. Other methods turn issue viewpoints
 * into camera moves and section-box settings, and build measurement rulers around a BIM element's
 * bounds.
 */
using System;
using System.Collections.Generic;
using WelmeTor.BIM;
using WelmeTor.UGC;
using WelmeTor.UnityApp.Network;
using WelmeTor.UnityApp.UI;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using WelmeTor.UnityApp.Cave;

namespace WelmeTor.UnityApp {
	/// <summary>
	/// Uses the VRCNetBehaviour members IsMine, SyncValue, Serialize, Deserialize and AddSub for
	/// ownership checks, replication and subscription lifetime.
	/// </summary>
	public class User : VRCNetBehaviour {
		/// <summary>
		/// These keys are shared by GetNetInitData and OnRemoteReceiveUpdate, so the sending and
		/// receiving sides must use the same strings or a value is silently dropped.
		/// </summary>
		private static readonly string KEY_USER_NAME = "UserName";
		private static readonly string KEY_FOLLOW_TARGET = "FollowTarget";
		private static readonly string KEY_DEVICE_NAME = "DeviceName";
		private static readonly string KEY_USER_ID = "UserId";
		private static readonly string KEY_IN_WELCOME_ROOM = "InRoom";
		private static readonly string KEY_TOOL_TYPE = "ToolType";
		private static readonly string KEY_SELECTED_ELEMENT = "SelectedElementId";
		private static readonly string KEY_SELECTED_UGC = "SelectedUGCID";
		private static readonly string KEY_THIRD_PERSON_ACTIVE = "ThirdPersonActive";
		private static readonly string KEY_MUTE_ACTIVE = "Mute";
		private static readonly string KEY_DEAF_ACTIVE = "Deaf";
		private static readonly string KEY_USER_COLOR = "UserColor";
		private static readonly string KEY_KB_POINTER = "UserKBPointerBool";
		/// <summary>
		/// Key that OnMutePropertyChanged looks for in raw network messages carrying a serialized
		/// MuteInfo.
		/// </summary>
		public static readonly string MUTE_ACTIVITY = "USER_MUTE_SIGNALS";

		/// <summary>
		/// Set only in OnStartAuthority, so the static helpers, Update's local-user branch and
		/// TeleportXRTo all depend on the owning client having gained authority first.
		/// </summary>
		public static User LocalInstance;
		public static Action OnLocalUserStarted;
		/// <summary>
		/// Set to true by Start on any User instance, remote ones included, right before
		/// OnLocalUserStarted fires.
		/// </summary>
		public static bool LocalUserStarted = false;

		public XRUserRigController XRRig;
		public VRCDefaultCaveAdapter CaveRig;
		public DesktopUser DesktopUserInstance;
		public ThirdPersonAvatarController ThirdPersonAvatar;
		[SerializeField] private GameObject thirdPersonModel;

		public Camera XRCam;
		public Camera KBCam;
		public Camera CAVECam;

		#region Global Reactive Properties
		/// <summary>
		/// Keeps "VRC" until OnStartAuthority replaces it with the options user name, or a peer
		/// sends KEY_USER_NAME.
		/// </summary>
		public ReactiveProperty<string> RxUserName = new ReactiveProperty<string>("VRC");
		public ReactiveProperty<Vector3> RxKBCamPos = new ReactiveProperty<Vector3>();
		public ReactiveProperty<Quaternion> RxKBCamRot = new ReactiveProperty<Quaternion>();
		/// <summary>
		/// -1 means nothing is selected; the Pairwise subscription in Start selects or deselects
		/// only ids &gt;= 0.
		/// </summary>
		public ReactiveProperty<int> RxSelectedElementId = new ReactiveProperty<int>(-1);
		public ReactiveProperty<string> RxSelectedIssueId = new ReactiveProperty<string>();
		/// <summary>
		/// An empty string means no user-generated content is selected; SelectUGC("") clears the
		/// selection.
		/// </summary>
		public ReactiveProperty<string> RxSelectedUGCGuid = new ReactiveProperty<string>("");
		/// <summary>
		/// The default instances here are replaced in Start by per-frame derived properties, so
		/// anything subscribed before Start stays attached to the discarded object.
		/// </summary>
		public ReactiveProperty<bool> RxXRUserPresence = new ReactiveProperty<bool>();
		public ReactiveProperty<bool> RxInOtherPresentation = new ReactiveProperty<bool>();
		public ReactiveProperty<bool> RxPresenting = new ReactiveProperty<bool>();
		public ReactiveProperty<bool> RxVRTeleportDisabled = new ReactiveProperty<bool>();
		public ReactiveProperty<bool> RxFollowingVR = new ReactiveProperty<bool>();
		/// <summary>
		/// Holds a UserColor enum name as a string; Start overwrites it from list position and
		/// peers overwrite it from KEY_USER_COLOR, and GetUserColor(string) turns it back into a
		/// Color.
		/// </summary>
		public ReactiveProperty<string> userColor = new ReactiveProperty<string>(UserColor.MANDARIN.ToString());
		public ReactiveProperty<bool> RxPushToTalk = new ReactiveProperty<bool>(true);
		#endregion

		#region User Colors
		/// <summary>
		/// Enum.Parse throws an ArgumentException for a name that is not a UserColor member.
		/// </summary>
		public Color GetUserColor(string name) {
			return GetUserColor((UserColor)Enum.Parse(typeof(UserColor), name));
		}
		public Color GetUserColor(UserColor col) {
			return GetUserColor((int)col);
		}
		/// <summary>
		/// An index past the table, including any index before Awake has filled it, falls back to
		/// white; with six entries, pos 6 returns white.
		/// </summary>
		public Color GetUserColor(int pos) {
			if (pos < COLOR_CODE.Count)
				return COLOR_CODE[pos];
			return Color.white;
		}
		public Color GetUserHighlightColor(string name) {
			return GetUserHighlightColor((UserColor)Enum.Parse(typeof(UserColor), name));
		}
		public Color GetUserHighlightColor(UserColor col) {
			return GetUserHighlightColor((int)col);
		}
		public Color GetUserHighlightColor(int pos) {
			if (pos < COLOR_CODE_HIGHLIGHT.Count)
				return COLOR_CODE_HIGHLIGHT[pos];
			return Color.white;
		}
		/// <summary>
		/// TryParseHtmlString accepts HTML-style colour strings such as "#RRGGBB"; on failure the
		/// method returns white instead of the out value.
		/// </summary>
		public static Color HexToColor(string hex) {
			Color color = Color.white;
			if (ColorUtility.TryParseHtmlString(hex, out color))
				return color;
			return Color.white;
		}
		/// <summary>
		/// These static tables are shared by all users and filled once in Awake; position i matches
		/// the UserColor value i through the int cast in GetUserColor.
		/// </summary>
		public static readonly List<Color> COLOR_CODE = new List<Color>();
		public static readonly List<Color> COLOR_CODE_HIGHLIGHT = new List<Color>();
        #endregion

        #region Hiding Doors List
        /// <summary>
        /// Each viewpoint path (desktop camera, cave, VR, third person) keeps its own list. The
        /// list is handed to BIMManager.UpdateHiddenDoors with the new hit list, and calls with an
        /// empty hit list reset that one path without touching the others.
        /// </summary>
        public List<int> HidingDoorsCam = new List<int>();
		public List<int> HidingDoorsCave = new List<int>();
		public List<int> HidingDoorsVR = new List<int>();

		public List<int> HidingDoorsThird = new List<int>();
        #endregion

        #region User Properties
        public string UserId {
			get {
				return _userId;
			}
			private set {
				_userId = value;
			}
		}

		/// <summary>
		/// The setter writes _followId without notifying anyone; OnStartAuthority polls _followId
		/// every frame and syncs it when it changes.
		/// </summary>
		public string FollowingId {
			get {
				return _followId;
			}
			set {
				_followId = value;
			}
		}

		public string DeviceName {
			get { return _deviceName; }
			private set {
				_deviceName = value;
			}
		}

		public bool InWelcomeRoom {
			get { return _inwelcomeRoom; }
			private set {
				_inwelcomeRoom = value;
			}
		}

		public int SelectedElementId {
			get { return _selectedElementId; }
			private set {
				_selectedElementId = value;
			}
		}

		public string SelectedUGCGuid {
			get { return _selectedUGCGuid; }
			private set {
				_selectedUGCGuid = value;
			}
		}

		[SerializeField] private string _deviceName;
		[SerializeField] private string _userId;
		[SerializeField] private string _followId;
		[SerializeField] private string _userName;

		public UserToolManager XRToolManager;
		public UserToolManager KBToolManager;

		/// <summary>
		/// One-shot latches, so each door-list reset runs once per mode change instead of every
		/// frame.
		/// </summary>
		private bool ifOnceClearThirdDoorHide = false;
		private bool ifOnceClearCaveDoorHide = false;

		/// <summary>
		/// On the local user these are refreshed from VoiceChatWrapper in Update; on remote users
		/// they come from KEY_MUTE_ACTIVE and KEY_DEAF_ACTIVE.
		/// </summary>
		public bool isMuted = false;
		public bool isDeafened = false;

		[SerializeField] private bool _inwelcomeRoom = false;
		[SerializeField] private int _selectedElementId = -1;
		[SerializeField] private string _selectedUGCGuid = "";

		public bool KBPointerActive = false;

		/// <summary>
		/// Updated only on the owned instance, by PresenterChangeState; on remote instances it
		/// stays empty.
		/// </summary>
		private string _presenterID = "";

		/// <summary>
		/// Last group destination received from the session; TeleportXRToPresentation offsets from
		/// it.
		/// </summary>
		private Vector3 SessionPos;
		
		/// <summary>
		/// Working copy of the clipping planes that the parameterless SetSectionCut reads; each
		/// overload replaces it with a fresh list before calling it.
		/// </summary>
		private List<ClippingPlane> planesList = new List<ClippingPlane>();

		/// <summary>
		/// Map an element id to the UGC id of its ruler on each axis, so calling
		/// GenerateMeasuringBox again for the same element updates the existing rulers instead of
		/// creating new ones.
		/// </summary>
		public Dictionary<int, string> rulerDicX = new Dictionary<int, string>();
		public Dictionary<int, string> rulerDicY = new Dictionary<int, string>();
		public Dictionary<int, string> rulerDicZ = new Dictionary<int, string>();
		#endregion

		#region Static methods
		public static bool AnyFollowableUser() {
			return FollowableUserCount() > 0;
		}

		/// <summary>
		/// Counts the entries of SessionManager.UserList whose CanBeFollowed is true.
		/// </summary>
		public static int FollowableUserCount(){
			int userCount = 0;
			foreach( User u in SessionManager.Instance.UserList ) {
				if( u.CanBeFollowed() ) {
					userCount++;
				}
			}
			return userCount; 
		}

		/// <summary>
		/// The local user takes priority; otherwise the first followable user in list order is
		/// used, and null is returned when none qualify.
		/// </summary>
		public static Transform GetFirstFollowableTransform() {
			if (LocalInstance.CanBeFollowed()) {
				return LocalInstance.GetFollowableTransform();
			}
			foreach (User user in SessionManager.Instance.UserList) {
				if (user != LocalInstance && user.CanBeFollowed()) {
					return user.GetFollowableTransform();
				}
			}
			return null;
		}

		/// <summary>
		/// Walks UserList from both ends in the same loop: index i forward for next and Count-1-i
		/// backward for prev. Each direction first records any followable transform other than
		/// current as a wrap-around fallback, then overrides it with the first one after current.
		/// For followable A,B,C with current B, next is C and prev is A. With current C, next wraps
		/// to A. It returns true only when some followable transform other than current exists.
		/// </summary>
		public static bool TryGetOtherFollowableTransform(Transform current, out Transform next, out Transform prev) {
			next = null;
			prev = null;
			bool foundCurrent = false;
			bool foundNext = false;
			bool foundCurrentPrev = false;
			bool foundPrev = false;
			for (int i = 0; i < SessionManager.Instance.UserList.Count; i++) {
				// Stops early once both neighbours have been found after current.
				if (foundNext && foundPrev) break;
				int iPrev = SessionManager.Instance.UserList.Count - 1 - i;
				User userPrev = SessionManager.Instance.UserList[iPrev];
				User userNext = SessionManager.Instance.UserList[i];
				if (!foundNext && userNext.CanBeFollowed()) {
					Transform t = userNext.GetFollowableTransform();
					if (t == current) {
						foundCurrent = true;
					} else {
						if (foundCurrent) {
							foundNext = true;
							next = t;
						}
						if (next == null) {
							next = t;
						}
					}
				}
				if (!foundPrev && userPrev.CanBeFollowed()) {
					Transform t = userPrev.GetFollowableTransform();
					if (t == current) {
						foundCurrentPrev = true;
					} else {
						if (foundCurrentPrev) {
							foundPrev = true;
							prev = t;
						}
						if (prev == null) {
							prev = t;
						}
					}
				}
			}
			return next != null && prev != null;
		}
		#endregion

		/// <summary>
		/// The Count check makes the first User to wake fill the shared static tables, and later
		/// instances skip it; both tables get six entries in matching order.
		/// </summary>
		private void Awake() {
			if (COLOR_CODE.Count == 0) {
				COLOR_CODE.Add(HexToColor("#ffaf40"));
				COLOR_CODE.Add(HexToColor("#ffcccc"));
				COLOR_CODE.Add(HexToColor("#32ff7e"));
				COLOR_CODE.Add(HexToColor("#18dcff"));
				COLOR_CODE.Add(HexToColor("#7d5fff"));
				COLOR_CODE.Add(HexToColor("#ff4d4d"));

				COLOR_CODE_HIGHLIGHT.Add(HexToColor("#ff9f1a"));
				COLOR_CODE_HIGHLIGHT.Add(HexToColor("#ffb8b8"));
				COLOR_CODE_HIGHLIGHT.Add(HexToColor("#3ae374"));
				COLOR_CODE_HIGHLIGHT.Add(HexToColor("#17c0eb"));
				COLOR_CODE_HIGHLIGHT.Add(HexToColor("#7158e2"));
				COLOR_CODE_HIGHLIGHT.Add(HexToColor("#ff3838"));
			}
		}

		protected override void Start() {
			RxUserName
				.DistinctUntilChanged()
				.Subscribe(a => _userName = a)
				.AddTo(this);

			// Pairwise skips the first value, so the starting -1 only pairs with the first change.
			// Example: -1 → 42 → 7 gives (-1,42), which selects 42, then (42,7), which deselects
			// 42 and selects 7. DistinctUntilChanged stops a repeated id from deselecting and
			// reselecting the same element.
			RxSelectedElementId.DistinctUntilChanged().Pairwise()
				.Subscribe(a => {
					Debug.Log("[VRC User] Select bim element: " + a.Current);
					if (a.Previous >= 0)
						BIMManager.Instance.DeselectElement(a.Previous);
					if (a.Current >= 0)
						BIMManager.Instance.SelectElement(a.Current);
					SelectedElementId = a.Current;
				})
				.AddTo(this);

			// Same previous/current pairing as for elements, but keyed by UGC guid; a guid that no
			// longer resolves in UGCManager is skipped rather than selected.
			RxSelectedUGCGuid.DistinctUntilChanged().Pairwise()
				.Subscribe(a => {
					if (UGCManager.Instance == null) {
						Debug.LogWarning("[VRC User] Unable to find UGCManager instance");
                    }
					Debug.Log("[VRC User] Select ugc: " + a.Current);
					if (!string.IsNullOrEmpty(a.Previous) && UGCManager.Instance.TryGetUserGenerateContent(a.Previous, out UserGenerateContent preUgc))
						preUgc.Deselect();
					if (!string.IsNullOrEmpty(a.Current) && UGCManager.Instance.TryGetUserGenerateContent(a.Current, out UserGenerateContent curUgc))
						curUgc.Select();
					SelectedUGCGuid = a.Current;
				})
				.AddTo(this);

			// Re-evaluated every frame; DistinctUntilChanged makes the property change only on
			// transitions, so subscribers are not woken each frame.
			RxXRUserPresence = Observable.EveryUpdate().
				Select(_ => IsXRUserPresent())
				.DistinctUntilChanged().ToReactiveProperty();

			// True when a presenter is set, this user follows that presenter, and this user is not
			// the presenter.
			RxInOtherPresentation = Observable.EveryUpdate().
				Select(_ => PresenterID != "" &&
				PresenterID == FollowingId &&
				PresenterID != UserId)
				.DistinctUntilChanged().ToReactiveProperty();

			RxPresenting = Observable.EveryUpdate().
				Select(_ => PresenterID != "" &&
				PresenterID == UserId)
				.DistinctUntilChanged().ToReactiveProperty();

			// Compares against LocalInstance's XR eye on every User instance, so it reflects
			// whether the local desktop camera follows the local VR user.
			RxFollowingVR = Observable.EveryUpdate()
				.Select(_ => (DesktopCameraController.Instance.CurrentFollowTarget == LocalInstance.XRRig.Eye && RxXRUserPresence.Value))
				.DistinctUntilChanged()
				.ToReactiveProperty();

			// Teleporting is disabled exactly while following someone else's presentation.
			RxVRTeleportDisabled = RxInOtherPresentation
				.DistinctUntilChanged().ToReactiveProperty();

			base.Start();
			
			DesktopUserInstance.gameObject.SetActive(true);
			LocalUserStarted = true;
			OnLocalUserStarted?.Invoke();
			// The colour index comes from the list count after this user is added, wrapped by the
			// table size; with 3 users it is (3-1)%6 = 2, and a 7th user wraps to 0.
			SessionManager.Instance.AddUser(this);
			userColor.Value = ((UserColor)((SessionManager.Instance.UserList.Count - 1) % COLOR_CODE.Count)).ToString();
			// Remote copies lose their XR camera. The owner enables the cave rig only for a plain
			// cave setup, meaning cave mode is on and neither Igloo nor MVR is in use.
			if (!IsMine()) {
				Destroy(XRCam.gameObject);
			} else {
				if (GlobalData.Settings.caveSettings.IsActive == true && CaveManager.Instance.UsingIgloo == false && CaveManager.Instance.UsingMVR == false)
					CaveRig.gameObject.SetActive(true);
            }
        }

        private void Update() {
			// Only the local user reads voice and pointer state from local services; remote copies
			// get these from the network.
			if (this == LocalInstance) {
				isMuted = VoiceChatWrapper.Instance.IsMuted;
				isDeafened = VoiceChatWrapper.Instance.IsDeafened;
				KBPointerActive = ReactiveStruct.GetGlobalValue<bool>("KBUI", "PointerMode");

				// While the third-person avatar is hidden, its model is kept at the desktop camera
				// so it appears in place when walk mode turns it on.
				if (!ThirdPersonAvatar.gameObject.activeSelf)
					thirdPersonModel.transform.position = KBCam.transform.position;
			}

			// When the avatar is active, the ray starts 1 unit behind the model horizontally and
			// 1.7 units up; a model at the origin facing +Z casts from (0, 1.7, -1).
			if(ThirdPersonAvatar.gameObject.activeSelf) {
				// Reset Hidden doors once to avoid outdated state
				if(ifOnceClearThirdDoorHide) {
					BIMManager.Instance.UpdateHiddenDoors(HidingDoorsCam, new List<int>());
					ifOnceClearThirdDoorHide = false;
                }

				// When doing third person View
				var vModel = ThirdPersonAvatar.transform.Find("ThirdPersonModel").gameObject.transform.Find("Model");
				var vPosition = new Vector3(vModel.position.x + vModel.forward.x * -1f,
											vModel.position.y + 1.7f,
											vModel.position.z + vModel.forward.z * -1f);
				HideDoors(vModel, vPosition, HidingDoorsThird);

			} else {
				// Reset Third Person Cam hidden doors
				if(!ifOnceClearThirdDoorHide) {
					ifOnceClearThirdDoorHide = true;
					BIMManager.Instance.UpdateHiddenDoors(HidingDoorsThird, new List<int>());
				}

				// when doing VR or KB
				if (ReactiveStruct.GetGlobalValue<bool>("Settings", "AutoHideDoor") && IsMine()) {
					Vector3 origin = new Vector3(DesktopUserInstance.Cam.transform.position.x,  DesktopUserInstance.Cam.transform.position.y, DesktopUserInstance.Cam.transform.position.z);
					HideDoors(DesktopUserInstance.Cam.transform, origin, HidingDoorsCam);
				}
			}

			// In a plain cave setup, the ray starts 1 unit behind the desktop camera horizontally,
			// at camera height.
			if (GlobalData.Settings.caveSettings.IsActive == true && CaveManager.Instance.UsingMVR == false && CaveManager.Instance.UsingIgloo == false) {
				if(ifOnceClearCaveDoorHide) {
					BIMManager.Instance.UpdateHiddenDoors(HidingDoorsCave, new List<int>());
					ifOnceClearCaveDoorHide = false;
				}
				var kbCamera = KBCam.gameObject;
				var origin = new Vector3(kbCamera.transform.position.x + kbCamera.transform.forward.x * -1f, //X
										kbCamera.transform.position.y,
										kbCamera.transform.position.z + kbCamera.transform.forward.z * -1f); //Z
				HideDoors(kbCamera.transform, origin, HidingDoorsCave);

			} else if (!ifOnceClearCaveDoorHide) {
				ifOnceClearCaveDoorHide = true;
				BIMManager.Instance.UpdateHiddenDoors(HidingDoorsCave, new List<int>());
			}

			// The VR path casts from the rig's neck and runs whenever the rig is active and
			// enabled, on owned and remote instances alike.
			if (ReactiveStruct.GetGlobalValue<bool>("Settings", "AutoHideDoor") && XRRig.isActiveAndEnabled) {
				HideDoors(XRRig.Neck, XRRig.Neck.position, HidingDoorsVR);
			}
		}

		/// <summary>
		/// LateUpdate runs after all Update calls, so the published pose includes this frame's
		/// camera movement.
		/// </summary>
		private void LateUpdate() {
			RxKBCamPos.Value = KBCam.transform.position;
			RxKBCamRot.Value = KBCam.transform.rotation;
		}

		/// <summary>
		/// The remaining users keep their colours, because colours are assigned only when a user
		/// starts.
		/// </summary>
		protected override void OnDestroy() {
			base.OnDestroy();
			SessionManager.Instance.UserList.Remove(this);
		}

		#region Tasks
		/// <summary>
		/// Only the owner sends its tool; peers apply it to XRToolManager.CurrentTool in
		/// OnRemoteReceiveUpdate, and this call does not set the local tool.
		/// </summary>
		public void UpdateXRToolType(UserToolType toolType) {
			if (!IsMine()) {
				return;
			}
			SyncValue(KEY_TOOL_TYPE, toolType);
		}
		
		/// <summary>
		/// The view state changes first because entering the welcome room runs its own teleport;
		/// the explicit destination then wins.
		/// </summary>
		public void ChangeViewStateAndTeleportXRTo(Vector3 destination, bool inRoom) {
			if (!IsMine()) {
				return;
			}
			ChangeViewState(inRoom);
			TeleportXRTo(destination);
		}

		/// <summary>
		/// Applies the change locally, then writes the group session property so every client's
		/// welcome-room subscription applies the same state.
		/// </summary>
		public void ChangeViewState(bool inRoom) {
			if (!IsMine()) {
				return;
			}
			InternalChangeViewState(inRoom);
			SessionManager.Instance.UpdateSessionProperty(SessionManager.KEY_GROUP_IN_WELCOME_ROOM, inRoom, false);
		}

		public bool IsXRUserPresent() {
			return DeviceName != "Desktop" && XRRig.XRUserPresence;
		}

		/// <summary>
		/// Returns early when the state is unchanged, which makes the echo from the
		/// session-property subscription harmless after ChangeViewState has already applied it.
		/// </summary>
		private void InternalChangeViewState(bool inRoom) {
			if (inRoom != InWelcomeRoom) {
				InWelcomeRoom = inRoom;
				if (IsMine()) {
					BIMManager.Instance.ToggleWelcomeRoom(InWelcomeRoom);
					SyncValue(KEY_IN_WELCOME_ROOM, InWelcomeRoom);
					// Entering the welcome room turns off walk mode, places the XR head at
					// BIMManager's desired position and snaps the desktop camera to its desired
					// transform without smoothing.
					if (InWelcomeRoom) {
						ReactiveStruct.SetGlobalValue("KBUI", "WalkMode", false);

						Vector3 destinationHeadPos = BIMManager.Instance.GetDesiredXRHeadPosition();
						//This 0.5f is to compensate for our colliders not being positioned at the top of the user, but closer to the eyes..
						//The -0.5f is so it's forward towards the crosswalks and walkways
						InternalTeleportXRTo(XRRig.GetPosFromHeadPos(destinationHeadPos + Vector3.up * 0.5f - (Vector3.ProjectOnPlane(XRRig.Eye.forward, Vector3.up)).normalized * 1.2f));
						
						//Orient the KB camera
						Transform t = BIMManager.Instance.GetDesiredKBCamTransform();
						SetKBCameraRot(t.rotation, false);
						SetKBCameraPos(t.position, false);
					}
				}
			}
		}
		#endregion
		public string PresenterID { get { return _presenterID; } }
		/// <summary>
		/// The leave check compares against the old _presenterID before it is overwritten, so
		/// reordering these two steps would stop a follower from leaving a presentation that just
		/// ended.
		/// </summary>
		private void PresenterChangeState(string presenterID) {
			// Local user responds to presenterID changes if user's followingID is the presenterID
			if (IsMine()) {
				//when we stop presenting, we leave the presentation, if we are following presenter.
				if (presenterID == "" && FollowingId == _presenterID && _presenterID != UserId) {
					UIPresenterController.Instance.LeavePresentation();
				}
				_presenterID = presenterID;
			}
		}

		#region Setter Methods
		#region Device inputs
		/// <summary>
		/// Only the first viewport is used, and an issue without viewports does nothing. Its camera
		/// pose is shifted by SceneOffSet, and GetPosFromHeadPos converts that head target into a
		/// rig position before the section cut is applied.
		/// </summary>
		public void TeleportToIssueXR(HubIssue issue) {
			ViewPoint viewpoint = new ViewPoint();
			if(issue.Viewports == null || issue.Viewports.Count == 0) {
				return;
			}
			if (issue.Viewports != null && issue.Viewports.Count > 0) {
				viewpoint = issue.Viewports[0];
			}
			Vector3 camPos = viewpoint.PerspectiveCamera.CamPosition;
			Quaternion camRot = Quaternion.LookRotation(viewpoint.PerspectiveCamera.CamForward, viewpoint.PerspectiveCamera.CamUp);
			TeleportXRTo(XRRig.GetPosFromHeadPos(camPos - BIMManager.SceneOffSet));
			RotateXRTo(camRot);
			SetSectionCut(issue);
		}
		/// <summary>
		/// The position comes from the issue's sx/sy/sz fields and the rotation from four props
		/// entries. float.Parse uses the current culture and throws if a value cannot be parsed,
		/// and a missing key throws before any teleport happens.
		/// </summary>
		public void TeleportToIssueXR(WelmeTor.UGC.Issue issue) {
			// Get camera position
			Vector3 camPos = new Vector3((float)issue.sx, (float)issue.sy, (float)issue.sz);
			Quaternion camRot =  new Quaternion(float.Parse(issue.props["CameraRotX"].ToString()), float.Parse(issue.props["CameraRotY"].ToString()), float.Parse(issue.props["CameraRotZ"].ToString()), float.Parse(issue.props["CameraRotW"].ToString()));
			TeleportXRTo(XRRig.GetPosFromHeadPos(camPos - BIMManager.SceneOffSet));
			RotateXRTo(camRot);
			SetSectionCut(issue);
		}
		#endregion

		/// <summary>
		/// Desktop counterpart of the XR viewport jump: rotation is set before position, and both
		/// are smoothed by default.
		/// </summary>
		public void TeleportToIssueKB(HubIssue issue) {
			ViewPoint viewpoint = new ViewPoint();
			if (issue.Viewports == null || issue.Viewports.Count == 0) {
				return;
			}
			if (issue.Viewports != null && issue.Viewports.Count > 0) {
				viewpoint = issue.Viewports[0];
			}
			Vector3 camPos = viewpoint.PerspectiveCamera.CamPosition;
			Quaternion camRot = Quaternion.LookRotation(viewpoint.PerspectiveCamera.CamForward, viewpoint.PerspectiveCamera.CamUp);
			SetKBCameraRot(camRot);
			SetKBCameraPos(camPos - BIMManager.SceneOffSet);
			SetSectionCut(issue);
		}
		public void TeleportToIssueKB(WelmeTor.UGC.Issue issue) {
			// Get camera position
			Vector3 camPos = new Vector3((float)issue.sx, (float)issue.sy, (float)issue.sz);
			Quaternion camRot = new Quaternion(float.Parse(issue.props["CameraRotX"].ToString()), float.Parse(issue.props["CameraRotY"].ToString()), float.Parse(issue.props["CameraRotZ"].ToString()), float.Parse(issue.props["CameraRotW"].ToString()));

			SetKBCameraRot(camRot);
			SetKBCameraPos(camPos - BIMManager.SceneOffSet);
			SetSectionCut(issue);
		}

		/// <summary>
		/// Copies the first viewport's clipping planes into planesList; an issue without viewports
		/// leaves the current section settings untouched.
		/// </summary>
		private void SetSectionCut(HubIssue issue) {
			ViewPoint viewpoint = new ViewPoint();
			if (issue.Viewports == null || issue.Viewports.Count == 0) {
				return;
			}
			if (issue.Viewports != null && issue.Viewports.Count > 0) {
				viewpoint = issue.Viewports[0];
			}
			planesList = new List<ClippingPlane>();
			foreach (ClippingPlane viewpointClippingPlane in viewpoint.ClippingPlanes) {
				planesList.Add(viewpointClippingPlane);
			}

			SetSectionCut();
		}

		private void SetSectionCut(WelmeTor.UGC.Issue issue) {
			planesList = new List<ClippingPlane>();
			foreach (ClippingPlane viewpointClippingPlane in issue.ClippingPlanes) {
				planesList.Add(viewpointClippingPlane);
			}

			SetSectionCut();
		}

		/// <summary>
		/// Copies the caller's planes so later changes to their list do not alter planesList.
		/// </summary>
		public void SetSectionCut(List<ClippingPlane> clippingPlanes) {
			planesList = new List<ClippingPlane>();
			foreach (ClippingPlane viewpointClippingPlane in clippingPlanes) {
				planesList.Add(viewpointClippingPlane);
			}

			SetSectionCut();
		}

		/// <summary>
		/// Turns planesList into global Session values. No planes disables the section box. One
		/// plane disables the box and marks Front as the first plane. Six planes enable a box sized
		/// from opposite plane pairs and centred on their corner points. Any other count disables
		/// the box and returns before rotation, size or position are written.
		/// </summary>
		private void SetSectionCut() {
			//show all the planes as debug logs
			foreach( ClippingPlane p in planesList) {
				Debug.Log("CLIPPINGPLANES recieved ClippingPlane =  position " + p.planePos + " direction " + p.planeDir);
			}

			if (planesList.Count > 0) {
				//set variables to default values
				var myRotation = Quaternion.LookRotation(planesList[0].planeDir, Vector3.up);
				var myEuler = myRotation.eulerAngles;
				float xAngle = myEuler.x % 360, yAngle = myEuler.y % 360, zAngle = myEuler.z % 360;
				// The box starts at the foot point, the point on the first plane nearest the
				// origin after removing the scene offset.
				Vector3 sectionBoxPos = ClosestPointToOrigin(planesList[0].planeDir, planesList[0].planePos - BIMManager.SceneOffSet);
				float w = 5, h = 5, d = 5;


				Vector3 zAxis = Quaternion.Euler(xAngle, yAngle, zAngle) * Vector3.forward;
				// we want the dimensions to snap to the first given plane - therefore we move the center by half 
				// Note, second plane has opposite normal of first
				sectionBoxPos -= zAxis * d * (1 / 2f);

				// if 1 plane default, if 6 planes section box, else disable
				if (planesList.Count == 1) {
					ReactiveStruct.SetGlobalValue("Session", "SectionBoxEnabled", false);
					WelmeTorRenderControl.SectionBoxPlane defaultFirstPlaneType = WelmeTorRenderControl.SectionBoxPlane.Front;
					ReactiveStruct.SetGlobalValue("Session", "SectionBoxFirstPlane", (float)defaultFirstPlaneType);
				} else if (planesList.Count == 6) { // SETTING VIEWS FROM SECTION BOX
					ReactiveStruct.SetGlobalValue("Session", "SectionBoxEnabled", true);
					ReactiveStruct.SetGlobalValue("Session", "SectionBoxFront", true);
					ReactiveStruct.SetGlobalValue("Session", "SectionBoxBack", true);
					ReactiveStruct.SetGlobalValue("Session", "SectionBoxLeft", true);
					ReactiveStruct.SetGlobalValue("Session", "SectionBoxRight", true);
					ReactiveStruct.SetGlobalValue("Session", "SectionBoxTop", true);
					ReactiveStruct.SetGlobalValue("Session", "SectionBoxBottom", true);
					// set first plane type to Front
					WelmeTorRenderControl.SectionBoxPlane defaultFirstPlaneType = WelmeTorRenderControl.SectionBoxPlane.Front;
					ReactiveStruct.SetGlobalValue("Session", "SectionBoxFirstPlane", (float)defaultFirstPlaneType);

					//Make a list of plane definitions applied on BIM local space
					List<Plane> localPlanes = new List<Plane>();
					//Also store clipping planes on local space for temp usage
					List<ClippingPlane> localClipList = new List<ClippingPlane>();
					// Each plane is rebuilt through its foot point, so the list has the same
					// planes in scene-offset space, with a comparable position for the distance
					// measurements below.
					for (int i = 0; i < planesList.Count; i++) {
						var p = planesList[i];
						var closest = ClosestPointToOrigin(p.planeDir, p.planePos - BIMManager.SceneOffSet);
						localPlanes.Add(new Plane(p.planeDir, closest));
						localClipList.Add(new ClippingPlane() { planePos = closest, planeDir = p.planeDir });
					}

					// get all intersection points in local scene(local scene BIM will move, but measurements stay the same)
					var intersectionPoint = new Vector3(0f, 0f, 0f);
					List<Vector3> intersectionPointList = new List<Vector3>();
					// Only the first three planes serve as i, combined with every j and k, and
					// only triples with a positive triple product are kept; duplicates do not
					// matter because only extremes are used below.
					for (int i = 0; localPlanes.Count / 2 > i; i++) {
						for (int j = 0; localPlanes.Count > j; j++) {
							for (int k = 0; localPlanes.Count > k; k++) {
								if (planesIntersectAtSinglePoint(localPlanes[i], localPlanes[j], localPlanes[k], out intersectionPoint)) {
									intersectionPointList.Add(intersectionPoint);
								}
							}
						}
					}

					// The int cast truncates, so only dot products of -1 or lower count as
					// opposite; -0.9999 truncates to 0 and is ignored. Plane 0 with its opposite
					// sets depth, plane 1 sets width and plane 2 sets height, so the incoming
					// plane order fixes which size is which.
					for (int i = 0; localClipList.Count / 2 > i; i++) {
						for (int j = 0; localClipList.Count > j; j++) {
							// if planes are opposite
							if ((int)Vector3.Dot(localClipList[i].planeDir, localClipList[j].planeDir) == -1) {
								if (i == 0) {
									d = Vector3.Distance(localClipList[i].planePos, localClipList[j].planePos);
								}
								if (i == 1) {
									w = Vector3.Distance(localClipList[i].planePos, localClipList[j].planePos);
								}
								if (i == 2) {
									h = Vector3.Distance(localClipList[i].planePos, localClipList[j].planePos);
								}
							}
						}
					}
					// the sections might be flipped if its rotation is not defaults
					if (Vector3.Dot(zAxis, Vector3.up) > 0.5f || Vector3.Dot(zAxis, Vector3.down) > 0.5f) {
						(h, d) = (d, h);
					}

					float minX = 0, maxX = 0, minY = 0, maxY = 0, minZ = 0, maxZ = 0;
					// find min and max in intersection point list
					foreach (Vector3 point in intersectionPointList) {
						if (minX == 0 || point.x < minX)
							minX = point.x;
						if (maxX == 0 || point.x > maxX)
							maxX = point.x;

						if (minY == 0 || point.y < minY)
							minY = point.y;
						if (maxY == 0 || point.y > maxY)
							maxY = point.y;

						if (minZ == 0 || point.z < minZ)
							minZ = point.z;
						if (maxZ == 0 || point.z > maxZ)
							maxZ = point.z;
					}
					Debug.Log($"[User][SetSectionCut][Min] [{minX}, {minY}, {minZ}]");
					Debug.Log($"[User][SetSectionCut][Max] [{maxX}, {maxY}, {maxZ}]");
					// find center of intersection point list
					sectionBoxPos = new Vector3(minX + maxX, minY + maxY, minZ + maxZ) / 2;

					Debug.Log($"[User][SetSectionCut][Center] {sectionBoxPos}");

				} else {
					Debug.Log("[User]{SetSectionCut} we do not support boxes with less than 6 planes");
					ReactiveStruct.SetGlobalValue("Session", "SectionBoxEnabled", false);
					ReactiveStruct.SetGlobalValue("Session", "SectionBoxFirstPlane", 0f); //Default to plane 0 being selected
					return;
				}
				
				// The centre is converted into the BIM scene transform's local space and published
				// as a string through RenderTools.
				var p2 = BIMManager.Instance.GetSceneTransform().InverseTransformPoint(sectionBoxPos);
				Debug.Log($"[User][SetSectionCut] [w: {w}, h: {h}, d: {d}, p: {p2}, pos: {sectionBoxPos}]");

				ReactiveStruct.SetGlobalValue("Session", "SectionBoxRotation", yAngle);
				ReactiveStruct.SetGlobalValue("Session", "SectionBoxRotationX", xAngle);
				ReactiveStruct.SetGlobalValue("Session", "SectionBoxRotationZ", zAngle);
				ReactiveStruct.SetGlobalValue("Session", "SectionBoxWidth", w);
				ReactiveStruct.SetGlobalValue("Session", "SectionBoxHeight", h);
				ReactiveStruct.SetGlobalValue("Session", "SectionBoxDepth", d);
				ReactiveStruct.SetGlobalValue("Session", "SectionBoxPos", RenderTools.Vector3ToString(p2));
			} else {
				ReactiveStruct.SetGlobalValue("Session", "SectionBoxEnabled", false);
				ReactiveStruct.SetGlobalValue("Session", "SectionBoxFirstPlane", 0f); //Default to plane 0 being selected
			}
		}

		/// <summary>
		/// Solves the three Unity plane equations n·x + distance = 0 with the triple-product
		/// formula. For normals X, Y, Z with distances -1, -2, -3 the result is (1, 2, 3). Because
		/// any denominator below 0.0001 is rejected, negative ones included, the same normals in
		/// the order X, Z, Y (triple product -1) return false.
		/// </summary>
		private bool planesIntersectAtSinglePoint(Plane p0, Plane p1, Plane p2, out Vector3 intersectionPoint) {
			var denominator = Vector3.Dot(Vector3.Cross(p0.normal, p1.normal), p2.normal);
			if (denominator < 0.0001f) {
				intersectionPoint = Vector3.zero;
				return false;
			}

			intersectionPoint = (-p0.distance * Vector3.Cross(p1.normal, p2.normal) -
				p1.distance * Vector3.Cross(p2.normal, p0.normal) -
				p2.distance * Vector3.Cross(p0.normal, p1.normal)
				) / denominator;
			return true;
		}

		/// <summary>
		/// Foot of the perpendicular from the origin; for direction (0,0,1) through (4,5,6) it
		/// returns (0,0,6).
		/// </summary>
		public Vector3 ClosestPointToOrigin(Vector3 _dir, Vector3 _pos) {
			Plane p = new Plane(_dir, _pos);
			return p.ClosestPointOnPlane(Vector3.zero);
		}

		/// <summary>
		/// Moving yourself while following someone else's presentation leaves the presentation
		/// first.
		/// </summary>
		public void TeleportXRTo(Vector3 destination) {
			if (!IsMine()) {
				return;
			}

			if (LocalInstance.RxInOtherPresentation.Value) {
				UIPresenterController.Instance.LeavePresentation();
            }
			InternalTeleportXRTo(destination);
		}

		public void RotateXRTo(Quaternion orientation) {
			if (!IsMine())
				return;
			InternalOrientXRTo(orientation);
		}

		/// <summary>
		/// True only on the owning instance, and only for a non-desktop device whose XR rig reports
		/// the user present.
		/// </summary>
		public bool CanBeFollowed() {
			return IsMine() && (DeviceName != "Desktop" && XRRig.XRUserPresence);
		}

		/// <summary>
		/// Returns null when CanBeFollowed is false. goingToBeMode replaces the current camera
		/// mode, so a caller can ask for the target of a mode it is about to switch to.
		/// </summary>
		public Transform GetFollowableTransform(CameraControlType? goingToBeMode = null) {
			if (!CanBeFollowed())
				return null;
			if (IsMine())
				return XRRig.Eye;
			if (!IsXRUserPresent()) {
				var mode = DesktopCameraController.Instance.ControlType;
				if (goingToBeMode != null)
					mode = (CameraControlType)goingToBeMode;

				// With the avatar visible, FreeCam follows the desktop camera and every other mode
				// follows the avatar's orbit target.
				if (ThirdPersonAvatar.gameObject.activeSelf) {
					if (mode == CameraControlType.FreeCam)
						return KBCam.transform;
					else
						return ThirdPersonAvatar.orbitTarget;
				} else {
					return KBCam.transform;
				}
			} else
				return XRRig.Eye;
		}

		/// <summary>
		/// Routing: if the desktop camera follows the avatar's orbit target, the avatar is moved;
		/// otherwise a plain cave setup moves the cave adapter, and anything else moves the desktop
		/// camera controller.
		/// </summary>
		public void SetKBCameraPos(Vector3 pos, bool smooth = true) {
			if (!IsMine()) {
				return;
			}

			if (LocalInstance.RxInOtherPresentation.Value) {
				UIPresenterController.Instance.LeavePresentation();
			}

			if (DesktopCameraController.Instance.CurrentFollowTarget != ThirdPersonAvatar.orbitTarget) {
				if(GlobalData.Settings.caveSettings.IsActive && !CaveManager.Instance.UsingIgloo && !CaveManager.Instance.UsingMVR) {
					print("cave testing print : Reset Position");
					VRCDefaultCaveAdapter.Instance.ResetPosition(pos, smooth);
				} else
					DesktopCameraController.Instance.ResetPosition(pos, smooth);
			} else {
				ThirdPersonAvatar.ResetPosition(pos, smooth);
			}
		}

		/// <summary>
		/// Rotation always goes to the desktop camera controller, whatever routing SetKBCameraPos
		/// chose for position.
		/// </summary>
		public void SetKBCameraRot(Quaternion rot, bool smooth = true) {
			if (!IsMine())
				return;
			DesktopCameraController.Instance.ResetRotation(rot, smooth);
		}

		/// <summary>
		/// Guarded again because the session subscriptions and InternalChangeViewState call this
		/// directly, bypassing the public checks.
		/// </summary>
		private void InternalTeleportXRTo(Vector3 destination) {
			if (!IsMine()) {
				return;
			}

			XRRig.TeleportTo(destination);
		}

		private void InternalOrientXRTo(Quaternion orientation) {
			if (!IsMine()) {
				return;
			}

			XRRig.OrientTo(orientation);
		}

		/// <summary>
		/// Only sets the reactive value; Start's subscription does the BIM select/deselect, and the
		/// owner's subscription replicates it.
		/// </summary>
		public void SelectElement(int elementId) {
			RxSelectedElementId.Value = elementId;
		}

		/// <summary>
		/// An element whose SourceID is not an integer is ignored.
		/// </summary>
		public void SelectElement(WelmeTor.BIM.Element element) {
			int id;
			if (int.TryParse(element.SourceID, out id)) {
				SelectElement(id);
			}
		}

		public void SelectUGC(string guid) {
			RxSelectedUGCGuid.Value = guid;
		}
		#endregion

		#region VRC network
		/// <summary>
		/// Each key is optional and only the keys present are applied. Setting the reactive
		/// selections here fires Start's subscriptions, so a peer's selection is also selected or
		/// deselected in the local BIM view.
		/// </summary>
		public override void OnRemoteReceiveUpdate(Dictionary<string, byte[]> receivedData) {
			base.OnRemoteReceiveUpdate(receivedData);
			if (receivedData.TryGetValue(KEY_USER_NAME, out byte[] bytes)) {
				RxUserName.Value = Deserialize<string>(bytes);
				Debug.Log("!"+RxUserName.Value);
			}
			if (receivedData.TryGetValue(KEY_DEVICE_NAME, out bytes)) {
				DeviceName = Deserialize<string>(bytes);
				// Desktop peers get no visible XR rig.
				XRRig.gameObject.SetActive(DeviceName != "Desktop");
			}
			if (receivedData.TryGetValue(KEY_USER_ID, out bytes)) {
				UserId = Deserialize<string>(bytes);
			}
			if (receivedData.TryGetValue(KEY_FOLLOW_TARGET, out bytes)) {
				// Writes the field directly; the owner-side poll does not run on remote copies, so
				// nothing is sent back.
				_followId = Deserialize<string>(bytes);
			}
			if (receivedData.TryGetValue(KEY_IN_WELCOME_ROOM, out bytes)) {
				InWelcomeRoom = Deserialize<bool>(bytes);
			}
			if (receivedData.TryGetValue(KEY_TOOL_TYPE, out bytes)) {
				XRToolManager.CurrentTool = Deserialize<UserToolType>(bytes);
			}
			if (receivedData.TryGetValue(KEY_SELECTED_ELEMENT, out bytes)) {
				RxSelectedElementId.Value = Deserialize<int>(bytes);
			}
			if (receivedData.TryGetValue(KEY_SELECTED_UGC, out bytes)) {
				RxSelectedUGCGuid.Value = Deserialize<string>(bytes);
			}
			if (receivedData.TryGetValue(KEY_THIRD_PERSON_ACTIVE, out bytes)) {
				ThirdPersonAvatar.gameObject.SetActive(Deserialize<bool>(bytes));
			}
			if (receivedData.TryGetValue(KEY_MUTE_ACTIVE, out bytes)) {
				isMuted = Deserialize<bool>(bytes);
			}
			if (receivedData.TryGetValue(KEY_DEAF_ACTIVE, out bytes)) {
				isDeafened = Deserialize<bool>(bytes);
			}
			if (receivedData.TryGetValue(KEY_USER_COLOR, out bytes)) {
				userColor.Value = Deserialize<string>(bytes);
			}
			if (receivedData.TryGetValue(KEY_KB_POINTER, out bytes)) {
				KBPointerActive = Deserialize<bool>(bytes);
			}
		}

		/// <summary>
		/// Full snapshot for peers that join later. Third-person state is read from the WalkMode
		/// setting and mute/deafen state from VoiceChatWrapper rather than from this object's
		/// fields.
		/// </summary>
		public override Dictionary<string, byte[]> GetNetInitData() {
			return new Dictionary<string, byte[]>() {
			{ KEY_USER_NAME, Serialize(RxUserName.Value) },
			{ KEY_FOLLOW_TARGET, Serialize(_followId) },
			{ KEY_DEVICE_NAME, Serialize(DeviceName) },
			{ KEY_USER_ID, Serialize(UserId) },
			{ KEY_IN_WELCOME_ROOM, Serialize(InWelcomeRoom) },
			{ KEY_TOOL_TYPE, Serialize(XRToolManager.CurrentTool) },
			{ KEY_SELECTED_ELEMENT, Serialize(RxSelectedElementId.Value) },
			{ KEY_SELECTED_UGC, Serialize(RxSelectedUGCGuid.Value) },
			{ KEY_THIRD_PERSON_ACTIVE, Serialize(ReactiveStruct.GetGlobalValue<bool>("KBUI", "WalkMode")) },
			{ KEY_MUTE_ACTIVE, Serialize(VoiceChatWrapper.Instance.IsMuted) },
			{ KEY_DEAF_ACTIVE, Serialize(VoiceChatWrapper.Instance.IsDeafened) },
			{ KEY_USER_COLOR, Serialize(userColor.Value) },
			{ KEY_KB_POINTER, Serialize(ReactiveStruct.GetGlobalValue<bool>("KBUI", "PointerMode")) }
		};
		}

		/// <summary>
		/// Runs on the owning client: registers for mute messages, becomes LocalInstance and takes
		/// its id and initial name from the options user name.
		/// </summary>
		public override void OnStartAuthority() {
			Debug.Log("Local user generated");
			base.OnStartAuthority();

			NetworkManager.NetworkMessageReceivedHandler += OnMutePropertyChanged;
			LocalInstance = this;

			UserId = GlobalData.Options.UserName;
			RxUserName.Value = UserId;
			_userId = UserId;

			//Start with walk mode off, since when the app is used along with VR, this mode is disabled causing issues
			ReactiveStruct.SetGlobalValue("KBUI", "WalkMode", false);

			// Seeds the global LocalUserName with the current name, then follows it, so later UI
			// edits rename the user and reach peers through the name subscription.
			ReactiveStruct.SetGlobalValue("KBUI", "LocalUserName", RxUserName.Value);
			ReactiveStruct.GetGlobalDict("KBUI").GetValueAsObservable<string>("LocalUserName")
				.Subscribe(name => {
					RxUserName.Value = name;
				}).AddTo(this);

			// Starts from the group's welcome-room state without running the entry teleport,
			// because the property is set directly.
			InWelcomeRoom = SessionManager.Instance.GetSessionProperty<bool>(SessionManager.KEY_GROUP_IN_WELCOME_ROOM);

			AddSub(RxUserName.DistinctUntilChanged().Subscribe(
				a => SyncValue(KEY_USER_NAME, a)));
			// _followId is a plain field, so it is polled every frame and only changes are synced.
			AddSub(Observable.EveryUpdate().
				Select(_ => _followId).DistinctUntilChanged().
				Subscribe(a => SyncValue(KEY_FOLLOW_TARGET, a)));
			AddSub(RxSelectedElementId.DistinctUntilChanged().
				Subscribe(a => SyncValue(KEY_SELECTED_ELEMENT, a)));
			AddSub(RxSelectedUGCGuid.DistinctUntilChanged().
				Subscribe(a => SyncValue(KEY_SELECTED_UGC, a)));

			if (XRDeviceManager.HasXR()) {
				DeviceName = XRDeviceManager.DeviceName;
			} else {
				DeviceName = "Desktop";
			}

			// The group welcome-room property drives this client's view state, including echoes of
			// its own ChangeViewState calls.
			AddSub(SessionManager.Instance.GetReactiveSessionProperty<bool>(SessionManager.KEY_GROUP_IN_WELCOME_ROOM).
				Subscribe(a => InternalChangeViewState(a)));
			// Shared by the orientation subscription below and kept between its emissions.
			bool desktopIsFollowing = false;
			AddSub(SessionManager.Instance.GetReactiveSessionProperty<Vector3>(SessionManager.KEY_GROUP_DESTINATION).
				DistinctUntilChanged().
				Subscribe(a => {
					// The destination is always stored; the teleport only happens for a present XR
					// user who is not the presenter but follows one.
					SessionPos = a;
					if (DesktopCameraController.Instance == null)
						return;
					if (!IsXRUserPresent())
						return;
					if (RxPresenting.Value)
						return;
					if(RxInOtherPresentation.Value || RxPresenting.Value) {
                        TeleportXRToPresentation();
					}
				}));
			AddSub(SessionManager.Instance.GetReactiveSessionProperty<Quaternion>(SessionManager.KEY_GROUP_ORIENTATION).DistinctUntilChanged().
				Subscribe(a => {
					if (DesktopCameraController.Instance != null) {
						// Checks whether the desktop camera is following any transform under the
						// local User.
						desktopIsFollowing = (DesktopCameraController.Instance.CurrentFollowTarget != null && DesktopCameraController.Instance.CurrentFollowTarget.GetComponentInParent<User>() == LocalInstance);
					}
					// Group orientation is applied to the XR rig only while presenting or
					// following the presenter, and not while the desktop camera follows the local
					// user.
					if (PresenterID == UserId || PresenterID == FollowingId) {
						//if pad => pad/vr take dominance
						if (!desktopIsFollowing) {
							InternalOrientXRTo(a);
						}
                    }
				}));
			AddSub(SessionManager.Instance.GetReactiveSessionProperty<string>(SessionManager.KEY_PRESENTER_ID).
				Subscribe(a => {
					PresenterChangeState(a);
				}));
			// If the removed content is the current selection, the selection is cleared so no
			// stale guid stays selected.
			AddSub(UGCManager.Instance.GetRemoveStream().
				Subscribe(a => {
					if (a._id == SelectedUGCGuid)
						SelectUGC("");
				}));

			// WalkMode changes are ignored in a plain cave setup; otherwise they toggle the
			// third-person avatar and replicate that state.
			AddSub(ReactiveStruct.GetGlobalDict("KBUI").GetValueAsObservable<bool>("WalkMode").Where(_ => { 
				return GlobalData.Settings.caveSettings.IsActive == false || CaveManager.Instance.UsingIgloo == true || CaveManager.Instance.UsingMVR == true;
			}).DistinctUntilChanged().Subscribe(
				a => {
					SyncValue(KEY_THIRD_PERSON_ACTIVE, a);
					ThirdPersonAvatar.gameObject.SetActive(a);
				}));
			// Voice-chat mute and deafen state are polled each frame because they are plain
			// properties; only changes are synced.
			AddSub(Observable.EveryUpdate()
				.Select(_ => VoiceChatWrapper.Instance.IsMuted).DistinctUntilChanged()
				.Subscribe(a => SyncValue(KEY_MUTE_ACTIVE, a)));
			AddSub(Observable.EveryUpdate()
				.Select(_ => VoiceChatWrapper.Instance.IsDeafened).DistinctUntilChanged()
				.Subscribe(a => SyncValue(KEY_DEAF_ACTIVE, a)));
			AddSub(userColor.DistinctUntilChanged().Subscribe(
				a => SyncValue(KEY_USER_COLOR, a)));
			AddSub(ReactiveStruct.GetGlobalDict("KBUI").GetValueAsObservable<bool>("PointerMode").
				DistinctUntilChanged()
				.Subscribe(a => SyncValue(KEY_KB_POINTER, a)));

			// The XR rig and camera are active only when an XR device is present.
			XRRig.gameObject.SetActive(XRDeviceManager.HasXR());
			XRCam.gameObject.SetActive(XRDeviceManager.HasXR());
		}

		/// <summary>
		/// Removes the handler added in OnStartAuthority, so mute messages stop reaching this
		/// object.
		/// </summary>
		public override void OnStopAuthority() {
			base.OnStopAuthority();
			NetworkManager.NetworkMessageReceivedHandler -= OnMutePropertyChanged;
			XRUIManager.ClearRegistration();
		}
		#endregion
		/// <summary>
		/// Casts a 2.5-unit ray from the given origin, here named dir, along trans.forward against
		/// the orbit-camera layers plus Doors. RaycastWrapper then collects the door ids for that
		/// hit, and UpdateHiddenDoors reconciles them with the path's list.
		/// </summary>
		private void HideDoors(Transform trans, Vector3 dir, List<int> hidingdoorList) {
			//hide walls in the middle
			var origin = dir;
			RaycastHit wallHit, doorhit;
			Physics.Raycast(new Ray(origin, trans.forward), out wallHit, 2.5f, DesktopCameraController.Instance._orbitCamLayerMask | (1 << LayerMask.NameToLayer("Doors")));
			Debug.DrawRay(origin, trans.forward);
			List<int> hitDoors = RaycastWrapper.RaycastAgainsDoors(wallHit, new Ray(trans.position, trans.forward).direction, out doorhit, DesktopCameraController.Instance._orbitCamLayerMask | (1 << LayerMask.NameToLayer("Doors")));
			BIMManager.Instance.UpdateHiddenDoors(hidingdoorList, hitDoors);
		}

		//bim building must be at zero state
		public void GenerateMeasuringBox(int ElementID, bool isXR = false, bool selection = false) {
			// Builds an axis-aligned box from every vertex of the element's meshes in a frame
			// turned by minus project north, so the box follows the project axes. For each axis it
			// picks the box edge nearest the user and places a ruler along it, rotating the
			// endpoints back with the inverse matrix.
			var vertexCount = 0;
			Vector3 vertexCenter = Vector3.zero;
			float bimProjectNorth = BIMManager.Instance.GetSiteProjectNorth();
			
			Matrix4x4 sceneRotationMatrix = Matrix4x4.Rotate(Quaternion.Euler(0, -bimProjectNorth, 0));

			// Start-up bounds for the Min/Max fold; real vertices replace them on the first
			// comparison.
			Vector3 sceneMin = 99999f * Vector3.one;
			Vector3 sceneMax = -99999f * Vector3.one;
            
			List<GameObject> allTargetGO;
			BIMManager.TryGetGameObjectsFromElementID(ElementID, out allTargetGO);

			List<MeshFilter> meshFilters = new List<MeshFilter>();
			foreach (var item in allTargetGO) {
				MeshFilter[] allMF = item.GetComponentsInChildren<MeshFilter>(true);
                meshFilters.AddRange(allMF);
            }
		
			Debug.Log("go " + allTargetGO.Count + ", meshFilters:" + meshFilters.Count);

			foreach (MeshFilter mf in meshFilters) {
				Mesh mesh = mf.sharedMesh;
				Matrix4x4 meshToWorldMatrix = mf.gameObject.transform.localToWorldMatrix;
				meshToWorldMatrix = sceneRotationMatrix * meshToWorldMatrix;

				Vector3[] vertices = mesh.vertices;
				for (int i = 0; i < vertices.Length; i++) {
					Vector3 vertWorldPos = meshToWorldMatrix.MultiplyPoint(vertices[i]);

					sceneMax = Vector3.Max(sceneMax, vertWorldPos);
					sceneMin = Vector3.Min(sceneMin, vertWorldPos);
					vertexCenter += vertWorldPos;
					vertexCount++;
				}
			}

			// An element with no mesh vertices gets no rulers.
			if(vertexCount == 0) {
				return;
			}
			vertexCenter /= vertexCount;

			Matrix4x4 invSceneRotMat = Matrix4x4.Rotate(Quaternion.Euler(0, bimProjectNorth, 0));
			// The user's camera is rotated into the same frame, so distances to the box edges
			// compare like with like.
			Vector3 userPos = isXR ? XRCam.transform.position : KBCam.transform.position;
			userPos = sceneRotationMatrix.MultiplyPoint(userPos);
			Vector3 overallAABBext = sceneMax - sceneMin;
			Vector3 firstPlanePos = sceneMin, secondPlanePos = sceneMin, thirdPlanePos = sceneMin;
			Vector3 xAxis = new Vector3(overallAABBext.x,0,0);
			Vector3 yAxis = new Vector3(0,overallAABBext.y,0);
			Vector3 zAxis = new Vector3(0,0,overallAABBext.z);

			// The X edge starts at the min corner and moves to the top and then the far side when
			// its midpoint gets closer to the user. Example: min (0,0,0), extent (4,3,2), user at
			// (2,10,0): moving up gives 49 against 100, moving back would give 53 against 49, so
			// the ruler runs from (0,3,0) to (4,3,0).
			if ((firstPlanePos + xAxis * 0.5f - userPos).sqrMagnitude > (firstPlanePos + xAxis * 0.5f + yAxis - userPos).sqrMagnitude)
				firstPlanePos += yAxis;
			if ((firstPlanePos + xAxis * 0.5f - userPos).sqrMagnitude > (firstPlanePos + xAxis * 0.5f + zAxis - userPos).sqrMagnitude)
				firstPlanePos += zAxis;
			// Outside selection mode a persistent UGC measurement is created, or updated if its
			// stored id still resolves; in selection mode slots 0, 1 and 2 of RulerSelection get
			// the X, Y and Z rulers.
			if(!selection) {
				if (!rulerDicX.ContainsKey(ElementID) || !UGCManager.Instance.TryGetUserGenerateContent(rulerDicX[ElementID], out UserGenerateContent ruler)) {
					rulerDicX[ElementID] = UGCManager.Instance.CreateOrUpdate(
						UGCExtensions.NewMeasurement((invSceneRotMat.MultiplyPoint(firstPlanePos)), invSceneRotMat.MultiplyPoint(firstPlanePos + xAxis))
						, null, true);
				} else {
					UGCManager.Instance.CreateOrUpdate(
						UGCExtensions.NewMeasurement((invSceneRotMat.MultiplyPoint(firstPlanePos)), invSceneRotMat.MultiplyPoint(firstPlanePos + xAxis)),
						rulerDicX[ElementID],
						true);
				}
			} else {
				RulerSelection.Instance.UpdateRuler(0, UGCExtensions.NewMeasurement((invSceneRotMat.MultiplyPoint(firstPlanePos)), invSceneRotMat.MultiplyPoint(firstPlanePos + xAxis)), isXR);
			}

			// The Y edge is chosen the same way, testing the X offset and then the Z offset.
			if ((secondPlanePos + yAxis * 0.5f - userPos).sqrMagnitude > (secondPlanePos + yAxis * 0.5f + xAxis - userPos).sqrMagnitude)
				secondPlanePos += xAxis;
			if ((secondPlanePos + yAxis * 0.5f - userPos).sqrMagnitude > (secondPlanePos + yAxis * 0.5f + zAxis - userPos).sqrMagnitude)
				secondPlanePos += zAxis;
			if (!selection) {
				if (!rulerDicY.ContainsKey(ElementID) || !UGCManager.Instance.TryGetUserGenerateContent(rulerDicY[ElementID], out UserGenerateContent ruler)) {
					rulerDicY[ElementID] = UGCManager.Instance.CreateOrUpdate(
						UGCExtensions.NewMeasurement((invSceneRotMat.MultiplyPoint(secondPlanePos)), invSceneRotMat.MultiplyPoint(secondPlanePos + yAxis))
						, null, true);
				} else {
					UGCManager.Instance.CreateOrUpdate(
						UGCExtensions.NewMeasurement((invSceneRotMat.MultiplyPoint(secondPlanePos)), invSceneRotMat.MultiplyPoint(secondPlanePos + yAxis)),
						rulerDicY[ElementID],
						true);
				}
			} else {
				RulerSelection.Instance.UpdateRuler(1, UGCExtensions.NewMeasurement((invSceneRotMat.MultiplyPoint(secondPlanePos)), invSceneRotMat.MultiplyPoint(secondPlanePos + yAxis)), isXR);
			}

			// The Z edge tests the X offset and then the Y offset.
			if ((thirdPlanePos + zAxis * 0.5f - userPos).sqrMagnitude > (thirdPlanePos + zAxis * 0.5f + xAxis - userPos).sqrMagnitude)
				thirdPlanePos += xAxis;
			if ((thirdPlanePos + zAxis * 0.5f - userPos).sqrMagnitude > (thirdPlanePos + zAxis * 0.5f + yAxis - userPos).sqrMagnitude)
				thirdPlanePos += yAxis;
			if (!selection) {
				if (!rulerDicZ.ContainsKey(ElementID) || !UGCManager.Instance.TryGetUserGenerateContent(rulerDicZ[ElementID], out UserGenerateContent ruler)) {
					rulerDicZ[ElementID] = UGCManager.Instance.CreateOrUpdate(
						UGCExtensions.NewMeasurement((invSceneRotMat.MultiplyPoint(thirdPlanePos)), invSceneRotMat.MultiplyPoint(thirdPlanePos + zAxis))
						, null, true);
				} else {
					UGCManager.Instance.CreateOrUpdate(
						UGCExtensions.NewMeasurement((invSceneRotMat.MultiplyPoint(thirdPlanePos)), invSceneRotMat.MultiplyPoint(thirdPlanePos + zAxis)),
						rulerDicZ[ElementID],
						true);
				}
			} else {
				RulerSelection.Instance.UpdateRuler(2, UGCExtensions.NewMeasurement((invSceneRotMat.MultiplyPoint(thirdPlanePos)), invSceneRotMat.MultiplyPoint(thirdPlanePos + zAxis)), isXR);
			}
		}

		/// <summary>
		/// For the given session destination we calculate a relative offset to the presenter that is teleported.
		/// Teleport to lead presentation: if user is N-th in the user list, we teleport him N/2 meters away (alternating left/right).
		/// </summary>
		public void TeleportXRToPresentation() {
			// The count is the local user's 1-based position in UserList. Odd positions step along
			// the presenter camera's right-plus-forward diagonal and even ones along
			// left-plus-forward. The 3rd user lands 1.5 units from SessionPos on the right
			// diagonal; if no user matches PresenterID, the direction stays zero and the teleport
			// goes to SessionPos itself.
			float userCountPresenting = 0f;
			foreach (User u in SessionManager.Instance.UserList) {
				userCountPresenting++;
				if (u == LocalInstance)
					break;
			}
			var dir = new Vector3(0, 0, 0);
			foreach (User u in SessionManager.Instance.UserList) {
				if (u.UserId == PresenterID) {
					var cam = u.DesktopUserInstance.Cam.transform;
					dir = ((userCountPresenting % 2f) == 1 ? cam.right + cam.forward : cam.right * -1f + cam.forward).normalized;
					break;
				}
			}
			InternalTeleportXRTo(XRRig.GetPosFromHeadPos(SessionPos + dir * userCountPresenting / 2f));
		}

		/// <summary>
		/// Acts only on messages addressed to the local user id. Changing VoiceChatWrapper's mute
		/// is then picked up by the per-frame poll and replicated as KEY_MUTE_ACTIVE.
		/// </summary>
		private void OnMutePropertyChanged(Dictionary<string, byte[]> propertiesChanged)
		{
			if (propertiesChanged.ContainsKey(MUTE_ACTIVITY)) {
				MuteInfo info = Deserialize<MuteInfo>(propertiesChanged[MUTE_ACTIVITY]);
				
				print("Mute info is = " + info.uiD + " bool = " + info.isMuted);
				
				if(info.uiD == LocalInstance.UserId){
					VoiceChatWrapper.Instance.IsMuted = info.isMuted;
				}
			}
		}
	}
}
