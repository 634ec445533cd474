/*
 * Caches the HDRP volume overrides, Expanse sky objects, sun and moon lights and the main camera
 * once in Awake, then exposes them as plain int and float properties that read or write those
 * settings. Awake runs at execution order -99, ahead of default-order scripts, so they can use
 * Instance and the cached references from their own Awake or Start. Every property dereferences
 * something Awake filled, so none of them works before Awake or when a lookup found nothing. Int
 * properties act as flags or mode indices, usually 0 or 1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using TheVegetationEngine;
using RaindropFX;
using Expanse;

using WelmeTor.UnityApp.Simulation;
using UnityEngine.VFX;

namespace WelmeTor.UnityApp.Simulation
{
    [DefaultExecutionOrder(-99)]
    public class VolumeManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake with no check, so if several instances exist the last one to wake
        /// wins.
        /// </summary>
        public static VolumeManager Instance;

        public Sim_RuntimeManager editor;

        /// <summary>
        /// Shown only while RenderStyle is 0; forwardOnly below is shown only while it is 1.
        /// </summary>
        public GameObject deferedOnly;
        public GameObject forwardOnly;

        /// <summary>
        /// The profiles of these volumes are queried once in Awake; the cached override objects
        /// below are what the properties change afterwards.
        /// </summary>
        public Volume lightingVolume;
        public Volume postVolume;
        public Volume shadowVolume;
        public Volume rainDropVolume;
        public Volume forwardSkyVolume;

        /// <summary>
        /// Filled by TryGet in Awake; stays null when the profile holds no override of that type.
        /// </summary>
        [HideInInspector]
        public VisualEnvironment visualEnvironment;
        [HideInInspector]
        public GlobalIllumination globalIllumination;
        [HideInInspector]
        public ScreenSpaceReflection screenSpaceReflection;
        [HideInInspector]
        public WhiteBalance whiteBalance;
        [HideInInspector]
        public HDShadowSettings shadowSettings;
        [HideInInspector]
        public ColorAdjustments colorAdjustments;
        [HideInInspector]
        public RaindropFX_GPU raindropFX;

        /// <summary>
        /// Must contain children named "Sun" and "Moon", each with "Directional Light" and
        /// "Directional Light (Forward)", plus a "Weather Fog" child, or the lookups in Awake
        /// throw.
        /// </summary>
        public GameObject expanseRoot;
        [HideInInspector]
        public DateTimeController dateTimeController;
        /// <summary>
        /// Shown in the inspector but replaced in Awake by the first ProceduralCloudVolume found
        /// under expanseRoot.
        /// </summary>
        public ProceduralCloudVolume proceduralCloudVolume;
        [HideInInspector]
        public AtmosphereLayer weatherFog;

        /// <summary>
        /// Replaced in Awake by the HDAdditionalCameraData on the object named "Main Camera", so an
        /// inspector value is not kept.
        /// </summary>
        public HDAdditionalCameraData mainCamera;
        /// <summary>
        /// Rebuilt in Awake in the order deferred sun, deferred moon, forward sun, forward moon;
        /// DirectionalShadowLevel reads index 0.
        /// </summary>
        public List<HDAdditionalLightData> directionalLights;
        public HDAdditionalLightData deferredSun;
        public HDAdditionalLightData deferredMoon;
        public HDAdditionalLightData forwardSun;
        public HDAdditionalLightData forwardMoon;
        public LensFlareComponentSRP lensFlare;

        public VisualEffect snowVFX;
        public VisualEffect rainVFX;

        void Awake()
        {
            // Set before the lookups so Instance is assigned even if a later lookup throws.
            Instance = this;
            InitializeGlobalVolumeComponents();
            InitializeExpanseWeatherController();
            InitializeSunAndMoonReferences();
            // GameObject.Find matches by name and returns only active objects.
            mainCamera = GameObject.Find("Main Camera").GetComponent<HDAdditionalCameraData>();
        }

        void InitializeSunAndMoonReferences()
        {
            Transform sunRoot = expanseRoot.transform.Find("Sun");
            deferredSun = sunRoot.Find("Directional Light").GetComponent<HDAdditionalLightData>();
            forwardSun = sunRoot.Find("Directional Light (Forward)").GetComponent<HDAdditionalLightData>();
            Transform moonRoot = expanseRoot.transform.Find("Moon");
            deferredMoon = moonRoot.Find("Directional Light").GetComponent<HDAdditionalLightData>();
            forwardMoon = moonRoot.Find("Directional Light (Forward)").GetComponent<HDAdditionalLightData>();
            directionalLights = new List<HDAdditionalLightData>();
            directionalLights.Add(deferredSun);
            directionalLights.Add(deferredMoon);
            directionalLights.Add(forwardSun);
            directionalLights.Add(forwardMoon);
            // The flare is taken from the deferred sun, so it belongs to the deferred lighting
            // set.
            lensFlare = deferredSun.GetComponent<LensFlareComponentSRP>();
        }

        void InitializeGlobalVolumeComponents()
        {
            // The post and lighting volumes each supply two overrides; if a profile lacks one, its
            // property throws when used.
            postVolume.profile.TryGet(out whiteBalance);
            postVolume.profile.TryGet(out colorAdjustments);
            lightingVolume.profile.TryGet(out globalIllumination);
            lightingVolume.profile.TryGet(out screenSpaceReflection);
            shadowVolume.profile.TryGet(out shadowSettings);
            forwardSkyVolume.profile.TryGet(out visualEnvironment);
            rainDropVolume.profile.TryGet(out raindropFX);
        }

        void InitializeExpanseWeatherController()
        {
            dateTimeController = expanseRoot.GetComponentInChildren<DateTimeController>();
            proceduralCloudVolume = expanseRoot.GetComponentInChildren<ProceduralCloudVolume>();
            weatherFog = expanseRoot.transform.Find("Weather Fog").GetComponent<AtmosphereLayer>();
        }



        #region Rendering Controls

        /// <summary>
        /// Writing this field directly skips the switching done by the RenderStyle setter.
        /// </summary>
        public int _renderStyle;
        public int RenderStyle
        {
            get
            {
                return _renderStyle;
            }
            set
            {
                // The field starts at 0, so assigning 0 before anything else applies none of the
                // changes below.
                if (_renderStyle == value) return;

                _renderStyle = value;

                // Example: value 1 sets _ExpanseFog to 0, shows forwardOnly, enables only the
                // forward sun and moon, turns antialiasing off and sets the lit shader mode to
                // Forward. A value other than 0 or 1 disables both light sets and both object
                // groups.
                Shader.SetGlobalFloat("_ExpanseFog", _renderStyle == 0 ? 1f : 0f);

                deferedOnly.SetActive(_renderStyle == 0);
                deferredSun.GetComponent<Light>().enabled = _renderStyle == 0;
                deferredMoon.GetComponent<Light>().enabled = _renderStyle == 0;

                forwardOnly.SetActive(_renderStyle == 1);
                forwardSun.GetComponent<Light>().enabled = _renderStyle == 1;
                forwardMoon.GetComponent<Light>().enabled = _renderStyle == 1;

                // Style 1 sets antialiasing to None, which AntialiasingToggle then reports as 1.
                mainCamera.antialiasing = _renderStyle == 0 ? HDAdditionalCameraData.AntialiasingMode.TemporalAntialiasing : HDAdditionalCameraData.AntialiasingMode.None;
                mainCamera.renderingPathCustomFrameSettings.litShaderMode = _renderStyle == 0 ? LitShaderMode.Deferred : LitShaderMode.Forward;
            }
        }




        #endregion

        #region Post Exposure

        public float PostExposure
        {
            get
            {
                return colorAdjustments.postExposure.value;
            }

            set
            {
                colorAdjustments.postExposure.Override(value);
            }

        }

        #endregion

        #region Anti-Aliasing

        public int DeepLearningSuperSampling
        {
            get
            {
                // Reports 1 only when DLSS is allowed on the camera; setting any value other than
                // 1 disallows it.
                if (!mainCamera.allowDeepLearningSuperSampling) return 0;
                return 1;
            }

            set
            {
                mainCamera.allowDeepLearningSuperSampling = value == 1;
            }

        }

        public int AntialiasingToggle
        {
            get
            {
                // Returns 0 only for temporal AA; SMAA and None both read as 1.
                if (mainCamera.antialiasing != HDAdditionalCameraData.AntialiasingMode.TemporalAntialiasing) return 1;
                return 0;
            }

            set
            {
                // 0 selects temporal AA and any other value selects SMAA, so this setter never
                // turns antialiasing off.
                mainCamera.antialiasing = value == 0f ? HDAdditionalCameraData.AntialiasingMode.TemporalAntialiasing : HDAdditionalCameraData.AntialiasingMode.SubpixelMorphologicalAntiAliasing;
            }

        }

        #endregion

        #region Lighting

        /// <summary>
        /// Cached mode; the getter returns it rather than reading the volumes, so it reads 0 until
        /// first set even if the profiles use another mode.
        /// </summary>
        private int _rayTracingMode;

        public int RayTracingMode
        {
            get
            {
                return _rayTracingMode;
            }

            set
            {
                _rayTracingMode = value;
                // 0 selects ray marching and any other value selects mixed tracing, applied to
                // both GI and reflections together.
                globalIllumination.tracing.Override(_rayTracingMode == 0 ? RayCastingMode.RayMarching : RayCastingMode.Mixed);
                screenSpaceReflection.tracing.Override(_rayTracingMode == 0 ? RayCastingMode.RayMarching : RayCastingMode.Mixed);
            }

        }

        public int ScreenSpaceReflectionEnabled
        {
            get
            {
                if (!screenSpaceReflection.enabled.value) return 0;
                return 1;
            }

            set
            {
                screenSpaceReflection.enabled.Override(value == 1);
            }

        }

        public int GiQuality
        {
            get
            {
                return globalIllumination.quality.value;
            }

            set
            {
                globalIllumination.quality.Override(value);
            }

        }

        public int DirectionalShadowLevel
        {
            get
            {
                // Reads only the deferred sun; the setter writes the same level to all four
                // lights.
                return directionalLights[0].shadowResolution.level;
            }

            set
            {
                foreach (var l in directionalLights)
                    l.shadowResolution.level = value;
            }

        }



        public int GlobalIlluminationEnabled
        {

            get
            {
                if (!globalIllumination.enable.value) return 0;

                return 1;
            }

            set
            {
                globalIllumination.enable.Override(value == 1);
            }

        }
        #endregion

        #region Shadows

        public float ShadowDistance
        {
            get
            {
                return shadowSettings.maxShadowDistance.value;
            }

            set
            {
                shadowSettings.maxShadowDistance.Override(value);
            }

        }

        #endregion

        #region Color Adjustment

        public float Saturation
        {
            get
            {
                return colorAdjustments.saturation.value;
            }

            set
            {
                colorAdjustments.saturation.Override(value);
            }

        }

        public float Contrast
        {
            get
            {
                return colorAdjustments.contrast.value;
            }

            set
            {
                colorAdjustments.contrast.Override(value);
            }

        }

        #endregion



        #region White Balance 

        public float Temperature
        {
            get
            {
                return whiteBalance.temperature.value;
            }

            set
            {
                whiteBalance.temperature.Override(value);
            }

        }

        #endregion

        #region TVE Methods

        public TVEGlobalControl VegetationControl
        {
            // Both properties read TVEManager.Instance on every access and throw if no manager
            // exists.
            get { return TVEManager.Instance.globalControl; }
        }

        public TVEGlobalMotion VegetationMotion
        {
            get { return TVEManager.Instance.globalMotion; }
        }

        #endregion



    }
}
