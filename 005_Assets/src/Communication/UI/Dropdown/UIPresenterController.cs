/*
 * Keeps the local user's presentation UI in step with the session's presenter. It polls
 * User.LocalInstance.PresenterID each frame; on a change it shows the presenter border, resets
 * everything or opens an invitation, and updates the notification and invitation texts. A second
 * poll combines the presenter with FollowingId and hides the top-right notification while the user
 * follows the presenter. Start, Join, End and Leave change session and camera state, and the
 * invited and calledbysidepanel flags decide whether the notification may appear. Instance exposes
 * the copy that survives Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace WelmeTor.UnityApp.UI {
public class UIPresenterController : MonoBehaviour
{

    GameObject notification;
    [SerializeField] GameObject invitation;
    [SerializeField] GameObject TopRightHolder;
    [SerializeField] GameObject PresentationPrefab;

    [SerializeField] GameObject border;
    [SerializeField] Button borderEndButton;
    public static UIPresenterController Instance;
    /// <summary>
    /// Set once the invitation has been dismissed or cleared; only then may the notification
    /// reappear when the user stops following.
    /// </summary>
    bool invited = false;
    /// <summary>
    /// Set by ClearInvites; while it is true, ActivateNotification leaves the notification hidden.
    /// </summary>
    bool calledbysidepanel = false;
    // Start is called before the first frame update
    void Start()
    {
        // Standalone runs return before Instance is set, so nothing here is wired.
        if (GlobalData.Options.IsStandalone) {
            return;
        }
        // Copies of this canvas that belong to remote users are destroyed, which leaves Instance
        // to the local one.
        if (!UserUIRoot.IsMine(transform)) {
            Debug.Log("[PresentationController] Canvas Notification on remote user, destroy");
            Destroy(this.gameObject);
            return;
        }
        Instance = this;
        notification = Instantiate(PresentationPrefab, TopRightHolder.transform);
        notification.transform.SetAsFirstSibling();

        var presenter = Observable.EveryUpdate().Select(x => { return User.LocalInstance.PresenterID; }).DistinctUntilChanged().ToReactiveProperty();
        presenter.Subscribe((string a) => {
            // An empty ID means no presentation and resets the UI; any other ID opens the
            // invitation for this user.
            if (a == User.LocalInstance.UserId) {
                border.SetActive(true);
            }else if(a == "") {
                CancelPresentation();
            }else if (a != User.LocalInstance.UserId) {
                Instance.RecieveInvitation();
            }
            // The last user whose UserId matches supplies the name; if none matches, the name
            // stays empty.
            string userName = "";
            foreach (var user in SessionManager.Instance.UserList)
            {
                if (user.UserId == a)
                    userName = user.RxUserName.Value;
            }
            if(a == User.LocalInstance.UserId)
            {
                notification.GetComponent<UIPresenterIndicator>().ChangeNotification("");
                invitation.GetComponent<UIPresenterIndicator>().ChangeNotification("");
            }else if (a == "")
            {
                //clean up
                notification.GetComponent<UIPresenterIndicator>().ChangeNotification("");
                invitation.GetComponent<UIPresenterIndicator>().ChangeNotification("");
			}else
            {
                notification.GetComponent<UIPresenterIndicator>().ChangeNotification(userName + " is presenting".Localize());

                invitation.GetComponent<UIPresenterIndicator>().ChangeNotification(
                
                    userName + " is hosting a presentation!".Localize() + "\n\n" +
                        "Do you want to join now?".Localize());
			}

        }).AddTo(this);

        // Only non-client instances end the presentation. The check reruns whenever the user count
        // changes and ends the presentation if a non-empty presenter ID matches no listed user.
        if (!GlobalData.Options.IsClient) {
            // End the presentation once the presenter is no longer in the session
            Observable.EveryUpdate().Select(_ => SessionManager.Instance.UserList.Count).DistinctUntilChanged().ToReactiveProperty().Subscribe(_ => {
                var exists = false;
                foreach (var user in SessionManager.Instance.UserList) {
                    if (user.UserId == User.LocalInstance.PresenterID) {
                        exists = true;
                    }
                }
                if (!exists && !string.IsNullOrEmpty(User.LocalInstance.PresenterID)) {
                    EndPresentation();
                }
            }).AddTo(this);
        }

        

        var following = Observable.EveryUpdate().Select(x => { return User.LocalInstance.FollowingId; }).DistinctUntilChanged().ToReactiveProperty();
        // True when the user follows the presenter. With presenter "A", following "A" hides the
        // notification, while following "" shows it again if invited. Two empty IDs also compare
        // equal.
        presenter.CombineLatest(following, (l, r) => {
            return l == r;
        }).DistinctUntilChanged().ToReactiveProperty().Subscribe((a) => {
            if (a)
            {
                notification.SetActive(false);
            }
            else
            {
				if (invited)
				{
                    notification.SetActive(true);
                }
            }
        }).AddTo(this);
        borderEndButton.onClick.AddListener(EndPresentation);

        // The observers first fire on later frames, so this call starts everything hidden and
        // clears both flags.
        CancelPresentation();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    public void CancelPresentation()
    {
        notification.SetActive(false);
        border.SetActive(false);
        invitation.SetActive(false);
        invited = false;
        calledbysidepanel = false;

	}
    public void JoinPresentation()
    {
		print("Presentation joining " + User.LocalInstance.PresenterID);
        ReactiveStruct.SetGlobalValue("KBUI", "WalkMode", false);
        // t becomes the presenter's keyboard camera transform and the camera is fixed to it;
        // FollowingId is taken from the User that owns it.
        Transform t = null;
        foreach (var user in SessionManager.Instance.UserList)
        {
            if (user.UserId == User.LocalInstance.PresenterID)
            {
                t = user.KBCam.transform;
            }
        }
        DesktopCameraController.Instance.SetTransformTarget(t);
        User.LocalInstance.FollowingId = t.GetComponentInParent<User>().UserId;
        DesktopCameraController.Instance.ChangeControlType(CameraControlType.Fix);


        // dialogue
        DialogueController.KBInstance.CallDialogue("You have joined".Localize() +"\n"+ t.GetComponentInParent<User>().RxUserName.Value + "`s presentation.".Localize(), 2.0f);
        // Messages show for two seconds on the desktop dialogue and, when it exists, on the local
        // VR one.
        if(DialogueController.LocalVRInstance != null)DialogueController.LocalVRInstance.CallDialogue("You have joined".Localize() + "\n" + t.GetComponentInParent<User>().RxUserName.Value + "`s presentation.".Localize(), 2.0f);

        //XR Movement
		User.LocalInstance.TeleportXRToPresentation();
    }


   

    public void StartPresentation(){

        print("Presentation Starting " + User.LocalInstance.UserId);
        DialogueController.KBInstance.CallDialogue("You have started a presentation.".Localize(), 2.0f);
        if (DialogueController.LocalVRInstance != null) DialogueController.LocalVRInstance.CallDialogue("You have started a presentation.".Localize(), 2.0f);
        // Only the session property is written here; the border appears through the presenter
        // observer once PresenterID equals the local ID.
        SessionManager.Instance.UpdateSessionProperty(SessionManager.KEY_PRESENTER_ID, User.LocalInstance.UserId);
    }

    public void EndPresentation()
    {
        print("Presentation Ending " + User.LocalInstance.UserId);
        DialogueController.KBInstance.CallDialogue("You have ended a presentation.".Localize(), 2.0f);
        if (DialogueController.LocalVRInstance != null) DialogueController.LocalVRInstance.CallDialogue("You have ended a presentation.".Localize(), 2.0f);
        // When PresenterID becomes empty, the presenter observer reads it as no presentation and
        // calls CancelPresentation.
        SessionManager.Instance.UpdateSessionProperty(SessionManager.KEY_PRESENTER_ID, "");
    }
    public void LeavePresentation() {

        print("Presentation Leaving " + User.LocalInstance.PresenterID);
        DesktopCameraController.Instance.SetTransformTarget(null);
        DesktopCameraController.Instance.ChangeControlType(CameraControlType.Free);
        DialogueController.KBInstance.CallDialogue("You have left the presentation.".Localize(), 2.0f);
        if(DialogueController.LocalVRInstance != null) DialogueController.LocalVRInstance.CallDialogue("You have left the presentation.".Localize(), 2.0f);
        // Clearing FollowingId makes the presenter and following IDs differ, so the notification
        // returns if invited.
        User.LocalInstance.FollowingId = "";
    }
    public void RecieveInvitation()
    {
        invitation.SetActive(true);
    }
    public void CloseInvitation()
    {
        invitation.SetActive(false);
        invited = true;
	}
    
    public void ClearInvites() {
        invitation.SetActive(false);
        calledbysidepanel = true;
        invited = true;
    }

    public void ActivateNotification() {
        if (!calledbysidepanel) {
            notification.SetActive(true);
        }
    }
}
}
