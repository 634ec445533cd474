/*
 * Shows or hides a user's desktop avatar (head, body and name tag) each frame, and fades other
 * users' avatars by their distance from the desktop camera. Start binds the name tag text to the
 * user's name stream and moves the local user's own avatar to the GridLineXR layer. Update then
 * decides visibility, keeps the body upright and, for remote users only, calls HandleFadeOut.
 * HandleFadeOut computes an opacity and hands it to SetOpacity. The User in the parent hierarchy
 * supplies all follow, ownership and presentation state.
 */
using TMPro;
using UnityEngine;
using UniRx;

namespace WelmeTor.UnityApp
{
    public class DesktopAvatarController : MonoBehaviour
    {
        Transform _camTrans;
        [SerializeField] Transform _modelTrans;

        Vector2 _fadeOutOnCameraRange = new Vector2(0.2f, 1f);

        Mesh _headMesh;
        Mesh _bodyMesh;


        public GameObject _head;
        public GameObject _body;
        public Transform _nameTag;

        User _user;

        /// <summary>
        /// Material instance taken from the first renderer SetOpacity processes; once set it is
        /// reused and assigned to every renderer it processes, so they all share one opacity.
        /// </summary>
        Material avatarMat;

        // Start is called before the first frame update
        void Start()
        {
            _user = GetComponentInParent<User>();

            // DistinctUntilChanged skips repeats of the same name, the true argument finds the
            // TextMeshPro even while it is inactive, and AddTo(this) disposes the subscription
            // with this component.
            System.IDisposable userNameSub = _user.RxUserName
            .DistinctUntilChanged()
            .Subscribe(a =>
            {
                TMPro.TMP_Text nameText = _nameTag.GetComponentInChildren<TextMeshPro>(true);
                nameText.text = a;
            }).AddTo(this);


            //if local, set layer to gridlineXR
            if (GetComponentInParent<User>().IsMine())
            {
                VRCGOUtil.ChangeLayerRecur(_head.transform, LayerMask.NameToLayer("GridLineXR"));
                VRCGOUtil.ChangeLayerRecur(_body.transform, LayerMask.NameToLayer("GridLineXR"));
                VRCGOUtil.ChangeLayerRecur(_nameTag.transform, LayerMask.NameToLayer("GridLineXR"));
            }


            _camTrans = DesktopCameraController.Instance.Cam.transform;
        }

        // Update is called once per frame
        void Update()
        {
            bool isFollowedByThis = false;
            // An empty FollowingId skips the lookup; otherwise the loop keeps the last user whose
            // id matches, and followedUser stays null when none does.
            if (GetComponentInParent<User>().FollowingId != "")
            {
                User followedUser = null;
                foreach (User u in SessionManager.Instance.UserList)
                {
                    if (u.UserId == GetComponentInParent<User>().FollowingId)
                    {
                        followedUser = u;
                    }
                }
                if (SessionManager.Instance.UserList.Contains(followedUser))
                {
                    isFollowedByThis = true;
                }
            }

            // Hidden when the third-person avatar is active, when this user follows a user in the
            // session, or when the local user has RxFollowingVR set; returning here also skips the
            // upright fix and the fade.
            if (_user.ThirdPersonAvatar.isActiveAndEnabled || isFollowedByThis || (_user.RxFollowingVR.Value && GetComponentInParent<User>().IsMine()))
            {
                _head.SetActive(false);
                _body.SetActive(false);
                _nameTag.gameObject.SetActive(false);
                return;
            }
            else
            {
                _head.SetActive(true);
                _body.SetActive(true);
                _nameTag.gameObject.SetActive(true);
            }



            // Keeps only yaw and zeroes pitch and roll, so the body turns but stays upright.
            _body.transform.eulerAngles = new Vector3(0, _body.transform.eulerAngles.y, 0);

            //if the avatar is another user, fade out at small distances
            if (!GetComponentInParent<User>().IsMine())
            {
                HandleFadeOut();
            }
        }


        void HandleFadeOut()
        {
            float distance = (DesktopCameraController.Instance.Cam.transform.position - transform.position).magnitude;
            //if local user is loading in another presentation, also fade out avatar
            if (!_user.IsMine() && User.LocalInstance.RxInOtherPresentation.Value && _user.UserId == _user.PresenterID)
            {
                SetOpacity(1f);
                return;
            }
            // When the camera follows this avatar, the unsmoothed orbit distance replaces the
            // measured one, and Fly control forces the distance to 0, the near end of the 0.2 to 1
            // range.
            if (DesktopCameraController.Instance.CurrentFollowTarget == transform)
            {
                distance = DesktopCameraController.Instance.UnsmoothedOrbitDistance;
                if (DesktopCameraController.Instance.ControlType == CameraControlType.Fly)
                {
                    distance = 0;
                }
            }
            float value = RenderTools.Smoothstep(_fadeOutOnCameraRange.x, _fadeOutOnCameraRange.y, distance);
            SetOpacity(value);

        }

        void SetOpacity(float value)
        {
            //loop through all child objects, and change their alpha value to the value. fade opaque everything but the name tag, then render in below the name tag
            foreach (Renderer r in _modelTrans.GetComponentsInChildren<Renderer>())
            {
                // Renderers with these object names keep their own materials and are never faded.
                if (r.gameObject.name != "Plate" && r.gameObject.name != "ChatIndicator" && r.gameObject.name != "Name" && r.gameObject.name != "CursorPointer" && r.gameObject.name != "Sphere")
                {
                    if (avatarMat == null)
                    {
                        avatarMat = r.material;
                    }
                    avatarMat.SetFloat("_Opacity", value);
                    // Below 0.99 the shared material uses the FadeOpaque blend mode so the opacity
                    // shows; for example 0.5 fades, while 0.99 and above switch back to Opaque.
                    if (value < 0.99f)
                    {
                        SetStandardBlendingMode.SetupMaterialWithBlendMode(avatarMat, SetStandardBlendingMode.BlendMode.FadeOpaque);
                    }
                    else
                    {
                        SetStandardBlendingMode.SetupMaterialWithBlendMode(avatarMat, SetStandardBlendingMode.BlendMode.Opaque);
                    }
                    r.material = avatarMat;

                }
            }

        }


    }
}
