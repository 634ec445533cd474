/*
 * Carries the global "Settings" and "Session" values into the render control, the desktop camera,
 * the minimap cache and a section-box gizmo. Start wires the VR UI binding delegates, builds a
 * per-frame VR-presence property and subscribes one handler per key. Most handlers copy their
 * value into the global render control, and only when that control exists. Keys that share one
 * render parameter go through a helper that rereads all related values, so the result always
 * reflects the full set. UpdateSectionBox is the largest of these helpers: it rebuilds the cut,
 * the double-sided flag and the gizmo from every section-box value. All subscriptions are tied to
 * this component with AddTo.
 */
using Mirror;
using System;
using System.Collections.Generic;
using System.Linq;
using UIFromCode;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using WelmeTor.UnityApp;
using WelmeTor.UnityApp.UI;
using static WelmeTorRenderControl;

namespace WelmeTor.Viewer
{
    /// <summary>
    /// Instance points to the most recently enabled component and is cleared only by that same
    /// component's OnDisable.
    /// </summary>
    public class ReactToGlobalValues : MonoBehaviour
    {
        /// <summary>
        /// Subscription context over the "Settings" dictionary, created in Start and disposed with
        /// this component through AddTo.
        /// </summary>
        ReactiveDict.SubscriptionContext _ctx;
        /// <summary>
        /// Subscription context over the "Session" dictionary, used for rendering mode and all
        /// section-box keys.
        /// </summary>
        ReactiveDict.SubscriptionContext _ctx2;
        ReactiveDict.SubscriptionContext _ctxVRUI;
        ReactiveDict.SubscriptionContext _ctxKBUI;
        /// <summary>
        /// True while an XR user is present and "KBUI"/"DisableVR" is off. It is assigned in Start,
        /// and UpdateSSRAmount reads its Value.
        /// </summary>
        public ReactiveProperty<bool> _vrUserPresent;

        public static ReactToGlobalValues Instance = null;

        /// <summary>
        /// Gizmo created on the first UpdateSectionBox call and reused on every later call.
        /// </summary>
        RenderTools.BoxGizmo _box;

        /// <summary>
        /// Session keys that all trigger UpdateSectionBox. That method rereads every one of them,
        /// so a change to any single key rebuilds the whole cut.
        /// </summary>
        public static List<String> SectionBoxParams = new List<String>(
            new String[] { "SectionBoxEnabled",
                    "SectionBoxFirstPlane",
            "SectionBoxFront",
            "SectionBoxBack",
            "SectionBoxLeft",
            "SectionBoxRight",
            "SectionBoxTop",
            "SectionBoxBottom",
            "SectionBoxDepth",
            "SectionBoxWidth",
            "SectionBoxHeight",
            "SectionBoxRotation",
            "SectionBoxRotationX",
            "SectionBoxRotationZ",
            "SectionBoxPos",
                    "SectionBoxHighlight",
                    "SectionBoxHighlightInsides" });

        private void OnEnable()
        {
            if (Application.isPlaying)
            {
                // DontDestroyOnLoad is only valid in play mode, so the object is kept across scene
                // loads only while playing.
                DontDestroyOnLoad(this);
            }
            Instance = this;
        }

        /// <summary>
        /// Forces a render refresh when the render control exists; the minimap cache is invalidated
        /// in either case.
        /// </summary>
        public static void InvalidateRenderingAndMinimap()
        {
            if (WelmeTorRenderControl.Exists())
            {
                WelmeTorRenderControl.GetGlobalInstance().ForceUpdate();
            }

            MiniMapTileCache.Instance.InvalidateCache();
        }

        // Start is called before the first frame update
        void Start()
        {
            // Hover haptics apply only to XR UI that belongs to the local user, and haptics always
            // go to the right hand whatever the event data says.
            VRUIButtonBinding.DoesButtonWantHoverHaptics = (Transform transf) => UserUIRoot.IsXR(transf) && UserUIRoot.IsMine(transf);
            VRUIButtonBinding.SendHaptics = (PointerEventData eventData) => XRDeviceManager.SendHaptics(UnityEngine.XR.XRNode.RightHand);

            // Input fields report focus changes here so DesktopUser can track every currently
            // focused field.
            VRUIInputFieldBinding.UpdateGlobalFocusState = (RectTransform rectT, bool focused) =>
            {
                if (focused)
                {
                    DesktopUser.Instance.CurrentFocuses.Add(rectT);
                }
                else
                {
                    DesktopUser.Instance.CurrentFocuses.Remove(rectT);
                }
            };

            // Polled every frame, with DistinctUntilChanged letting only changes through.
            // DisableVR forces false even while a headset user is present.
            _vrUserPresent = Observable.EveryUpdate()
                    .Select(_ => XRDeviceManager.XRUserPresent() && !ReactiveStruct.GetGlobalValue<bool>("KBUI", "DisableVR"))
                    .DistinctUntilChanged()
                    .ToReactiveProperty();

            // SSR depends on VR presence through SSRWithVR, so a flip in presence recomputes the
            // SSR amount.
            _vrUserPresent.Subscribe(_ =>
            {
                UpdateSSRAmount();
            }).AddTo(this);

            // AddTo disposes this context together with the component, ending every handler
            // registered on it below.
            _ctx = ReactiveStruct.GetGlobalDict("Settings").createSubscriptionContext().AddTo(this);

            // A value that arrives while no render control exists is not applied by this handler.
            _ctx.Subscribe<float>("Brightness", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().Brightness = x;
                }
            });

            _ctx.Subscribe<float>("Contrast", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().Contrast = x;
                }
            });
            _ctx.Subscribe<float>("Saturation", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().Saturation = x;
                }
            });

            _ctx.Subscribe<float>("ColorWarmth", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().ColorWarmth = x;
                }
            });

            _ctx.Subscribe<bool>("QuickMastering", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().QuickMastering = x;
                }
            });

            _ctx.Subscribe<bool>("WhiteMaterials", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().WhiteMaterials = x;
                }
            });

            _ctx.Subscribe<bool>("ShadedStyle", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().ShadedStyle = x;

                    // User created before global settings available, don't worry
                    if (User.LocalInstance != null && User.LocalInstance.DesktopUserInstance != null)
                    {
                        // Remembers the shaded flag per rendering mode, so the RenderingMode
                        // handler can restore it when that mode is selected again.
                        User.LocalInstance.DesktopUserInstance.savedShadedModeSettings[WelmeTorRenderControl.GetGlobalInstance().RenderMode] = x;
                    }
                }
            });

            // Double-sidedness also depends on whether a section cut is active, so this key goes
            // through UpdateSectionBox, which calls UpdateDoubleSided.
            _ctx.Subscribe<bool>("DoubleSided", (x) =>
            {
                UpdateSectionBox();
            });

            _ctx.Subscribe<bool>("AmbientOcclusion", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().UseAmbientOcclusion = x;
                }
            });


            // Both highlight keys feed the single XRaySolidThreshold, which UpdateXRaySolid
            // rebuilds from the current values.
            _ctx.Subscribe<bool>("HighlightColorfulMaterials", (_) =>
            {
                UpdateXRaySolid();
            });

            _ctx.Subscribe<float>("HighlightColMatThreshold", (_) =>
            {
                UpdateXRaySolid();
            });


            _ctx.Subscribe<float>("FieldOfView", x =>
            {
                DesktopCameraController camController = DesktopCameraController.Instance;
                // Unity's object check also skips a destroyed camera controller.
                if (camController)
                {
                    camController.Cam.fieldOfView = x;
                }
            });

            _ctx.Subscribe<bool>("Lines", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().RenderLines = x;
                }
            });


            _ctx.Subscribe<bool>("LinesXRay", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().RenderLinesXRay = x;
                }
            });

            _ctx.Subscribe<bool>("LinesSketch", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().RenderLinesSketch = x;
                }
            });

            _ctx.Subscribe<float>("XRayDepth", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().XRayDepth = x;
                }
            });

            _ctx.Subscribe<string>("ShadowStyle", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    // Only the exact string "Accurate" enables PCSS shadows. Any other value, null
                    // included, turns them off.
                    WelmeTorRenderControl.GetGlobalInstance().UsePCSSShadow = (x == "Accurate");
                }
            });


            _ctx.Subscribe<float>("ShadowSoftness", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().ShadowSoftness = x;
                }
            });


            // SSREnable, SSRWithVR and SSRAmount all recompute through UpdateSSRAmount, because
            // the final amount combines them with VR presence.
            _ctx.Subscribe<bool>("SSREnable", (_) =>
            {
                UpdateSSRAmount();
            });
            _ctx.Subscribe<bool>("SSRWithVR", (_) =>
            {
                UpdateSSRAmount();
            });

            _ctx.Subscribe<float>("SSRAmount", (_) =>
            {
                UpdateSSRAmount();
            });
            _ctx.Subscribe<float>("SSRIncrease", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().SsrIncrease = x;
                }
            });

            _ctx.Subscribe<float>("SSRRange", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().SsrRange = x;
                }
            });

            _ctx.Subscribe<float>("SSRQuality", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    // The quality setting is passed through as the SSR sample count.
                    WelmeTorRenderControl.GetGlobalInstance().SsrSamples = x;
                }
            });

            _ctx.Subscribe<bool>("HDR", (x) =>
            {
                // HDR takes effect here only in HighQuality mode. The RenderingMode handler
                // recomputes UseUnityPostFX from HDR whenever the mode changes.
                if (WelmeTorRenderControl.Exists() && WelmeTorRenderControl.GetGlobalInstance().RenderMode == RenderingMode.HighQuality)
                {
                    WelmeTorRenderControl.GetGlobalInstance().UseUnityPostFX = x;
                }
            });

            _ctx.Subscribe<float>("HDRBloom", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().Bloom = x;
                }
            });

            _ctx.Subscribe<bool>("GOEnable", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    // Both glass-override keys rebuild the threshold from the dictionary rather
                    // than from x. For example, GOEnable false gives 0, and GOEnable true with
                    // GOThreshold 0.7 gives 0.7.
                    WelmeTorRenderControl.GetGlobalInstance().GlassOverrideThreshold = !ReactiveStruct.GetGlobalValue<bool>("Settings", "GOEnable") ? 0.0f : ReactiveStruct.GetGlobalValue<float>("Settings", "GOThreshold");
                }
            });

            _ctx.Subscribe<float>("GOThreshold", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().GlassOverrideThreshold = !ReactiveStruct.GetGlobalValue<bool>("Settings", "GOEnable") ? 0.0f : ReactiveStruct.GetGlobalValue<float>("Settings", "GOThreshold");
                }
            });


            _ctx.Subscribe<float>("GOAmount", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().GlassAmount = x;
                }
            });

            _ctx.Subscribe<float>("GOWearAndDust", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().GlassWearAndDust = x;
                }
            });

            _ctx.Subscribe<float>("GOGlare", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().GlassGlare = x;
                }
            });

            _ctx.Subscribe<float>("GOReflection", (x) =>
            {
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().GlassReflection = x;
                }
            });

            _ctx2 = ReactiveStruct.GetGlobalDict("Session").createSubscriptionContext().AddTo(this);

            // Any section-box key rebuilds the cut. Toggling SectionBoxEnabled also forces a
            // render refresh and a minimap invalidation.
            _ctx2.SubscribeMultiple(SectionBoxParams, UpdateSectionBox);
            _ctx2.Subscribe<bool>("SectionBoxEnabled", _ => InvalidateRenderingAndMinimap());

            _ctx2.Subscribe<float>("RenderingMode", (x) =>
            {
                // The mode is stored as a float, and the int cast truncates it: 1.9 becomes mode
                // 1.
                WelmeTorRenderControl.RenderingMode intMode = (RenderingMode)(int)x;
                if (WelmeTorRenderControl.Exists())
                {
                    WelmeTorRenderControl.GetGlobalInstance().RenderMode = intMode;
                    // Post effects run only in HighQuality mode with HDR on. Any other mode turns
                    // them off.
                    WelmeTorRenderControl.GetGlobalInstance().UseUnityPostFX = (intMode == RenderingMode.HighQuality && ReactiveStruct.GetGlobalValue<bool>("Settings", "HDR"));

                    // User created before global settings available, don't worry
                    if (User.LocalInstance != null && User.LocalInstance.DesktopUserInstance != null && User.LocalInstance.DesktopUserInstance.savedShadedModeSettings.ContainsKey(WelmeTorRenderControl.GetGlobalInstance().RenderMode))
                    {
                        // Writes the shaded flag remembered for this mode back into Settings, so
                        // the ShadedStyle setting follows the mode switch.
                        ReactiveStruct.SetGlobalValue("Settings", "ShadedStyle", User.LocalInstance.DesktopUserInstance.savedShadedModeSettings[WelmeTorRenderControl.GetGlobalInstance().RenderMode]);
                    }
                }
            });

            BIMManager.SceneLoadingFinishedHandler += () =>
            {
                // After a scene load, this polls every frame and, while doors exist, moves each
                // door object onto the "Doors" layer.
                Observable.EveryUpdate()
                        .Where(_ => BIMManager.Instance.Doors.Count > 0)
                        .DistinctUntilChanged()
                        .Subscribe(
                            _ =>
                            {
                                foreach (GameObject collider in BIMManager.Instance.Doors)
                                {
                                    if (collider == null)
                                    {
                                        // A null entry ends the whole pass, so doors after it keep
                                        // their layer for that frame.
                                        return;
                                    }
                                    collider.layer = LayerMask.NameToLayer("Doors");
                                }
                            }
                        )
                            .AddTo(this);
            };

            // Entering or leaving the welcome room rebuilds the section box. Frames without a
            // local user are skipped.
            Observable.EveryUpdate()
                .Where(_ => User.LocalInstance != null)
                .Select(_ => User.LocalInstance.InWelcomeRoom)
                .DistinctUntilChanged()
                .Subscribe(_ => UpdateSectionBox()).AddTo(this);
        }

        /// <summary>
        /// Worked example: with SSREnable true, a VR user present and SSRWithVR false, the amount
        /// is 0. Without a VR user, it is SSRAmount.
        /// </summary>
        void UpdateSSRAmount()
        {
            if (WelmeTorRenderControl.Exists())
            {
                bool v = ReactiveStruct.GetGlobalValue<bool>("Settings", "SSREnable");
                if (_vrUserPresent.Value)
                {
                    if (!ReactiveStruct.GetGlobalValue<bool>("Settings", "SSRWithVR"))
                    {
                        v = false;
                    }
                }
                WelmeTorRenderControl.GetGlobalInstance().SsrAmount = (v == false) ? 0.0f : ReactiveStruct.GetGlobalValue<float>("Settings", "SSRAmount");
            }
        }

        void UpdateDoubleSided(bool sectionCutIsActive)
        {
            if (WelmeTorRenderControl.Exists())
            {
                // Faces render double-sided when the setting is on, or when a cut is active and
                // its insides are highlighted.
                WelmeTorRenderControl.GetGlobalInstance().DoubleSided = ReactiveStruct.GetGlobalValue<bool>("Settings", "DoubleSided") || (sectionCutIsActive && ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxHighlightInsides"));
            }
        }

        void UpdateXRaySolid()
        {
            if (WelmeTorRenderControl.Exists())
            {
                // With highlighting off, the threshold is set to a fixed 9999 instead of the
                // configured one.
                WelmeTorRenderControl.GetGlobalInstance().XRaySolidThreshold = ReactiveStruct.GetGlobalValue<bool>("Settings", "HighlightColorfulMaterials") ? ReactiveStruct.GetGlobalValue<float>("Settings", "HighlightColMatThreshold") : 9999.0f;
            }
        }

        /// <summary>
        /// Rebuilds the section cut from the Session values: position, rotation, extents, border
        /// thickness and plane mask. It passes them to the render control, updates
        /// double-sidedness, then shows or hides the gizmo.
        /// </summary>
        public void UpdateSectionBox()
        {
            if (_box == null)
            {
                _box = new RenderTools.BoxGizmo();
                _box.InitResources(gameObject);
            }

            // The minimap is invalidated on every rebuild, whether or not anything changed.
            MiniMapTileCache.Instance.InvalidateCache();

            float boxThick = 0.04f;

            float boxRot = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxRotation");
            float boxRotX = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxRotationX");
            float boxRotZ = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxRotationZ");
            string boxPos = ReactiveStruct.GetGlobalValue<string>("Session", "SectionBoxPos");

            // The position string is parsed in scene-local space and moved to world space by the
            // scene transform below.
            Vector3 pos = RenderTools.StringToVector3(boxPos);
            // Euler order is X, then Y from SectionBoxRotation, then Z. dir is the box's forward
            // axis, which decides floor versus wall.
            Quaternion rot = Quaternion.Euler(boxRotX, boxRot, boxRotZ);
            Vector3 dir = rot * Vector3.forward;

            pos = BIMManager.Instance.GetSceneTransform().TransformPoint(pos);

            float w, h, d;
            // A dot above 0.5 means forward is within 60 degrees of up or down. For example,
            // SectionBoxRotationX = -90 turns forward to straight up (dot 1).
            bool floorOrFloating = Vector3.Dot(dir, Vector3.up) > 0.5f || Vector3.Dot(dir, Vector3.down) > 0.5f;
            if (floorOrFloating)
            {
                // This let's us specify the vertical component as the height
                w = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxWidth");
                // In floor orientation, depth and height swap, so SectionBoxHeight always sizes
                // the vertical axis.
                h = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxDepth");
                d = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxHeight");
            }
            else
            {
                // This let's us specify the horizontal extents, so that toggling between floor and wall doesn't cause a complete mess of the section box
                w = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxWidth");
                h = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxHeight");
                d = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxDepth");
            }

            // A negative x scale mirrors the scene. The sign then flips all extents and the border
            // thickness: lossyScale.x -2 gives -1.
            float handHandedness = Mathf.Sign(BIMManager.Instance.GetSceneTransform().lossyScale.x);

            w *= handHandedness;
            h *= handHandedness;
            d *= handHandedness;
            // Without highlighting, the border thickness is 0.
            boxThick = (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxHighlight")) ? (boxThick * handHandedness) : 0.0f;



            WelmeTorRenderControl.SectionBoxPlane intPlanes = WelmeTorRenderControl.SectionBoxPlane.None;
            // When enabled, the mask is built from the six side flags. Otherwise it comes from
            // SectionBoxFirstPlane alone.
            bool sectionBoxAdjusted = ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxEnabled");

            if (sectionBoxAdjusted)
            {
                // Facing up, each side flag maps to the plane of the same name, and the enum
                // values are added as ints.
                if (Vector3.Dot(dir, Vector3.up) > 0.5f)
                {
                    intPlanes = (WelmeTorRenderControl.SectionBoxPlane)((ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxFront") ? (int)WelmeTorRenderControl.SectionBoxPlane.Front : 0) +
                        (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxBack") ? (int)WelmeTorRenderControl.SectionBoxPlane.Back : 0) +
                        (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxLeft") ? (int)WelmeTorRenderControl.SectionBoxPlane.Left : 0) +
                        (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxRight") ? (int)WelmeTorRenderControl.SectionBoxPlane.Right : 0) +
                        (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxTop") ? (int)WelmeTorRenderControl.SectionBoxPlane.Top : 0) +
                        (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxBottom") ? (int)WelmeTorRenderControl.SectionBoxPlane.Bottom : 0));
                }
                else if (Vector3.Dot(dir, Vector3.down) > 0.5f)
                {
                    // Facing down, only Top and Bottom swap.
                    intPlanes = (WelmeTorRenderControl.SectionBoxPlane)((ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxFront") ? (int)WelmeTorRenderControl.SectionBoxPlane.Front : 0) +
                        (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxBack") ? (int)WelmeTorRenderControl.SectionBoxPlane.Back : 0) +
                        (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxLeft") ? (int)WelmeTorRenderControl.SectionBoxPlane.Left : 0) +
                        (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxRight") ? (int)WelmeTorRenderControl.SectionBoxPlane.Right : 0) +
                        (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxTop") ? (int)WelmeTorRenderControl.SectionBoxPlane.Bottom : 0) + // This one is intentionally flipped
                        (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxBottom") ? (int)WelmeTorRenderControl.SectionBoxPlane.Top : 0)); // This one is intentionally flipped
                }
                else
                {
                    // In wall orientation, front/back become top/bottom, left/right swap, and
                    // top/bottom become back/front.
                    intPlanes = (WelmeTorRenderControl.SectionBoxPlane)((ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxFront") ? (int)WelmeTorRenderControl.SectionBoxPlane.Top : 0) +
                        (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxBack") ? (int)WelmeTorRenderControl.SectionBoxPlane.Bottom : 0) +
                        (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxLeft") ? (int)WelmeTorRenderControl.SectionBoxPlane.Right : 0) + // This one is intentionally flipped
                        (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxRight") ? (int)WelmeTorRenderControl.SectionBoxPlane.Left : 0) + // This one is intentionally flipped
                        (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxTop") ? (int)WelmeTorRenderControl.SectionBoxPlane.Back : 0) + // This one is intentionally flipped
                        (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxBottom") ? (int)WelmeTorRenderControl.SectionBoxPlane.Front : 0)); // This one is intentionally flipped
                }
            }
            else
            {
                // The first plane is stored as a float and rounded, e.g. 2.6 becomes 3. A cut can
                // therefore be active while the box is disabled.
                intPlanes = (WelmeTorRenderControl.SectionBoxPlane)Mathf.RoundToInt(ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxFirstPlane"));
            }

            bool highlightInsides = ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxHighlightInsides");


            // The render control receives the unadjusted extents. Only the gizmo uses the adjusted
            // ones below.
            WelmeTorRenderControl.GetGlobalInstance().SetSectionCut(pos, rot, w, h, d, intPlanes, boxThick, highlightInsides);

            // A nonzero mask means some plane cuts the model, and that enables double-sided
            // insides.
            bool boxDisplayEnabled = ((int)intPlanes) != 0;

            UpdateDoubleSided(boxDisplayEnabled);

            // The gizmo appears only for an enabled box with at least one plane, never in
            // first-plane-only mode.
            if (sectionBoxAdjusted && boxDisplayEnabled)
            {
                AdjustSectionCutBasedOnFlags(pos, rot, w, h, d, intPlanes, out Vector3 adjustedPos, out Vector3 adjustedSize);

                // The gizmo is drawn with the position and size from AdjustSectionCutBasedOnFlags
                // and the scene's local x scale.
                _box.Update(adjustedPos, rot, adjustedSize, BIMManager.Instance.GetSceneTransform().localScale.x);
            }
            else
            {
                _box.Disable();
            }
        }

        private void OnDisable()
        {
            // A newer component may already have taken Instance, so it is cleared only if it still
            // points here.
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
