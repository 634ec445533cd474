/*
 * Animates and fades an avatar model. Update sets the Animator's Walking flag from horizontal
 * movement since the last frame. A pre-render callback, registered while enabled, sets the model's
 * opacity per camera: full for any camera other than the desktop camera, and by distance when the
 * desktop camera follows this avatar's orbit target or its user's KBCam. Start replaces the first
 * renderer's material with the one returned by RegisterMaterialUsage, and SetOpacity writes that
 * single material to every renderer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    /// <summary>
    /// set up animation for third person avatar
    /// </summary>
    public class ThirdPersonAvatarAnimationController : MonoBehaviour
    {
        /// <summary>
        /// Update treats zero as meaning no sample has been taken yet.
        /// </summary>
        private Vector3 previousPos = Vector3.zero;
        private Vector3 currentPos = Vector3.zero;
        private Quaternion previousRot = Quaternion.identity;
        private Quaternion currentRot = Quaternion.identity;
    
        Transform _camTrans;
        Transform _modelTrans;
        Transform _neckTrans;
        ThirdPersonAvatarController _avatarController;

        float _currentOrbitalCamDistance = 0;

        private Material avatarMat;

        public Dictionary<Camera, KeyValuePair<bool, float>> OpacityRecord = new Dictionary<Camera, KeyValuePair<bool, float>>();
    
    
        private void Start()
        { 
            // fetch references to better understand avatar state
            _modelTrans = transform.Find("Model");
            _neckTrans = transform.Find("Neck");
            _camTrans = DesktopCameraController.Instance.Cam.transform;
            _avatarController = transform.GetComponentInParent<ThirdPersonAvatarController>();
            avatarMat = _modelTrans.GetComponentInChildren<Renderer>().material;
            avatarMat = WelmeTorRenderControl.RegisterMaterialUsage(avatarMat, true, true);
            _modelTrans.GetComponentInChildren<Renderer>().material = avatarMat;

        }

        private void OnEnable()
        {
            // Subscribed in OnEnable and removed in OnDisable, so a disabled avatar gets no render
            // callbacks.
            CameraPreCull.onPreRender += OnPreRender;
        }

        private void OnDisable()
        {
            CameraPreCull.onPreRender -= OnPreRender;
        }

        private void Update()
        {
            // Check if the avatar has moved by comparing current position with previous position
            currentPos = transform.position;
        
            // On the first frame, or for an avatar exactly at the origin, the position is compared
            // with itself, so Walking is false.
            if (previousPos == Vector3.zero)
            {
                previousPos = currentPos;
            }
        
            // Only X/Z count; for example, a move from (1,5,2) to (1,6,2) is purely vertical and
            // leaves Walking false.
            Vector2 currentPos2D = new Vector2(currentPos.x, currentPos.z);
            Vector2 previousPos2D = new Vector2(previousPos.x, previousPos.z);
        
            // Calculate the movement distance between current position and previous position
            float distance = Vector2.Distance(currentPos2D, previousPos2D);
        
            // Determine whether the avatar has moved based on the distance threshold
            if (distance > 0)
            {
                // Any horizontal change above zero sets Walking, however small.
                _modelTrans.GetComponent<Animator>().SetBool("Walking", true);
            }
            else
            {
                _modelTrans.GetComponent<Animator>().SetBool("Walking", false);
            }

            // Store the current position as the previous position for the next frame
            previousPos = currentPos;
        }

        void OnPreRender()
        {
            // Does nothing until Start has found the neck and the camera.
            if (_neckTrans == null || _camTrans == null)
            {
                return;
            }
            // Camera.current is the camera about to render; every other camera sees the avatar
            // fully opaque.
            if (Camera.current != DesktopCameraController.Instance.Cam)
            {
                SetOpacity(Camera.current, 1);
                return;
            }
            // distance sensitive hiding
            if ((DesktopCameraController.Instance.CurrentFollowTarget == _avatarController.orbitTarget))
            {
                // When the camera orbits this avatar, the opacity comes from the unsmoothed orbit
                // distance through Smoothstep between 0.2 and 0.5, so the avatar fades as the
                // camera comes close.
                SetOpacity(Camera.current, RenderTools.Smoothstep(0.2f, 0.5f, DesktopCameraController.Instance.UnsmoothedOrbitDistance));
            }
            else if ((DesktopCameraController.Instance.CurrentFollowTarget == _avatarController.GetComponentInParent<User>().KBCam.transform))
            {
                // When the camera follows the user's KBCam, the same fade uses the distance from
                // that target to the neck.
                SetOpacity(Camera.current, RenderTools.Smoothstep(0.2f, 0.5f, ((DesktopCameraController.Instance.CurrentFollowTarget.position - _neckTrans.position)).magnitude)) ;
            }
            else
            {
                SetOpacity(Camera.current, 1);
            }
        }

        void SetOpacity(Camera cam, float value)
        {
            // Runs on every render of the desktop camera and touches every child renderer.
            foreach (var r in _modelTrans.GetComponentsInChildren<Renderer>())
            {
                if (avatarMat == null)
                {
                    avatarMat = r.material;
                }
                avatarMat.SetFloat("_Opacity", value);

                // Below 0.99 the material switches to fade blending; at 0.99 or above it is
                // opaque.
                if (value < 0.99f)
                {
                    SetStandardBlendingMode.SetupTweakerMaterialWithBlendMode(avatarMat, SetStandardBlendingMode.BlendMode.FadeOpaque);
                }
                else
                {
                    SetStandardBlendingMode.SetupTweakerMaterialWithBlendMode(avatarMat, SetStandardBlendingMode.BlendMode.Opaque);
                }

                // Every renderer ends up sharing avatarMat.
                r.material = avatarMat;
            }
        }
    }

}
