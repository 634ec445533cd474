/*
 * Builds and drives the local user's follow panel: a label naming whom the camera follows, two
 * toggle buttons (annotation tool and pointer mode), orbit and mirror camera-mode buttons, and a
 * close button. Start first discards the panel unless it belongs to the local user. It then
 * derives reactive properties, mostly by polling the camera controller and the local User every
 * frame, and binds them to widgets that UIContext creates inside the serialized holders. The
 * presenting, in-other-presentation and following-VR flags of the local user decide whether the
 * whole panel is visible. The camera control type decides whether the orbit and mirror holders are
 * visible, and AddTo ties most subscriptions to this component's lifetime.
 */
using Mirror;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using WelmeTor.UnityApp.UI;
using UIFromCode;

namespace WelmeTor.UnityApp.UI
{
  /// <summary>
  /// Expects to sit under a User in the hierarchy, because Start reads that user from its parents
  /// and the close button acts on that user's flags.
  /// </summary>
  public class UIFollowPanel : MonoBehaviour
  {
    /// <summary>
    /// Prefabs used as templates for the generated widgets; each creation block is skipped when its
    /// prefab is null.
    /// </summary>
    [SerializeField]
    private GameObject _nextPrevButtonPrefab;
    [SerializeField]
    private GameObject _orbitMirrorButtonPrefab;
    [SerializeField]
    private GameObject _followUserNameLabelPrefab;
    /// <summary>
    /// Background and plain follow button that SetDesktopFollow toggles in opposite directions;
    /// they are used there without null checks, so both must be assigned.
    /// </summary>
    [SerializeField]
    private GameObject _followButtonBG;
    [SerializeField]
    private GameObject _followOriginalButton;

    /// <summary>
    /// Holders that receive generated widgets; a null holder skips its widget, except that the mode
    /// subscription at the end toggles the mirror holder whenever the orbit holder is set.
    /// </summary>
    [SerializeField]
    private GameObject _targetNameHolder;
    [SerializeField]
    private GameObject _nextTargetHolder;
    [SerializeField]
    private GameObject _prevTargetHolder;

    [SerializeField]
    private GameObject _orbitModeHolder;
    [SerializeField]
    private GameObject _orbitButtonBG;
    [SerializeField]
    private GameObject _mirrorModeHolder;
    [SerializeField]
    private GameObject _mirrorButtonBG;

    [SerializeField]
    private GameObject _closeHolder;

    private StringReactiveProperty _username = new StringReactiveProperty();

    /// <summary>
    /// All setup happens once here, and the ownership check comes first so that remote users'
    /// panels are removed before any subscription is created.
    /// </summary>
    private void Start()
    {
      // Captured for the close button, whose handler reads this user's flags rather than those of
      // User.LocalInstance.
      User user = GetComponentInParent<User>();

      bool isXR = UserUIRoot.IsXR(transform);

      if (UserUIRoot.IsMine(transform) == false)
      {
        // Destroy takes effect only at the end of the frame, so the return is what actually stops
        // the rest of setup.
        Destroy(gameObject);
        return;
      }

      // Reads the camera's current follow target every frame; the later streams derive from this
      // value.
      var followTargetRp = Observable
       .EveryUpdate()
       .Select(_ =>
       {
         return DesktopCameraController.Instance.CurrentFollowTarget;
       })
       .ToReactiveProperty()
       .AddTo(this);

      // Maps the follow target to its owning User. It yields null when nothing is followed, or
      // when the target is the local user's own third-person avatar, so the label then falls back
      // to the local user's name.
      var rpTargetUser = followTargetRp
       .Select(a =>
       {
         if (a == null)
         {
           return null;
         }

         if (a.GetComponentInParent<User>() == User.LocalInstance &&
             a.GetComponentInParent<ThirdPersonAvatarController>() != null)
         {
           return null;
         }

         return a.GetComponentInParent<User>();
       })
       .ToReactiveProperty();

      // Switch keeps only the name stream of the most recent non-null target user, so a rename of
      // the followed user reaches the label. Null users are filtered out, so the last name remains
      // when following stops.
      var rpTargetName = rpTargetUser
       .Where(a => a != null)
       .Select(a =>
       {
         return a.RxUserName;
       })
       .Switch()
       .DistinctUntilChanged()
       .ToReactiveProperty();

      // Same pattern as the name stream, but for the followed user's XR presence, which feeds the
      // icon in the XR layout.
      var rpTargetIsXR = rpTargetUser
       .Where(a => a != null)
       .Select(a =>
       {
         return a.RxXRUserPresence;
       })
       .Switch()
       .DistinctUntilChanged()
       .ToReactiveProperty();

      var rpCameraControlType = Observable
        .EveryUpdate()
        .Select(_ =>
        {
          return DesktopCameraController.Instance.ControlType;
        })
        .ToReactiveProperty()
        .AddTo(this);

      var rpPresenterID = Observable
        .EveryUpdate()
        .Select(_ =>
        {
          return User.LocalInstance.PresenterID;
        })
        .ToReactiveProperty()
        .AddTo(this);

      // True when the local user is the presenter, or when the followed target's User is the
      // presenter. Frames without a local user are skipped, so the property keeps its last value.
      // Example: UserId 5 and PresenterID 5 gives true, whatever is followed.
      var rpIsPresentingFollowTarget = Observable
        .EveryUpdate()
        .Where(_ => User.LocalInstance != null)
        .Select(_ =>
        {
          if (User.LocalInstance.PresenterID == User.LocalInstance.UserId)
          {
            return true;
          }

          if (DesktopCameraController.Instance.CurrentFollowTarget != null &&
              DesktopCameraController.Instance.CurrentFollowTarget.GetComponentInParent<User>().UserId ==
              User.LocalInstance.PresenterID)
          {
            return true;
          }

          return false;
        })
      .ToReactiveProperty()
      .AddTo(this);

      Observable
        .EveryUpdate()
        .Where(  _ =>
        {
          return followTargetRp.Value != null;
        })
        .Select(_ =>
        {
          var result = User.TryGetOtherFollowableTransform(followTargetRp.Value,
            out var mirrorTarget,
            out var orbitTargetTransform);

          return new {
            hasOther = result,
            mirrorTargetTransform = mirrorTarget,
            orbitTargetTransform = orbitTargetTransform
          };
        })
        .ToReactiveProperty()
        .AddTo(this)
        .Select(a =>
        {
          return followTargetRp.Value == null ||
          a.hasOther == false;
        })
        .ToReactiveProperty();

          // The name label is a list-item button whose click handler does nothing; it serves only
          // as a display.
          if (_targetNameHolder != null && _followUserNameLabelPrefab != null)
          {
            var cellTemplate = _followUserNameLabelPrefab;
            var tempUIContext = new UIFromCode.UIContext(_targetNameHolder, true, true);
            var label = tempUIContext.ListItemButton(null, () =>
            {
            }, cellTemplate);
            if (isXR == false)
            {
              // Combining with EveryUpdate recomputes the text every frame even when the target
              // user is unchanged, which picks up changes to names, FollowingId and PresenterID.
              // "(Me)" is chosen by comparing names, not ids.
              label.Bind("Text", rpTargetUser
                .CombineLatest(Observable.EveryUpdate(), (a, _) => a)
                .Select(a =>
                {
                  var name = "";
                  var mine = "";
                  var presenting = "";
                  if (a == null)
                  {
                    name = User.LocalInstance.RxUserName.Value;
                  }
                  else
                  {
                    name = a.RxUserName.Value;
                  }
                  if (User.LocalInstance.RxUserName.Value == name)
                  {
                    mine = "(Me)";
                  }

                  // The localized " is Presenting" is appended only when the local user follows
                  // the presenter and is not presenting itself. Example: FollowingId 7,
                  // PresenterID 7 and UserId 3 gives "Name is Presenting".
                  if (User.LocalInstance.FollowingId == User.LocalInstance.PresenterID
                      && User.LocalInstance.PresenterID != User.LocalInstance.UserId)
                  {
                    presenting = StringExtensions.Localize(" is Presenting");
                  }

                  return name + mine + presenting;
                })
                .ToReactiveProperty()
                .AddTo(this)
              );
              // Recomputed only when rpIsPresentingFollowTarget emits, but the condition reads
              // FollowingId and PresenterID directly: the Desktop icon when following another
              // presenter, the VR icon otherwise.
              label.Bind("Icon", rpIsPresentingFollowTarget
                 .Select(a =>
                 {
                   var iconSprite = "UserState_";
                   if (User.LocalInstance.FollowingId == User.LocalInstance.PresenterID
                      && User.LocalInstance.PresenterID != User.LocalInstance.UserId)
                   {
                     iconSprite += "Desktop";
                   }
                   else
                   {
                     iconSprite += "VR";
                   }

                   return iconSprite;
                 })
                .ToReactiveProperty()
              );
            } else
            {
              // XR layout of the same label with different suffixes. The local name gets "(Me)
              // Following", following another presenter ends in " Presenting", and a null target
              // user also ends in " Presenting", overriding " Following". Example: null target
              // with local name N gives "N(Me) Presenting".
              label.Bind("Text", rpTargetUser
                .CombineLatest(Observable.EveryUpdate(), (a, _) => a)
                .Select(a =>
                {
                  var name = "";
                  var mine = "";
                  var presenting = "";
                  if (a == null)
                  {
                    name = User.LocalInstance.RxUserName.Value;
                  }
                  else
                  {
                    name = a.RxUserName.Value;
                  }

                  if (User.LocalInstance.RxUserName.Value == name)
                  {
                    mine = "(Me)";
                    presenting = " Following";
                  }

                  if (User.LocalInstance.FollowingId == User.LocalInstance.PresenterID
                      && User.LocalInstance.PresenterID != User.LocalInstance.UserId)
                  {
                    presenting = " Presenting";
                  }

                  if(a == null)
                  {
                    presenting = " Presenting";
                  }

                  return name + mine + presenting;
                })
                .ToReactiveProperty()
                .AddTo(this)
              );

              // Icon updates whenever the followed user's XR presence stream emits a new value.
              label.Bind("Icon", rpTargetIsXR
                 .Select(a =>
                 {
                   var iconSprite = "UserState_";
                   if(isXR == false)
                     iconSprite += a ? "VR" : "Desktop";
                   else
                     iconSprite += "Desktop"; // XR user always show desktop icon
                   return iconSprite;
                 })
                .ToReactiveProperty()
              );
            }
          }

          // Both toggles share one prefab. Going by their handlers, the button in the next holder
          // toggles the freehand annotation tool, and the one in the prev holder flips the global
          // KBUI PointerMode flag.
          if (_nextPrevButtonPrefab != null)
          {
            if (_nextTargetHolder != null)
            {
              var tempUIContext = new UIFromCode.UIContext(_nextTargetHolder, true, true);
              var nextBtn = tempUIContext.Button("next", () =>
              {
                // A click while annotation is active returns the tool manager to its default tool;
                // any other click selects annotation.
                if (DesktopUser.Instance.ToolManager.CurrentTool == UserToolType.FreeHandAnnotation)
                {
                  DesktopUser.Instance.ToolManager.ReturnToDefault();
                }
                else
                {
                  DesktopUser.Instance.ToolManager.CurrentTool = UserToolType.FreeHandAnnotation;
                }
              }, _nextPrevButtonPrefab)
              .Set("Icon", "FreeHandAnnotation");

              // The icon is polled every frame, and DistinctUntilChanged passes on only actual
              // switches between the two sprite names.
              nextBtn.Bind("Icon", Observable
                 .EveryUpdate()
                 .Select(_ =>
                 {
                   return DesktopUser.Instance.ToolManager.CurrentTool == UserToolType.FreeHandAnnotation ? "FreeHandAnnotation" : "FreeHandAnnotationCross";
                 })
                 .DistinctUntilChanged()
                .ToReactiveProperty()
                .AddTo(this)
              );

              TooltipHoverTrigger.AttachHoverTipTrigger(nextBtn.gameObject, new ReactiveProperty<bool>(true), new ReactiveProperty<string>("Click to toggle Annotation Tool"));
            }

            if (_prevTargetHolder != null)
            {
              var tempUIContext = new UIFromCode.UIContext(_prevTargetHolder, true, true);
              var prevBtn = tempUIContext.Button("prev", () =>
              {
                // Flips a globally stored boolean keyed by "KBUI" and "PointerMode", so any other
                // reader of that global sees the change; the icon binding below reflects it on the
                // next frame.
                ReactiveStruct.SetGlobalValue("KBUI", "PointerMode", !ReactiveStruct.GetGlobalValue<bool>("KBUI", "PointerMode"));
              }, _nextPrevButtonPrefab)
              .Set("Icon", "FollowB");

              prevBtn.Bind("Icon", Observable
                 .EveryUpdate()
                 .Select(_ =>
                 {
                   return ReactiveStruct.GetGlobalValue<bool>("KBUI", "PointerMode") ? "PointerMode" : "CursorMode";
                 })
                 .DistinctUntilChanged()
                .ToReactiveProperty()
                .AddTo(this)
              );

              TooltipHoverTrigger.AttachHoverTipTrigger(prevBtn.gameObject, new ReactiveProperty<bool>(true), new ReactiveProperty<string>("Click to toggle Pointer Mode"));
            }
          }

          // Each mode button shows a dialogue naming the followed user (with argument 2) and then
          // switches the camera control type. The handler reads followTargetRp.Value's User, so it
          // relies on a follow target being present when clicked. The Selected state follows
          // rpCameraControlType.
          if (_orbitMirrorButtonPrefab != null)
          {

            if (_orbitModeHolder != null)
            {
              var tempUIContext = new UIFromCode.UIContext(_orbitModeHolder, true, true);
              var orbitBtn = tempUIContext.Button("orbit", () =>
              {
                DialogueController.KBInstance.CallDialogue("Assistant now orbits around "
                  + followTargetRp.Value.GetComponentInParent<User>().RxUserName.Value + ".", 2);
                DesktopCameraController.Instance.ChangeControlType(CameraControlType.Orbit);
              }, _orbitMirrorButtonPrefab)
              .Set("Icon", "FollowOrbit");
              orbitBtn.Bind("Selected", rpCameraControlType.Select(a => a == CameraControlType.Orbit).ToReactiveProperty());

              TooltipHoverTrigger.AttachHoverTipTrigger(orbitBtn.gameObject, new ReactiveProperty<bool>(true), new ReactiveProperty<string>("Orbit VR User"));
            }

            if (_mirrorModeHolder != null)
            {
              var tempUIContext = new UIFromCode.UIContext(_mirrorModeHolder, true, true);
              // The mirror button maps to CameraControlType.Fix, the same value the final
              // subscription uses to light the mirror background.
              var fixBtn = tempUIContext.Button("mirror", () =>
              {
                DialogueController.KBInstance.CallDialogue("Assistant now uses \n"
                   + followTargetRp.Value.GetComponentInParent<User>().RxUserName.Value + "`s view.", 2);
                  DesktopCameraController.Instance.ChangeControlType(CameraControlType.Fix);
              }, _orbitMirrorButtonPrefab)
              .Set("Icon", "FollowMirror");
              fixBtn.Bind("Selected", rpCameraControlType.Select(a => a == CameraControlType.Fix).ToReactiveProperty());

              TooltipHoverTrigger.AttachHoverTipTrigger(fixBtn.gameObject, new ReactiveProperty<bool>(true), new ReactiveProperty<string>("Mirror VR User"));
            }
          }

          // On desktop, a change to any of the three follow or presentation flags re-evaluates
          // panel visibility through SetDesktopFollow.
          if(isXR == false)
          {
            User.LocalInstance.RxFollowingVR.Subscribe(_ => { SetDesktopFollow(); }).AddTo(this);
            User.LocalInstance.RxInOtherPresentation.Subscribe(_ => { SetDesktopFollow(); }).AddTo(this);
            User.LocalInstance.RxPresenting.Subscribe(_ => { SetDesktopFollow(); }).AddTo(this);
          }

          // Click priority: leaving another user's presentation comes first. Otherwise, when
          // presenting, the button stops following VR if that is active and ends the presentation
          // if not. Otherwise it only stops following VR, and it does nothing when no flag is set.
          if (_closeHolder != null)
          {
            var tempUIContext = new UIFromCode.UIContext(_closeHolder, true, true);
            var closeBtn = tempUIContext.Button("", () =>
            {
              if(user.RxInOtherPresentation.Value)
              {
                UIPresenterController.Instance.LeavePresentation();
              }
              else if(user.RxPresenting.Value)
              {
                if(user.RxFollowingVR.Value)
                {
                  DesktopCameraController.Instance.StopFollowingVR();
                }
                else
                {
                  UIPresenterController.Instance.EndPresentation();
                }
              }
              else
              {
                if(user.RxFollowingVR.Value)
                {
                  DesktopCameraController.Instance.StopFollowingVR();
                }
              } 
            }, _orbitMirrorButtonPrefab)
              .Set("Icon", "Close");
          }

          // The effective mode is the camera control type while following VR, and Free otherwise.
          // Example: Orbit with RxFollowingVR false becomes Free, which hides the mode buttons;
          // DistinctUntilChanged stops repeated values from re-toggling objects.
          rpCameraControlType
            .CombineLatest(User.LocalInstance.RxFollowingVR, (l, r) =>
            {
              return r ? l : CameraControlType.Free;
             })
            .DistinctUntilChanged()
            .ToReactiveProperty()
            .DistinctUntilChanged()
            .Subscribe(a =>
            {
              if(_orbitModeHolder != null)
              {
                // The mode holders show only when FollowingId equals the local UserId and the mode
                // is not Free, and only the background matching Fix or Orbit is lit. The mirror
                // holder is toggled together with the orbit holder.
                if(User.LocalInstance.FollowingId == User.LocalInstance.UserId &&
                  a != CameraControlType.Free)
                {
                  _orbitModeHolder.SetActive(true);
                  _mirrorModeHolder.SetActive(true);

                  if(_mirrorButtonBG != null)
                    _mirrorButtonBG.SetActive(a == CameraControlType.Fix);

                  if(_orbitButtonBG != null)
                    _orbitButtonBG.SetActive(a == CameraControlType.Orbit);

                }
                else
                {
                  _orbitModeHolder.SetActive(false);
                  _mirrorModeHolder.SetActive(false);
                  if(_mirrorButtonBG != null)
                    _mirrorButtonBG.SetActive(false);
                  if(_orbitButtonBG != null)
                    _orbitButtonBG.SetActive(false);
                }
              }
            })
            .AddTo(this);
        }

        /// <summary>
        /// Shows the panel with the follow background when the local user is presenting, is in
        /// another presentation or is following VR. Otherwise it shows the original follow button
        /// and deactivates this panel's own GameObject.
        /// </summary>
        private void SetDesktopFollow()
        {
      if (User.LocalInstance.RxPresenting.Value)
      {
        _followButtonBG.SetActive(true);
        _followOriginalButton.SetActive(false);
        gameObject.SetActive(true);
      }
      else if(User.LocalInstance.RxInOtherPresentation.Value)
      {
        _followButtonBG.SetActive(true);
        _followOriginalButton.SetActive(false);
        gameObject.SetActive(true);
      }
      else if(User.LocalInstance.RxFollowingVR.Value)
      {
        _followButtonBG.SetActive(true);
        _followOriginalButton.SetActive(false);
        gameObject.SetActive(true);
      } else
      {
        _followButtonBG.SetActive(false);
        _followOriginalButton.SetActive(true);
        gameObject.SetActive(false);
      }
    }

    private void OrbitPointerButton()
    {

    }

    private void MirrorAnnotationButton()
    {

    }
  }
}
