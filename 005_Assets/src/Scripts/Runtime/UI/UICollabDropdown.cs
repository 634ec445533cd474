/*
 * Builds a dropdown with a presentation button and a follow-VR button, binding their text, icon
 * and disabled state to values polled every frame from the user objects. Clicks go to
 * HostPresentation or FollowVR, which pick one action on UIPresenterController or
 * DesktopCameraController and then call CloseDropdown. CloseDropdown clears the keyboard dropdown
 * stack on desktop and hides this object in XR.
 */
using UIFromCode;
using UniRx;
using UnityEngine;

namespace WelmeTor.UnityApp.UI
{
    public class UICollabDropdown : MonoBehaviour
    {
        [SerializeField]
        private GameObject _ButtonPrefab;
        [SerializeField]
        private GameObject _centerAlignedTextLabel;

        private void Start()
        {
            // The follow section reads this parent user, while the presentation section reads
            // User.LocalInstance.
            User user = GetComponentInParent<User>();
            bool isXR = UserUIRoot.IsXR(transform);

            UIFromCode.UIContext ui = new UIFromCode.UIContext(gameObject, false, false);

            ui.TextLabel("Presentation".Localize(), _centerAlignedTextLabel);
            ui.Space(4);

            // These poll the local user every frame; DistinctUntilChanged makes them emit only
            // when the ID changes.
            ReactiveProperty<string> amIPresenting = Observable.EveryUpdate()
                .Select(x => User.LocalInstance.PresenterID)
                .DistinctUntilChanged()
                .ToReactiveProperty();
            ReactiveProperty<string> amIFollowing = Observable.EveryUpdate()
                .Select(x => User.LocalInstance.FollowingId)
                .DistinctUntilChanged()
                .ToReactiveProperty();


            // True when both IDs match, including both empty: PresenterID "" and FollowingId ""
            // gives true.
            ReactiveProperty<bool> sameID = amIPresenting.CombineLatest(amIFollowing,
                (l, r) =>
                {
                    return (l == r);
                }).ToReactiveProperty();

            // Icon: when sameID is true it is "Presentation" with no presenter, else
            // "LeavePresentation"; when false it is "LeavePresentation" if we are the presenter,
            // else "JoinPresentation".
            var presentButton = ui.Button("Host Presentation".Localize(),
                    () => { HostPresentation(); }, _ButtonPrefab)
                .Set("Icon", "Presentation")
                .Bind("Text", ui.Transform(sameID, alreadyFollowing =>
                {
                    // The text ignores its argument and reads the local user's state, but is only
                    // recomputed when sameID emits. Checks run in order: presenting, in another
                    // presentation, any presenter set, else start.
                    if (User.LocalInstance.RxPresenting.Value)
                        return "Stop Presentation".Localize();
                    else if (User.LocalInstance.RxInOtherPresentation.Value)
                        return "Leave Presentation".Localize();
                    else if (User.LocalInstance.PresenterID != "" && !User.LocalInstance.RxPresenting.Value)
                        return "Join Presentation".Localize();
                    else
                        return "Start a Presentation".Localize();
                }))
                .Bind("Icon",
                    sameID.Select(a => a ?
                        (User.LocalInstance.PresenterID == "") ?
                        "Presentation" : "LeavePresentation" :
                        (User.LocalInstance.PresenterID == User.LocalInstance.UserId ?
                        "LeavePresentation" : // the ID of the presenter is us
                        "JoinPresentation"
                        )
                    ).ToReactiveProperty());

            if (isXR)
            {
                // isXR is a fixed captured value, so this property stays true and the button is
                // always disabled in XR.
                var disabled = Observable.EveryUpdate()
                    .Select(x => isXR)
                    .DistinctUntilChanged()
                    .ToReactiveProperty();

                presentButton.Bind("Disable", disabled);
            }

            ui.Space(15);
            ui.TextLabel("Operator Mode".Localize(), _centerAlignedTextLabel);
            ui.Space(4);

            // Following is disabled when there is nobody to follow or this user is in another
            // presentation.
            var buttonDisabled = Observable.EveryUpdate()
                .Select(_ => !User.AnyFollowableUser() || user.RxInOtherPresentation.Value)
                .DistinctUntilChanged()
                .ToReactiveProperty();

            var followButton =
                ui.Button("VR User".Localize(), () => { FollowVR(); }, _ButtonPrefab)
                    .Set("Icon", "Follow")
                    .Bind("Text", ui.Transform(user.RxFollowingVR, leavefollow =>
                        (leavefollow ? "Leave" : "Follow") + " " + "VR User".Localize()))
                    .Bind("Icon", user.RxFollowingVR.Select<bool, string>(a => a ? "Unfollow" : "Follow")
                        .ToReactiveProperty())
                    .Bind("Disable", buttonDisabled);

            // The tooltip text is empty unless the user is in another presentation.
            var toolTipString = user.RxInOtherPresentation.Select(a =>
            {
                if (a)
                    return TooltipHoverTrigger.TOOL_DISABLE_PRESENT.Localize();
                else
                    return "";
            }).ToReactiveProperty();

            TooltipHoverTrigger.AttachHoverTipTrigger(followButton.gameObject, buttonDisabled, toolTipString);
            ui.Space(15);

            if (isXR)
            {
                ui.Space(10);
                var returnButton = ui.Button("Return".Localize(), () => { gameObject.SetActive(false); });
            }
        }

        private void HostPresentation()
        {
            // Order matters: no presenter starts one, being the presenter ends it, following the
            // presenter leaves, otherwise joins.
            if (User.LocalInstance.PresenterID == "")
            {
                UIPresenterController.Instance.StartPresentation();
            }
            else if (User.LocalInstance.PresenterID == User.LocalInstance.UserId)
            {
                UIPresenterController.Instance.EndPresentation();
            }
            else if (User.LocalInstance.PresenterID == User.LocalInstance.FollowingId)
            {
                UIPresenterController.Instance.LeavePresentation();
            }
            else
            {
                UIPresenterController.Instance.JoinPresentation();
            }

            CloseDropdown();
        }

        private void FollowVR()
        {
            // Walk mode is turned off before following starts or stops.
            ReactiveStruct.SetGlobalValue("KBUI", "WalkMode", false);
            if (User.LocalInstance.RxFollowingVR.Value)
            {
                DesktopCameraController.Instance.StopFollowingVR();
            }
            else
            {
                DesktopCameraController.Instance.StartFollowingVR();
            }

            CloseDropdown();
        }

        void CloseDropdown()
        {
            if (!UserUIRoot.IsXR(transform))
            {
                //are we not in VR? then close the dropdown
                VRUIDropdownManager.ClearAllStackKBDropDownInfo();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
