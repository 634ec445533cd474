using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using WelmeTor;


using Color = UnityEngine.Color;
using Sharpen = Kino.PostProcessing.Sharpen;
using Object = UnityEngine.Object;


/// <summary>
/// Static glue: the volume and the profile's Bloom, WelmeTorMastering and Sharpen settings are
/// looked up once and then reused by every later SetPostFX call.
/// </summary>
public class PostFXGlue
{

    const int _postFXLayer = 10;


    static Bloom _bloomSettings;
    static PostProcessVolume _volume;
    static WelmeTorMastering _WelmeTorMaster;
    static Sharpen _sharpenSettings;


    /// <summary>
    /// Utility to quickly enable/disable a MonoBehaviour
    /// Avoids recompiling shaders when setting enable state
    /// </summary>
    /// <param name="mb">Behaviour to enable/disable</param>
    /// <param name="enable">Whether the behaviour should be enabled</param>
    public static void ScriptSetEnabled(
        MonoBehaviour mb,
        bool enable
        )
    {
        if (mb.enabled != enable)
        {
            mb.enabled = enable;
        }
    }


    /// <summary>
    /// Enable, disable, and configure various post processing scripts and camera settings
    /// </summary>
    /// <param name="camera">The camera to apply to, or null if only volume script settings should be applied</param>
    /// <param name="regComp">The RenderRegister from which to cache scripts on the User's behalf</param>
    /// <param name="useUnityPostFX">Whether to enable Unity post processing and HDR</param>
    /// <param name="aoAmount">Whether to enable ambient occlusion, and the strength to use</param>
    /// <param name="bloomAmount">The extra level for the bloom effect</param>
    /// <param name="sharpenAmount">The extra level for sharpening</param>
    /// <param name="SSRAmount">The strength for screen space reflection</param>
    /// <param name="SSRIncrease">Increases the amount of glossiness added</param>
    /// <param name="SSRRange">The maximum distance for querying a screen-space reflection</param>
    /// <param name="SSRSamples">The sampling density used for ray-marching screen-space reflections</param>
    public static void SetPostFX(
        Camera camera,
        WelmeTorRenderRegisterCamera regComp,
        bool useUnityPostFX,
        float aoAmount,
        float bloomAmount,
        float sharpenAmount,
        float SSRAmount,
        float SSRIncrease,
        float SSRRange,
        float SSRSamples
        )
    {

        bool unityPostFX2Enabled = useUnityPostFX;

        // With a null camera only the shared volume and profile settings below are applied;
        // regComp is only read inside this block.
        if (null != camera)
        {
            var gameObject = camera.gameObject;
            camera.allowHDR = unityPostFX2Enabled;


            // screen space reflection

            bool doSSR = (SSRAmount > 0.0f) && (StereoTargetEyeMask.None == camera.stereoTargetEye);

            // The buffer object is created the first time SSR is wanted and is kept afterwards.
            // Later calls only enable or disable it.
            if (null == regComp.ssrBuffers && doSSR)
            {
                var eyeOb = new GameObject();
                eyeOb.name = "SSR " + regComp.gameObject.name;
                eyeOb.transform.parent = WelmeTorRenderControl.GetGlobalInstance().gameObject.transform;

                regComp.ssrBuffers = eyeOb.AddComponent<WelmeTorRenderer.ScreenSpaceBuffer>();
            }




            var ssr = gameObject.GetComponent<WelmeTorRenderer.ScreenSpaceReflection>();
            if (null == ssr && doSSR)
            {
                ssr = gameObject.AddComponent<WelmeTorRenderer.ScreenSpaceReflection>();
                ssr.screenSpaceBuffer = regComp.ssrBuffers;
            }


            // Maps SSRSamples 0..1 to 0.08..1. With SSRRange 1, samples 0 gives coefficient 5/0.08
            // = 62.5 and 81 iterations. Samples 1 gives 5 and 1024.
            float ssr_1_3 = Mathf.Lerp(0.08f, 1.0f, SSRSamples);
            {
                if (null != regComp.ssrBuffers)
                {
                    regComp.ssrBuffers.enabled = doSSR;

                    regComp.ssrBuffers.SSRGlobalAmount = SSRAmount;

                    // xa rises over SSRIncrease 0..0.5 and xb over 0.5..1, so the second half of
                    // the range only drives SSRGlobalInject.
                    float xa = Mathf.Clamp01(SSRIncrease * 2.0f);
                    float xb = Mathf.Clamp01(SSRIncrease * 2.0f - 1.0f);

                    // At SSRIncrease 0, newGloss is 0.55 and the multiplier is 1/0.725 ≈ 1.38. At
                    // 0.25, newGloss is 0.275 and the multiplier is 1.5/0.8625 ≈ 1.74. At 0.5 and
                    // above, newGloss is 0 and the multiplier is 2.
                    float newGloss = 0.55f * (1.0f - xa);
                    // Ensure that the increase is applied to the non-glossy pixels
                    regComp.ssrBuffers.SSRGlossAdd = -newGloss;
                    // Cancel out the addition above if increasing, so it only affects pixels
                    // that were  less than 0.5 gloss, and apply the increase amount
                    regComp.ssrBuffers.SSRGlossMul = (1.0f + xa) / (1 - 0.5f * newGloss);
                    // Additional control for pixels that are already glossy
                    regComp.ssrBuffers.SSRGlobalInject = xb;
                }
            }

            if (null!= ssr)
            {
                ssr.enabled = doSSR;
                ssr.linearCoefficient = 5 * SSRRange / ssr_1_3;
                ssr.maxRayMarchIterations = (int)(1024 * SSRRange * ssr_1_3);
            }


            // --


            MiniEngineAO.AmbientOcclusion ao = gameObject.GetComponent<MiniEngineAO.AmbientOcclusion>();

            if (null == ao)
            {
                Debug.LogWarning("Missing MiniEngineAO.AmbientOcclusion");
            }

            if (null != ao)
            {
                // The callback is reset on every call, so a layer captured by an earlier call
                // stops being toggled once Unity post processing is turned off.
                ao.DoAfterRegisterCommandBuffers = () =>
                {
                };
                if (unityPostFX2Enabled)
                {
                    var postLayer = gameObject.GetComponent<PostProcessLayer>();

                    if (null == postLayer)
                    {
                        Debug.LogWarning("Missing UnityEngine.Rendering.PostProcessing.PostProcessLayer");
                    }
                    if (postLayer)
                    {
                        // Disabling and then re-enabling the layer after AO registers its command
                        // buffers runs the layer's OnDisable/OnEnable again, after AO's
                        // registration.
                        ao.DoAfterRegisterCommandBuffers = () =>
                        {
                            ScriptSetEnabled(postLayer, false);
                            ScriptSetEnabled(postLayer, unityPostFX2Enabled);
                        };
                    }
                }

                bool doAO = aoAmount > 0.0f;
                if (doAO)
                {
                    float aoAmount1 = aoAmount;

                    if (unityPostFX2Enabled)
                    {
                        // With Unity post FX on, an aoAmount of 1 gives an intensity of 0.345
                        // instead of 0.3.
                        aoAmount1 *= 1.15f;
                    }

                    ao.intensity = 0.3f * aoAmount1;
                    ao.thicknessModifier = 5;
                }

                ScriptSetEnabled(ao, doAO);
            }



            var layer = gameObject.GetComponent<PostProcessLayer>();

            if (null == layer)
            {
                layer = gameObject.AddComponent<PostProcessLayer>();
            }


            // The layer only reads volumes on layer 10, which is the layer the PostFX object is
            // placed on below.
            layer.volumeLayer = (1 << _postFXLayer);

            ScriptSetEnabled(layer, unityPostFX2Enabled);


        }



        if (null == _volume)
        {


            var profile = Resources.Load<PostProcessProfile>("PostProcessingProfile");


            var fx = WelmeTorRenderControl.GetGlobalInstance().gameObject.transform.Find("PostFX");
            GameObject fxObject = fx == null ? null : fx.gameObject;

            if (null == fxObject)
            {
                fxObject = new GameObject();
                fxObject.name = "PostFX";
                fxObject.transform.parent = WelmeTorRenderControl.GetGlobalInstance().gameObject.transform;
            }

            fxObject.layer = _postFXLayer;


            _volume = fxObject.GetComponent<PostProcessVolume>();

            if (null == _volume)
            {
                _volume = fxObject.AddComponent<PostProcessVolume>();
            }

            _volume.profile = profile;
            _volume.isGlobal = true;



            _bloomSettings = profile.GetSetting<Bloom>();

            _WelmeTorMaster = profile.GetSetting<WelmeTorMastering>();

            _sharpenSettings = profile.GetSetting<Sharpen>();
        }

        // This runs even without a camera, so the global volume always follows useUnityPostFX.
        ScriptSetEnabled(_volume, unityPostFX2Enabled);




        if (_bloomSettings != null)
        {
            _bloomSettings.intensity.value = bloomAmount;
        }

        if (_WelmeTorMaster != null)
        {
            // Exposure falls as bloom rises: bloomAmount 0 gives 1, and 1 gives e^-0.45 ≈ 0.64.
            _WelmeTorMaster.exposureCompensate.value = Mathf.Exp(-bloomAmount * 0.45f);
        }




        if (_sharpenSettings != null)
        {
            _sharpenSettings.strength.value = 0.12f * sharpenAmount;
        }






    }




}
