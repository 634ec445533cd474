using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using WelmeTor.UnityApp;
using WelmeTor.UnityApp.UI;
using static UnityPlayer.Parts.ViewerUserRig;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// Following another user in a multi-user session (--do=...): a desktop user follows another through the app's
    /// presentation (UIPresenterController: the presenter's id is a session property; joining sets the desktop camera
    /// on the presenter's camera, mirrored), and UIFollowPanel (a placeholder of the controls it looks up, under the
    /// user's UI root) shows whom the camera follows:
    ///   present            the local user starts a presentation (UIPresenterController.StartPresentation)
    ///   follow:NAME        waits until the user named NAME presents, joins (UIPresenterController.JoinPresentation)
    ///                      and prints the follow panel and the camera's state
    ///   wait-follow:X/Y/Z  waits until the local camera, following, stands at X/Y/Z, then prints it
    /// </summary>
    public partial class ViewerPart
    {
        private UIFollowPanel _followPanel;

        private async Task<bool> DoFollow(string[] action)
        {
            if (action[0] != "present" && action[0] != "follow" && action[0] != "wait-follow") return false;
            if (UIPresenterController.Instance == null)
            {
                // the controller's notifications are scene assets; its actions need only the session
                var controller = new GameObject("Presenter Controller");
                controller.SetActive(false);
                UIPresenterController.Instance = controller.AddComponent<UIPresenterController>();
            }
            switch (action[0])
            {
                case "present":
                    UIPresenterController.Instance.StartPresentation();
                    Console.WriteLine("[follow] '{0}' presents", User.LocalInstance.RxUserName.Value);
                    return true;
                case "follow":
                    User followed;
                    while ((followed = Users().FirstOrDefault(u => u.RxUserName.Value == action[1])) == null || User.LocalInstance.PresenterID != followed.UserId) await Task.Delay(10);
                    UIPresenterController.Instance.JoinPresentation();
                    OpenFollowPanel();
                    await Task.Delay(300);
                    PrintFollow();
                    return true;
                case "wait-follow":
                    var point = Point(action[1]);
                    var camera = User.LocalInstance.KBCam.transform;
                    while (Vector3.Distance(camera.position, point) > 0.05f) await Task.Delay(10);
                    PrintFollow();
                    return true;
            }
            return false;
        }

        private void OpenFollowPanel()
        {
            UIFromCodePart.RegisterPlaceholders();
            var root = User.LocalInstance.GetComponentInChildren<UserUIRoot>(true);
            var go = new GameObject("Follow Panel", typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(root.transform, false);
            _followPanel = go.AddComponent<UIFollowPanel>();
            foreach (var holder in new[] { "_followButtonBG", "_followOriginalButton", "_targetNameHolder" })
            {
                var child = new GameObject(holder, typeof(RectTransform));
                child.transform.SetParent(go.transform, false);
                Set(_followPanel, holder, child);
            }
            Set(_followPanel, "_followUserNameLabelPrefab", Resources.Load<GameObject>("UIFromCode/ListItemButton"));
            go.SetActive(true);
        }

        private void PrintFollow()
        {
            var camera = DesktopCameraController.Instance;
            var target = camera.CurrentFollowTarget == null ? null : camera.CurrentFollowTarget.GetComponentInParent<User>();
            Console.WriteLine("[follow] camera {0} following '{1}' at {2}", camera.ControlType, target == null ? "" : target.RxUserName.Value, User.LocalInstance.KBCam.transform.position);
            var name = _followPanel.transform.Find("_targetNameHolder").GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Select(t => t.text);
            Console.WriteLine("[follow] UIFollowPanel {0}: '{1}'", _followPanel.gameObject.activeSelf ? "shown" : "hidden", string.Join(" ", name));
        }
    }
}
