/*
 * Builds the tool picker: a column of radio-style buttons, one per UserToolType, for the desktop
 * or XR tool manager of the owning User. A string property polled each frame mirrors the current
 * tool and is bound to every button. When it changes, the value is parsed back and assigned to the
 * tool manager. Two derived flags, being in the welcome room and a failed backend connection,
 * drive each button's "Disable" binding and its hover tooltip text. Desktop buttons also get
 * function-key labels; in XR a Return button is added instead.
 */
using System.Linq;
using TMPro;
using UIFromCode;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using WelmeTor;
using WelmeTor.Common.Hub;
using static WelmeTor.UnityApp.HubGlobal;

namespace WelmeTor.UnityApp.UI
{
    public class UIToolDropDown : MonoBehaviour
    {
        [SerializeField] private GameObject _toolButtonPrefab;

        private void Start()
        {
            var xr = UserUIRoot.IsXR(transform);
            var user = GetComponentInParent<User>();
            var toolManager = xr ? user.XRToolManager : user.KBToolManager;

            // Reads the tool manager's current tool every frame as its enum name;
            // ToReactiveProperty makes it the value the radio buttons are bound to.
            var toolObs = Observable.EveryUpdate().DistinctUntilChanged().Select((_) => toolManager.CurrentTool.ToString()).ToReactiveProperty();

            // Each distinct non-empty value is parsed back to a UserToolType and assigned only
            // when it differs from the current tool. A string that is not an enum name makes
            // Enum.Parse throw.
            toolObs.DistinctUntilChanged().Where(a => !string.IsNullOrEmpty(a)).Select(a => (UserToolType)System.Enum.Parse(typeof(UserToolType), a)).Subscribe(a =>
            {
                if(toolManager.CurrentTool != a)
                {
                    toolManager.CurrentTool = a;
                }
            }).AddTo(this);

            // True while the user is in the welcome room; it is polled each frame and emitted only
            // on change.
            var welcomeRoom = Observable.EveryUpdate().Select((x) =>
            {
                return user.InWelcomeRoom;
            }).DistinctUntilChanged().ToReactiveProperty();

            // Being in the welcome room alone makes this true. Outside it, the flag is true when
            // the backend ID is not NONE and RXFailedToConnect is true; with the ID equal to NONE,
            // a failed connection is ignored.
            var backend = Observable.CombineLatest(welcomeRoom, HttpClientHub.Instance.RXFailedToConnect, (l, r) =>
            {
                return l || (HttpClientHub.Instance.BackEndID != HubStrings.NONE && r);
            }).DistinctUntilChanged().ToReactiveProperty();

            // In the welcome room the tooltip is the localized room message. Outside it, when the
            // backend flag is set, the tooltip is the localized no-authorization message followed
            // by the backend name, with one backend name swapped for a fixed display string;
            // otherwise it is an empty string.
            ReactiveProperty<string> disableText = Observable.CombineLatest<bool, bool, string>(welcomeRoom, backend, (l, r) =>
            {
                if (!l)
                {
                    return r ? StringExtensions.Localize(TooltipHoverTrigger.TOOL_NO_AUTHORIZATION) + (HttpClientHub.Instance._backend.Backend.ToString() == HubStrings.BIM360 ? "Autodesk® BIM 360™" : HttpClientHub.Instance._backend.Backend.ToString()) : "";
                }

                return StringExtensions.Localize(TooltipHoverTrigger.TOOL_DISABLE_ROOM);
            }).ToReactiveProperty();

            var group = new UIContext(this.gameObject);

            // Stays true unless a matching project user is found whose Create permission is false.
            bool permission = true;

            // Only backends other than WelmeTor and None are checked; the local user is matched by
            // email against HubColorManager.USERList.
            if (HubGlobal.BackendID != BackendType.WelmeTor && HubGlobal.BackendID != BackendType.None)
            {
                ProjectUser LocalProjUser = null;
                try
                {
                    // First throws when no user matches; the exception is caught and logged, and
                    // permission stays true.
                    LocalProjUser = HubColorManager.USERList.First(a => a.Email == HttpClientHub.Instance.UserEmail);
                }
                catch (System.Exception ex)
                {
                    Debug.LogError("[UIIssueItems] Internal SetUp var LocalProjUser exeption" + ex.Message);
                }
                if (LocalProjUser != null)
                    permission = LocalProjUser.Permissions.Create;
            }

            group.Space(15);
            // Each button carries its tool's enum name as the value it stands for in toolObs, and
            // gets an icon name.
            var measureAutoTool = group.RadioButtonAsButton("Measure (Auto)".Localize(), new UIBinding(toolObs), UserToolType.AxisMeasurement.ToString(), _toolButtonPrefab)
               .Set("Icon", "AxisMeasure");
            // The measurement, drawing and sunlight tools depend only on the welcome room flag.
            measureAutoTool.Bind("Disable", new UIBinding(welcomeRoom));
            TooltipHoverTrigger.AttachHoverTipTrigger(measureAutoTool.gameObject, welcomeRoom, disableText);

            group.Space(15);
            var measureTwoPointsTool = group.RadioButtonAsButton("Measure (2 points)".Localize(), new UIBinding(toolObs), UserToolType.TwoPointsMeasurement.ToString(), _toolButtonPrefab)
                .Set("Icon", "2PointsMeasure");
            measureTwoPointsTool.Bind("Disable", new UIBinding(welcomeRoom));
            TooltipHoverTrigger.AttachHoverTipTrigger(measureTwoPointsTool.gameObject, welcomeRoom, disableText);

            group.Space(15);
            var drawTool = group.RadioButtonAsButton("Draw annotation".Localize(), new UIBinding(toolObs), UserToolType.FreeHandAnnotation.ToString(), _toolButtonPrefab)
                .Set("Icon", "FreeHandAnnotation");
            drawTool.Bind("Disable", new UIBinding(welcomeRoom));
            TooltipHoverTrigger.AttachHoverTipTrigger(drawTool.gameObject, welcomeRoom, disableText);

            group.Space(15);
            var commentTool = group.RadioButtonAsButton("Comment".Localize(), new UIBinding(toolObs), UserToolType.Comment.ToString(), _toolButtonPrefab)
                                       .Set("Icon", "Comment");
            // Comment and screenshot use the backend flag only outside standalone mode and with
            // Create permission. In any other case they are bound to a constant true Disable with
            // a fixed tooltip.
            if (!GlobalData.Options.IsStandalone && permission)
            {
                commentTool.Bind("Disable", new UIBinding(backend));
                TooltipHoverTrigger.AttachHoverTipTrigger(commentTool.gameObject, backend, disableText);
            }
            else
            {
                commentTool.Bind("Disable", new UIBinding(new ReactiveProperty<bool>(true)));
                TooltipHoverTrigger.AttachHoverTipTrigger(commentTool.gameObject, new ReactiveProperty<bool>(true), new ReactiveProperty<string>("This tool is included in\nWelmeTor LITE"));
            }

            // Desktop shortcut label for this tool; the labels for the remaining tools are set at
            // the end, after the XR return.
            if (!xr)
                commentTool.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "F6";
            
            group.Space(15);
            
            var screenShotTool = group.RadioButtonAsButton("Take screenshot".Localize(), new UIBinding(toolObs), UserToolType.ScreenShot.ToString(), _toolButtonPrefab)
                .Set("Icon", "Screenshot");
            if (!GlobalData.Options.IsStandalone && permission)
            {
                screenShotTool.Bind("Disable", new UIBinding(backend));
                TooltipHoverTrigger.AttachHoverTipTrigger(screenShotTool.gameObject, backend, disableText);
            }
            else
            {
                screenShotTool.Bind("Disable", new UIBinding(new ReactiveProperty<bool>(true)));
                TooltipHoverTrigger.AttachHoverTipTrigger(screenShotTool.gameObject, new ReactiveProperty<bool>(true), new ReactiveProperty<string>("This tool is included in\nWelmeTor LITE"));
            }

            if (!xr)
                screenShotTool.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "F7";
            
            group.Space(15);
            var sunlightTool = group.RadioButtonAsButton("Adjust sunlight".Localize(), new UIBinding(toolObs), UserToolType.SunPlacement.ToString(), _toolButtonPrefab)
                .Set("Icon", "SunPlacement");
            sunlightTool.Bind("Disable", new UIBinding(welcomeRoom));
            TooltipHoverTrigger.AttachHoverTipTrigger(sunlightTool.gameObject, welcomeRoom, disableText);
            
            group.Space(15);
            var sharedBimRooms = group.RadioButtonAsButton("Create and place".Localize(), new UIBinding(toolObs), UserToolType.CreateAndPlace.ToString(), _toolButtonPrefab)
                .Set("Icon", "CreateAndPlace");
            // Create and place ignores permission; only standalone mode binds it to a constant
            // true Disable.
            if (!GlobalData.Options.IsStandalone)
            {
                sharedBimRooms.Bind("Disable", new UIBinding(welcomeRoom));
                TooltipHoverTrigger.AttachHoverTipTrigger(sharedBimRooms.gameObject, welcomeRoom, disableText);
            }
            else
            {
                sharedBimRooms.Bind("Disable", new UIBinding(new ReactiveProperty<bool>(true)));
                TooltipHoverTrigger.AttachHoverTipTrigger(sharedBimRooms.gameObject, new ReactiveProperty<bool>(true), new ReactiveProperty<string>("This tool is included in\nWelmeTor LITE"));
            }

            if (!xr)
                sharedBimRooms.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "F9";

            group.Space(15);
            // Section cut gets no Disable binding or tooltip.
            var sectioncut = group.RadioButtonAsButton("Section cut".Localize(), new UIBinding(toolObs), UserToolType.SectionCut.ToString(), _toolButtonPrefab)
                .Set("Icon", "SectionCut");

            // XR gets a Return button that hides this picker, and setup stops here, so the
            // function-key labels below are set only on desktop.
            if (xr)
            {
                group.Space(10);

                group.Button("Return".Localize(), () =>
                {
                    this.gameObject.SetActive(false);
                });
                return;
            }


            // With the labels set above, F3 to F10 follow the button order from top to bottom.
            measureAutoTool.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "F3";
            measureTwoPointsTool.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "F4";
            drawTool.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "F5";
            sunlightTool.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "F8";
            sectioncut.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "F10";

        }
    }
}
