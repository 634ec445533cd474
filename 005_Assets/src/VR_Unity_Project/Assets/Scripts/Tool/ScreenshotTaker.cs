/*
 * Renders off-screen images from one dedicated camera. It produces a project thumbnail saved to
 * disk, and photos that can be annotated and uploaded. Awake keeps a single instance in Instance.
 * TakePhoto stores the pose for the current mode, renders it through TakeNewScreenShot and can
 * pass the result through the document editor's annotation. Depending on whether the hub backend
 * id equals HubStrings.NONE, it then either uploads the image or hands the texture to the callback
 * with an empty uri. Both render paths draw into a temporary render texture, read it back into a
 * Texture2D and then switch the camera off.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using BestHTTP;
using LanveVex;
using WelmeTor.UnityApp.UI;

namespace WelmeTor.UnityApp
{
    public class ScreenshotTaker : MonoBehaviour
    {
        public static ScreenshotTaker Instance;

        /// <summary>
        /// Output size in pixels for every render. The same values size both the render texture and
        /// the read-back rectangle.
        /// </summary>
        public int Width = 1920;
        public int Height = 1080;

        /// <summary>
        /// Poses are kept separately for desktop and XR, so a capture in one mode never uses the
        /// other mode's last pose.
        /// </summary>
        private Vector3 _pos;
        private Quaternion _rot;
        private Vector3 _XRpos;
        private Quaternion _XRrot;
        public Camera RenderringCamera;

        private void Awake()
        {
            // A second instance destroys its whole GameObject and leaves the first one registered.
            if (Instance != null)
            {
                Debug.LogWarning("[VRC Screenshot taker] Duplicated instance found");
                Destroy(this.gameObject);
                return;
            }
            Instance = this;
        }
        
        public void TakeThumbnail(Vector3 camPos, Vector3 LookAtPostion)
        {
            var originalCullingMaskLayers = RenderringCamera.cullingMask;
            
            // Each line clears one layer's bit from the mask. If UserModel were layer 9, 1 << 9 is
            // 512, and its complement keeps every other bit. The original mask is restored at the
            // end.
            RenderringCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("UserModel"));
            RenderringCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("UserNameSelf"));
            RenderringCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("UserGenerateContent"));
            RenderringCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("UI"));

            RenderringCamera.enabled = true;
            
            var originalFOV = RenderringCamera.fieldOfView;
            
            // The field of view grows with the scene's scaled height: 90 × height × y scale ÷ 2,
            // clamped to 20–60 degrees. A scaled height of 1 gives 45; a height of 0.2 gives 9,
            // which is raised to 20.
            RenderringCamera.fieldOfView = Mathf.Clamp(90f * BIMManager.Instance.SceneBound.size.y * BIMManager.Instance.GetSceneTransform().localScale.y / 2f, 20f, 60f);
            
            
            RenderringCamera.transform.position = camPos;
            RenderringCamera.transform.LookAt(LookAtPostion, Vector3.up);
            var rt = new RenderTexture(Width, Height, 24);
            rt.antiAliasing = 8;
            RenderringCamera.targetTexture = rt;
            Texture2D screenShot = new Texture2D(Width, Height, TextureFormat.RGB24, false);
            // ReadPixels copies from the active render texture. The camera target and the active
            // texture are reset before the render texture is destroyed.
            RenderringCamera.Render();
            RenderTexture.active = rt;
            screenShot.ReadPixels(new Rect(0, 0, Width, Height), 0, 0);
            RenderringCamera.targetTexture = null;
            RenderTexture.active = null;
            Destroy(rt);
            RenderringCamera.enabled = false;

            // Written as ProjectThumbnail.jpg under a session folder inside
            // GlobalData.Options.FolderName.
            var bytes = screenShot.EncodeToJPG();
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(
                System.IO.Path.Combine(GlobalData.Options.FolderName, "session"), "ProjectThumbnail.jpg"), bytes);

            RenderringCamera.cullingMask = originalCullingMaskLayers;
            RenderringCamera.fieldOfView = originalFOV;
        }
        
        public string TakePhoto(Vector3 position, Quaternion rotation, Action<string, Texture2D> callback, bool AllowAnnotate = false, bool IsXR=false, Action onCancel=null, Action onFail=null, int eleId = -1)
        {
            if (IsXR == true)
            {
                _XRpos = position;
                _XRrot = rotation;
                // In XR, the side panel is hidden through the global VRUI value before the image
                // is rendered.
                ReactiveStruct.SetGlobalValue("VRUI", "ShowSidePanel", false);
            }
            else
            {
                _pos = position;
                _rot = rotation;
            }

            var screenShot = TakeNewScreenShot(IsXR);
            
            if (AllowAnnotate == true)
            {
                if (HttpClientHub.Instance.BackEndID != HubStrings.NONE)
                {
                    var ssEditor = IsXR ? UIHubDocumentEditor.VRVersion : UIHubDocumentEditor.KBVersion;
                    if (ssEditor != null)
                    {
                        if (IsXR)
                        {
                           // The XR editor is given the element id before annotation starts. The
                           // annotated texture then goes through the upload-or-callback step.
                           ssEditor.VRSetUpText(eleId); 
                        }
                        ssEditor.StartAnnotate(screenShot, position,onCancel).Subscribe(a =>
                        {
                            if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
                            {
                                UploadImage(a, callback, onFail);
                            }
                            else
                            {
                                callback.Invoke("", a);
                            }
                        });
                    }
                }
                else
                {
                    var ssEditor = IsXR ? UIHubDocumentEditor.VRVersion : UIHubDocumentEditor.KBVersion;
                    if (ssEditor != null)
                    {
                        if (IsXR)
                        {
                           ssEditor.VRSetUpText(eleId); 
                        }
                        ssEditor.StartAnnotate(screenShot, position,onCancel).Subscribe(a =>
                        {
                            if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
                            {
                                UploadImage(a, callback, onFail);
                            }
                            else
                            {
                                callback.Invoke("", a);
                            }
                        });
                    }
                }
                
            }
            else
            {
                // When BackEndID equals HubStrings.NONE, the image is uploaded and the callback
                // receives the server's uri. Otherwise the callback runs at once with an empty
                // uri.
                if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
                {
                    UploadImage(screenShot, callback, onFail);
                }
                else
                {
                    callback.Invoke("", screenShot);
                }
            }

            // Results reach callers only through the callbacks; the returned string is empty.
            return "";
        }

        private void UploadImage(Texture2D screenShot, Action<string, Texture2D> callback, Action onFail = null)
        {
            var bytes = screenShot.EncodeToJPG();
            Debug.Log("[VRC Screenshot taker] Uploading image");
            // On success, the thumbnailUri from the response JSON is passed to the callback along
            // with the original texture. A null or failed response logs a message and calls
            // onFail, if one was given.
            HttpClient.Instance.Upload("image", bytes, "image.jpg", (req, resp) =>
            {
                if (resp is not null && resp.IsSuccess)
                {
                    var resDict = HttpClient.ConvertJSON<Dictionary<string, string>>(resp.DataAsText);
                    callback.Invoke(resDict["thumbnailUri"],screenShot);
                }
                else
                {
                    Debug.Log("[VRC Screenshot taker] Upload failed");
                    
                    onFail?.Invoke();
                }
            });
        }
        
        private void HubIssueUpload(object obj, Action<string> callback, Action onFail = null)
        {
            
        }

        
        public Texture2D TakeNewScreenShot(bool isXR)
        {
            RenderringCamera.enabled = true;
            // Uses the pose that TakePhoto stored for the given mode.
            RenderringCamera.transform.position = isXR ? _XRpos:_pos;
            RenderringCamera.transform.rotation = isXR ? _XRrot:_rot;
            var rt = new RenderTexture(Width, Height, 24);
            rt.antiAliasing = 8;
            RenderringCamera.targetTexture = rt;
            Texture2D ret = new Texture2D(Width, Height, TextureFormat.RGB24, false);
            RenderringCamera.Render();
            RenderTexture.active = rt;
            ret.ReadPixels(new Rect(0, 0, Width, Height), 0, 0);
            RenderringCamera.targetTexture = null;
            RenderTexture.active = null;
            Destroy(rt);
            RenderringCamera.enabled = false;
            
            return ret;
        }
        
        
    }
}
