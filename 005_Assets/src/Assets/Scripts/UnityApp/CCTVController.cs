/*
 * Turns a loaded, user-placed camera element into a controllable CCTV. PostProcess adds mesh
 * colliders, records the element's guid, and binds three reactive config values, each meant to lie
 * in -1..1. These drive the yaw of HorizontalAxis, the pitch of VerticalAxis and the field of view
 * of the frustum's camera. The values stay in step with the element's stored props both ways:
 * local edits are written back through UGCManager after a 250 ms pause, and change-stream entries
 * for this guid overwrite them. BuildUI shows the camera's render texture and three sliders bound
 * to the values. PostProcess must run before SetSelectedState or BuildUI, because both use
 * frustumRenderer.
 */
using UnityEngine;
using UnityEngine.UI;
using WelmeTor.Viewer;
using static WelmeTor.UnityApp.UserGenerateContent;
using UIFromCode;
using UniRx;
using System;
using System.Collections.Generic;
using WelmeTor.UGC;

namespace WelmeTor.UnityApp
{
    public class CCTVController : MonoBehaviour, HoverAndSelectionStyle, UIRepresentation, PostProcessRoutine
    {
        public Transform HorizontalAxis;
        public Transform VerticalAxis;

        /// <summary>
        /// Normalized settings that the sliders and the stored props both write to; the Max fields
        /// below turn them into angles.
        /// </summary>
        public ReactiveProperty<float> HorizontalConfig = new ReactiveProperty<float>(0);
        public ReactiveProperty<float> VerticalConfig = new ReactiveProperty<float>(0);
        public ReactiveProperty<float> FOVConfig = new ReactiveProperty<float>(0);


        /// <summary>
        /// These are the degrees reached at a config of ±1: a HorizontalConfig of 0.5 yaws
        /// HorizontalAxis 45 degrees, and a VerticalConfig of 0.5 pitches VerticalAxis 22.5
        /// degrees.
        /// </summary>
        public float MaxHorizontalRotation = 90;
        public float MaxVerticalRotation = 45;

        FrustumRenderer frustumRenderer;
        MeshRenderer[] hoverTargets;
        string guid;
        /// <summary>
        /// Holds the subscriptions made in PostProcess. OnDisable disposes them, so a disabled
        /// controller stops following its config and the change stream until PostProcess runs
        /// again.
        /// </summary>
        List<IDisposable> Subscriptions = new List<IDisposable>();

        /// <summary>
        /// Hovering has no visual effect on this element.
        /// </summary>
        public void SetHoverIntensity(float value, bool hovering, bool hoverStart, bool hoverEnd, Vector3 point)
        {
            
        }

        public void SetSelectedState(bool isSelected)
        {
            // The preview camera's object is active only while the element is selected, and the
            // frustum is then redrawn to match.
            frustumRenderer.TargetCam.gameObject.SetActive(isSelected);
            frustumRenderer.UpdateFrustum();
        }

        public void PostProcess(UserGenerateContent ugc)
        {
            frustumRenderer = GetComponentInChildren<FrustumRenderer>(true);
            hoverTargets = GetComponentsInChildren<MeshRenderer>();


            // workaround for need to add collision to UGC element after loading, since the mesh colliders are now sharedMesh
            foreach (var _target in hoverTargets)
            {
                // Every child MeshRenderer must also have a MeshFilter, because its sharedMesh is
                // read without a check.
                var collider = _target.gameObject.AddComponent<MeshCollider>();
                collider.sharedMesh = _target.GetComponent<MeshFilter>().sharedMesh;
                collider.gameObject.layer = LayerMask.NameToLayer("WalkableUGC");
            }

            // Setup LocalUGCData
            guid = ugc.Guid;

            // Setup Logic for UGC Update
            Subscriptions.Add(HorizontalConfig
                .Subscribe((value) =>
                { 
                    // The rotation is set outright, not added, so each new value replaces the
                    // previous angle rather than accumulating.
                    HorizontalAxis.localEulerAngles = new Vector3(0, value * MaxHorizontalRotation, 0);
                })
                .AddTo(this));

            Subscriptions.Add(VerticalConfig
                .Subscribe((value) =>
                { 
                    VerticalAxis.localEulerAngles = new Vector3(value * MaxVerticalRotation, 0, 0);
                })
                .AddTo(this));

            Subscriptions.Add(FOVConfig
                .Subscribe((value) =>
                {
                    // Maps the setting linearly to degrees: -1 gives 30, 0 gives 60 and 1 gives
                    // 90.
                    frustumRenderer.TargetCam.fieldOfView = 60f + 30f * (value);
                    frustumRenderer.UpdateFrustum();
                })
                .AddTo(this));

            Debug.Log("[VRC CCTV] Initialize cctv");

            // Only changes whose key id matches this element's guid get through. A prop missing
            // from such a change resets that setting to 0, whereas the initial load below leaves
            // it unchanged.
            Subscriptions.Add(UGCManager.Instance.GetChangesStream<PlacedPrefab>()
                .Where((x) => x.Key._id == guid)
                .Subscribe((content) =>
                {
                    HorizontalConfig.Value = content.Value.props.ContainsKey("HorizontalConfig") ? float.Parse(content.Value.props["HorizontalConfig"].ToString()) : 0;
                    VerticalConfig.Value = content.Value.props.ContainsKey("VerticalConfig") ? float.Parse(content.Value.props["VerticalConfig"].ToString()) : 0;
                    FOVConfig.Value = content.Value.props.ContainsKey("FOVConfig") ? float.Parse(content.Value.props["FOVConfig"].ToString()) : 0;
                })
                .AddTo(this));
            

            // DistinctUntilChanged drops repeated values, and Throttle waits until 250 ms pass
            // without a new one. Dragging a slider therefore writes the props once after it
            // settles. Because the property emits its current value on subscribe, the props are
            // also written back about 250 ms after PostProcess even without user input.
            Subscriptions.Add(HorizontalConfig
                .DistinctUntilChanged()
                .Throttle(TimeSpan.FromMilliseconds(250))
                .Subscribe((value) =>
                {
                    UpdateUGCData();
                }).AddTo(this));

            
            Subscriptions.Add(VerticalConfig
                .DistinctUntilChanged()
                .Throttle(TimeSpan.FromMilliseconds(250))
                .Subscribe((value) =>
                { 
                    UpdateUGCData();
                }).AddTo(this));

            Subscriptions.Add(FOVConfig
                .DistinctUntilChanged()
                .Throttle(TimeSpan.FromMilliseconds(250))
                .Subscribe((value) =>
                {
                    UpdateUGCData();
                }).AddTo(this));

            // The stored props are applied last, after every subscription is in place, so loaded
            // values immediately move the axes and the camera.
            var props = UGCManager.Instance.Get<PlacedPrefab>(guid).props;

            if (props.ContainsKey("HorizontalConfig"))
            {
                HorizontalConfig.Value = float.Parse(props["HorizontalConfig"].ToString());
            }

            if (props.ContainsKey("VerticalConfig"))
            {
                VerticalConfig.Value = float.Parse(props["VerticalConfig"].ToString());
            }

            if (props.ContainsKey("FOVConfig"))
            {
                FOVConfig.Value = float.Parse(props["FOVConfig"].ToString());
            }
        }

        public void BuildUI(RectTransform root)
        {
            var cam = frustumRenderer.TargetCam;

            //Setup Render Texture
            var camImage = UnityEngine.Object.Instantiate(UIContext.GetPrefabByName("RenderTextureHolder"));
            camImage.transform.SetParent(root.transform, false);
            // The camera is switched on here regardless of selection, so the RawImage receives a
            // live image.
            cam.targetTexture = frustumRenderer.SetRenderTexture();
            cam.gameObject.SetActive(true);

            camImage.GetComponentInChildren<RawImage>().texture = cam.targetTexture;


            var horizontalSlider = UnityEngine.Object.Instantiate(UIContext.GetPrefabByName("UISlider"));
            horizontalSlider.transform.SetParent(root.transform, false);
            var slider = horizontalSlider.GetComponentInChildren<Slider>();
            // A range of -1..1 matches the scale the config values use.
            slider.minValue = -1;
            slider.maxValue = 1;
            horizontalSlider.GetComponentInChildren<Text>().text = "Horizontal Configuration";
            // Subscribing emits the current value at once, so the slider starts at the current
            // setting. The binding is tied to the slider's lifetime, not to Subscriptions.
            HorizontalConfig.Subscribe((var) =>
            {
                slider.value = var;
            }).AddTo(slider);


            // Slider moves flow back into the config through ChangeHorizontal.
            slider.OnValueChangedAsObservable().Subscribe((x) =>
            {
                ChangeHorizontal(x);
            }).AddTo(slider);


            var verticalSlider = UnityEngine.Object.Instantiate(UIContext.GetPrefabByName("UISlider"));
            verticalSlider.transform.SetParent(root.transform, false);
            var vslider = verticalSlider.GetComponentInChildren<Slider>();
            vslider.minValue = -1;
            vslider.maxValue = 1;
            verticalSlider.GetComponentInChildren<Text>().text = "Vertical Configuration";
            VerticalConfig.Subscribe((var) =>
            {
                vslider.value = var;
            }).AddTo(vslider);

            vslider.OnValueChangedAsObservable().Subscribe((x) =>
            {
                ChangeVertical(x);
            }).AddTo(vslider);

            

            var focSlider = UnityEngine.Object.Instantiate(UIContext.GetPrefabByName("UISlider"));
            focSlider.transform.SetParent(root.transform, false);
            var fslider = focSlider.GetComponentInChildren<Slider>();
            fslider.minValue = -1;
            fslider.maxValue = 1;
            focSlider.GetComponentInChildren<Text>().text = "Field of View Configuration";
            FOVConfig.Subscribe((var) =>
            {
                fslider.value = var;
            }).AddTo(fslider);

            fslider.OnValueChangedAsObservable().Subscribe((x) =>
            {
                ChangeFOV(x);
            }).AddTo(fslider);
        }

        /// <summary>
        /// Equal values are skipped, so a slider change echoed from the property's own update
        /// doesn't reassign it.
        /// </summary>
        public void ChangeHorizontal(float value)
        {
            if(HorizontalConfig.Value == value) { return; }
            HorizontalConfig.Value = value;
        }

        public void ChangeVertical(float value)
        {
            if (VerticalConfig.Value == value) { return; }
            VerticalConfig.Value = value;
        }

        public void ChangeFOV(float value)
        {
            if (FOVConfig.Value == value) { return; }
            FOVConfig.Value = value;
        }


        /// <summary>
        /// Fetches the stored element by guid and overwrites all three props with the current
        /// values, whichever one changed. It then saves the element back under the same guid.
        /// </summary>
        public void UpdateUGCData()
        {
            var LocalUGCData = UGCManager.Instance.Get<PlacedPrefab>(guid);
            LocalUGCData.props["HorizontalConfig"] = HorizontalConfig.Value;
            LocalUGCData.props["VerticalConfig"] = VerticalConfig.Value;
            LocalUGCData.props["FOVConfig"] = FOVConfig.Value;

            UGCManager.Instance.CreateOrUpdate(LocalUGCData, guid);
        }


        public void ClearUI(RectTransform root)
        {
        }

        /// <summary>
        /// Only the PostProcess subscriptions are disposed here; the slider bindings from BuildUI
        /// live as long as their sliders.
        /// </summary>
        void OnDisable()
        {
            foreach (var sub in Subscriptions)
            {
                sub.Dispose();
            }

            Subscriptions.Clear();
        }
    }
}
