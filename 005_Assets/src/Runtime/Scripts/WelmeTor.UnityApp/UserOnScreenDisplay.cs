/*
 * Shows another user's pointer as a badge of their initials in their colour, placed at that user's
 * pointer end point as seen from the local viewer's camera. On the local user's own avatar, the
 * object switches itself off. Start puts the keyboard and XR badges on separate layers and
 * subscribes to the user's colour and name. Each subscription applies the current value at once
 * and every later change, and ends when this component is destroyed. Update repositions the
 * keyboard badge every frame, and the XR badge as well while a local XR user is present.
 */
using UnityEngine;
using System;
using UniRx;
using UnityEngine.UI;

namespace WelmeTor.UnityApp
{
    public class UserOnScreenDisplay : MonoBehaviour
    {
        public GameObject KBObject;
        public GameObject XRObject;
        private User _user;

        void Start()
        {
            _user = GetComponentInParent<User>();
            if (User.LocalInstance == _user)
            {
                gameObject.SetActive(false);
                return;
            }

            VRCGOUtil.ChangeLayerRecur(KBObject.transform, LayerMask.NameToLayer("GridLineKB"));
            VRCGOUtil.ChangeLayerRecur(XRObject.transform, LayerMask.NameToLayer("GridLineXR"));

            _user.userColor.DistinctUntilChanged().DoOnSubscribe(() =>
            {
                // The stored colour is resolved through the local user's GetUserColor before it is
                // applied.
                var c = User.LocalInstance.GetUserColor(_user.userColor.Value);
                SetColor(c);
            }).Subscribe(color =>
            {
                var c = User.LocalInstance.GetUserColor(color);
                SetColor(c);
            }).AddTo(this);

            _user.RxUserName.DistinctUntilChanged().DoOnSubscribe(() =>
            {
                SetName(_user.RxUserName.Value);
            }).Subscribe(name => { SetName(name); }).AddTo(this);
        }

        void Update()
        {
            if (User.LocalInstance == _user)
                return;

            UpdateCursorIndicator(false);
            if (User.LocalInstance.IsXRUserPresent())
            {
                UpdateCursorIndicator(true);
            }
        }

        /// <summary>
        /// The camera used is the XR camera for XR; otherwise, when CAVE mode is on, the CAVE
        /// camera covering the point; otherwise the keyboard camera.
        /// </summary>
        public void UpdateCursorIndicator(bool IsXR)
        {
            var cursorOG = IsXR ? XRObject : KBObject;
            var targetPos = GetComponentInParent<PresentationPointer>().endPos;
            if (cursorOG == null)
                return;

            var cam = IsXR ? User.LocalInstance.XRCam :
                GlobalData.Settings.caveSettings.IsActive ? CaveCameraController.CaveCams.GetCameraFromWorldPoint(targetPos) : User.LocalInstance.KBCam;

            if (cam == null)
                return;


            var forward = cam.transform.TransformDirection(Vector3.forward);
            var targetVector = (targetPos - cam.transform.position);

            var ray = new Ray(cam.transform.position, targetVector);
            // Tests for geometry in the way, stopping 10% short of the point so the surface it
            // rests on does not count. A point 10 units away is tested over 9 units. A blocked
            // badge is dimmed to 0.45.
            if (RaycastWrapper.Raycast(ray, out var hit, Vector3.Distance(cam.transform.position, (targetPos - targetVector * 0.1f))))
            {
                SetAlpha(0.45f);
            }
            else
            {
                SetAlpha(0.85f);
            }

            // A negative dot product means the point is behind the camera, so the badge is hidden.
            if (Vector3.Dot(forward, targetVector) < 0)
            {
                cursorOG.gameObject.SetActive(false);
                return;
            }
            else
            {
                cursorOG.gameObject.SetActive(true);
            }

            var screenPos = cam.WorldToScreenPoint(targetPos);
            // World length spanned by 100 pixels at the point's depth; the next value is the same
            // measure taken at the near clip plane.
            float worldUnitPerPixel = (cam.ScreenToWorldPoint(new Vector3(100, 0, screenPos.z)) -
                                       cam.ScreenToWorldPoint(new Vector3(0, 0, screenPos.z))).magnitude;
            float worldUnitPerPixelMin = (cam.ScreenToWorldPoint(new Vector3(100, 0, cam.nearClipPlane)) -
                                       cam.ScreenToWorldPoint(new Vector3(0, 0, cam.nearClipPlane))).magnitude;

            // Non-XR badges are pulled to just past the near plane with a fixed scale, larger in
            // CAVE mode, which keeps their size on screen constant.
            screenPos.z = IsXR ? screenPos.z : 0.0001f + cam.nearClipPlane;
            var cursorScale = Vector3.one * (IsXR ? (worldUnitPerPixelMin) * worldUnitPerPixel * 50 : 
                GlobalData.Settings.caveSettings.IsActive ? 0.05f : 0.00025f);
            var cursorPos = cam.ScreenToWorldPoint(screenPos);
            // In CAVE mode the badge sits along that pixel's ray, at the wall distance of the
            // controller covering the point.
            if (!(IsXR) && GlobalData.Settings.caveSettings.IsActive && CaveCameraController.CaveCams.GetCameraControllerFromWorldPoint(targetPos) != null)
            {
                cursorPos = cam.ScreenPointToRay(screenPos).GetPoint(
                    CaveCameraController.CaveCams.GetCameraControllerFromWorldPoint(targetPos).WallDistance);
            }
            var cursorForward = IsXR ? (cam.transform.position - cursorPos).normalized : -cam.transform.forward;

            cursorOG.transform.position = cursorPos;
            cursorOG.transform.forward = cursorForward;
            cursorOG.transform.localScale = cursorScale;
        }

        /// <summary>
        /// Only text colours change, and each text keeps its alpha, so dimming applied by SetAlpha
        /// survives a colour change.
        /// </summary>
        void SetColor(Color _color)
        {
            var images = GetComponentsInChildren<Image>();
            var texts = GetComponentsInChildren<Text>();

            foreach (var text in texts)
            {
                text.color = new Color(_color.r, _color.g, _color.b, text.color.a);
            }
        }
        void SetAlpha(float _alpha)
        {
            var images = GetComponentsInChildren<Image>();
            var texts = GetComponentsInChildren<Text>();

            foreach (var image in images)
            {
                image.color = new Color(image.color.r, image.color.g, image.color.b, _alpha);
            }

            foreach (var text in texts)
            {
                text.color = new Color(text.color.r, text.color.g, text.color.b, _alpha);
            }
        }

        /// <summary>
        /// Initials are the first letters of the first two space-separated words, upper-cased.
        /// Empty pieces from repeated spaces still count toward the two: "mary ann lee" gives "MA",
        /// but "jo  park" gives "J".
        /// </summary>
        void SetName(string _name)
        {
            string initials = "";
            int c = 0;
            foreach (var n in _name.ToUpper().Split(' '))
            {
                c++;
                if (n.Length > 0)
                    initials += n[0];

                if (c == 2)
                    break;
            }

            var texts = GetComponentsInChildren<Text>();
            foreach (var text in texts)
            {
                if (text == null)
                    continue;

                text.text = initials;
            }
        }
    }
}
