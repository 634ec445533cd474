/*
 * Adds approximate bounced light around a point or spot light by casting rays from the light,
 * colouring the hit samples and drawing each sample as a smoothed cross through
 * CameraMaterialHelper. UpdateSpotAndPointRays is the main path: it fades or disables the light by
 * camera distance, re-traces all samples at most every 0.2 seconds, and on every call eases each
 * sample's displayed colour and position toward its latest trace. ExposeFastLights turns the
 * current bounced samples into child UL_FastLight objects and disables this component.
 * CollapseFastLights destroys those children and re-enables it. The static list tracks enabled
 * instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("TALSARIX Lighting/TALSARIX RayTraced GI")]
[RequireComponent(typeof(Light))]
[ExecuteInEditMode]
public sealed class UL_RayTracedGI : MonoBehaviour
{
    /// <summary>
    /// Shared by every instance; OnEnable adds and OnDisable removes, so an instance disabled by
    /// ExposeFastLights leaves the list.
    /// </summary>
    public static readonly List<UL_RayTracedGI> all = new List<UL_RayTracedGI>();
    
    [Range(0f, 5f)]
    public float intensity = 1f;
    /// <summary>
    /// UpdateRaysMatrices picks direction table index value minus 2, so 2..25 maps to 0..23; the
    /// per-ray energy is also divided by its square.
    /// </summary>
    [Range(2, 25)]
    public int raytalsaRixSize = 7;

    [Range(0, 400)]
    [Header("Culling")]
    public float softCullingDistance = 40;
    /// <summary>
    /// Distance fading runs only when this exceeds softCullingDistance by more than 0.1.
    /// </summary>
    [Range(0, 500)]
    public float hardCullingDistance = 50;

    const float RAY_LENGTH = 8;
    const float FAST_LIGHT_RANGE = 2;
    readonly static Color BLACK = new Color(0, 0, 0, 1);

    Light cachedLight;
    /// <summary>
    /// Time of the previous update call, used to compute the smoothing delta.
    /// </summary>
    float tmCache;

    float lastUpdateTime;

    /// <summary>
    /// lastLightIntensity is the base intensity to restore or scale, and lastIntensity is the value
    /// this code last wrote, so a mismatch means something else changed the light.
    /// </summary>
    float lastLightIntensity;
    float lastIntensity;

    /// <summary>
    /// Allocated together with the active direction table so both share indices.
    /// </summary>
    LightSampler.LightSample[] allRaysData;
    Vector2[] raysDirections;
    Vector3[] raysDirections3D;

    public Light CachedLight
    {
        get
        {
            if (cachedLight != null)
                return cachedLight;
            return cachedLight = GetComponent<Light>();
        }
    }

    /// <summary>
    /// Runs only while disabled, meaning fast lights were exposed.
    /// </summary>
    public void CollapseFastLights()
    {
        if (enabled)
            return;

        // Iterates backwards because DestroyImmediate removes the child and shifts later indices.
        for (int i = transform.childCount - 1; i >= 0; --i)
        {
            var childTr = transform.GetChild(i);
            if (childTr.GetComponent<UL_FastLight>())
                DestroyImmediate(childTr.gameObject);
        }

        enabled = true;
    }
    /// <summary>
    /// Guarded by enabled and ending with enabled = false, so a second call creates no duplicates
    /// until CollapseFastLights runs.
    /// </summary>
    public void ExposeFastLights()
    {
		if(!enabled) return;
        // Refreshes the samples first so the children reflect the current trace.
        UpdateSpotAndPointRays();
        CameraMaterialHelper.CleanLightmap();
        
        if(allRaysData == null) return;
        for (int i = allRaysData.Length - 1; i >= 0; i--)
        {
            var data = allRaysData[i];
            CreateFastLightForRayData(data);
        }

		enabled = false;
	}

    /// <summary>
    /// Samples whose ray did not bounce produce no light.
    /// </summary>
    void CreateFastLightForRayData(LightSampler.LightSample rayData)
    {
        if(!rayData.IsBounced) return;

        var GO = new GameObject("Fast Light");
        // Parented without keeping world position, then placed at the sample's world position.
        GO.transform.SetParent(transform, false);
        GO.transform.position = rayData.SamplePosition;
        
        var fastLight = GO.AddComponent<UL_FastLight>();
		fastLight.intensity = 1;
		fastLight.range = RAY_LENGTH;
		fastLight.color = rayData.SampleColor.gamma;
    }
    

    void OnEnable()
    {
        all.Add(this);
    }
    
	void OnDisable()
    {
        all.Remove(this);
    }

    internal void UpdateSpotAndPointRays()
    {
        if (cachedLight == null)
        {
            cachedLight = GetComponent<Light>();
            if (cachedLight == null)
                return;
        }

        var lightType = cachedLight.type;
        if (lightType != LightType.Point && lightType != LightType.Spot)
            return;

        var enabled = cachedLight.enabled;
        var lightValue = cachedLight.intensity;
        var position = transform.position;
                
        var cullingFactor = 1f;
        if (softCullingDistance + 0.1f < hardCullingDistance)
        {
            // A changed light intensity becomes the new base before fading is applied.
            if (lastIntensity != lightValue)
                lastLightIntensity = lightValue;

            var manhattan = CameraMaterialHelper.cameraPosition - position;
            
            var manhattanSqr = manhattan.sqrMagnitude;
            var softCullingDistanceSqr = softCullingDistance * softCullingDistance;
            // Squared distances are compared, so no square root is needed.
            if (manhattanSqr < softCullingDistanceSqr)//close enough
            {
                cullingFactor = 1f;
                cachedLight.intensity = lastIntensity = lastLightIntensity;
                cachedLight.enabled = enabled = true;
            }
            else
            {
                var hardCullingDistanceSqr = hardCullingDistance * hardCullingDistance;
                
                if (manhattanSqr > hardCullingDistanceSqr)//too far, further than culling
                {
                    cullingFactor = 0f;

                    // Clears the samples once, while the light is still enabled, when it first
                    // crosses the hard distance.
                    if (cachedLight.enabled && allRaysData != null)
                    {
                        //drop the fading
                        for (int i = allRaysData.Length - 1; i >= 0; --i)
                        {
                            var rayData = allRaysData[i];
                            rayData.ResultColor = BLACK;
                            rayData.IsBounced = false;
                        }
                    }
                    
                    cachedLight.intensity = lastIntensity = 0;
                    cachedLight.enabled = enabled = false;
                }
                else//in-between
                {
                    // With soft 40, hard 50 and the camera 45 away: 1 - (2025-1600)/(2500-1600) ≈
                    // 0.528, then cubed ≈ 0.147.
                    cullingFactor = 1 - (manhattanSqr - softCullingDistanceSqr) / (hardCullingDistanceSqr - softCullingDistanceSqr);
                    cullingFactor = cullingFactor * cullingFactor * cullingFactor;

                    cachedLight.intensity = lastIntensity = lastLightIntensity * cullingFactor;
                    
                    cachedLight.enabled = enabled = true;
                }
            }
        }

        // The delta is taken before the disabled return so tmCache stays current and smoothing
        // does not jump after re-enabling.
        var time = Time.unscaledTime;
        var deltaTime = time - tmCache;
        tmCache = time;

        if(enabled == false) return;

        // Rays are re-traced at most every 0.2 seconds; smoothing below runs every call.
        if (time - lastUpdateTime > 0.2f)
        {
            lastUpdateTime = time;

            UpdateRaysMatrices();

            // Returned for light types other than spot and point.
            if (allRaysData == LightSampler.EmptySamples)
                return;

            // Energy is split across the rays; with raytalsaRixSize 7 each ray gets 2/49 of the
            // rescaled intensity, times the linear colour, tinted by temperature only when it is
            // more than 5 away from 6570.
            var lightIntensity = cullingFactor * intensity * CameraMaterialHelper.evRescale(lightValue) * 2f
                                   / (raytalsaRixSize * raytalsaRixSize)
                                 * (
                                         cachedLight.useColorTemperature && Math.Abs(cachedLight.colorTemperature - 6570) > 5 ? cachedLight.color.linear * Mathf.CorrelatedColorTemperatureToRGB(cachedLight.colorTemperature)
                                         : cachedLight.color.linear
                                    );
            // Effectively dark: every sample is marked unbounced and tracing is skipped.
            if (lightIntensity.maxColorComponent < 0.001f)
            {
                for (int i = allRaysData.Length - 1; i >= 0; i--)
                    allRaysData[i].IsBounced = false;
                
                return;
            }


            var range = cachedLight.range;

            // Uses the manager's layers when a manager exists, otherwise Unity's default raycast
            // layers.
            var layerMask = UL_Manager.instance ? (int) UL_Manager.instance.layersToRayTrace : Physics.DefaultRaycastLayers;

            switch (lightType)
            {
                case LightType.Spot:
                    // For spotAngle 60 and range 10: tan(24°) × 10 ≈ 4.45, so a unit grid offset
                    // tilts the ray about 24° off forward.
                    var halfcone = Mathf.Tan(Mathf.Deg2Rad * cachedLight.spotAngle * 0.4f) * cachedLight.range;
                    var targetRot = transform.rotation;
                    var targetPos = transform.forward;
                    for (var i = raysDirections.Length - 1; i >= 0; --i)
                    {
                        var data = allRaysData[i];
                        // Each 2D offset becomes a vector with z = 0, rotated into the light's
                        // frame, so it is perpendicular to forward before being added.
                        data.TraceSample(
                            position, 
                            (targetPos * range + targetRot * raysDirections[i] * halfcone).normalized,
                            range, lightIntensity, layerMask);
                    }
                    break;
                case LightType.Point:
                    for (var i = raysDirections3D.Length - 1; i >= 0; --i)
                        allRaysData[i].TraceSample(position, raysDirections3D[i], range, lightIntensity, layerMask);
                    break;
            }

        }

        if (allRaysData == null) return;

        for (int i = allRaysData.Length - 1; i >= 0; i--)
        {
            var data = allRaysData[i];
            var vec = data.ResultPosition - data.SamplePosition;
            
            // When the sample moved more than 3 units, the cross fades out in place, then snaps to
            // the new position and fades in, instead of sliding across.
            if (vec.sqrMagnitude > 9f)
            {
                if(data.ResultColor.maxColorComponent > 0.01f)
                    data.ResultColor = Color.Lerp(data.ResultColor, BLACK, deltaTime * 10);
                else
                {
                    data.ResultColor = Color.Lerp(data.ResultColor, data.IsBounced ? data.SampleColor : BLACK, deltaTime * 10);
                    data.ResultPosition = data.SamplePosition;
                }
                CameraMaterialHelper.DrawCross(data.ResultPosition, RAY_LENGTH, data.ResultColor, false);
            }
            else
            {
                // Lerp clamps t, so at about 60 fps the colour moves roughly 8% and the position
                // roughly 16% per call.
                data.ResultColor = Color.Lerp(data.ResultColor, data.IsBounced ? data.SampleColor : BLACK, deltaTime * 5);
                data.ResultPosition = Vector3.Lerp(data.ResultPosition, data.SamplePosition, deltaTime * 10);

                CameraMaterialHelper.DrawCross(data.ResultPosition, RAY_LENGTH, data.ResultColor, false);
            }
        }
    }
    
    void UpdateRaysMatrices()
    {
		switch (cachedLight.type)
		{
			case LightType.Spot:
				// The tables are shared arrays, so reference equality below detects an unchanged
				// size.
				var raysDirectionsCached = SamplePointTables.GridPointSets[raytalsaRixSize - 2];
				// Returning here keeps existing samples and their smoothing state.
				if (raysDirections == raysDirectionsCached) return;
				raysDirections = raysDirectionsCached;
				allRaysData = LightSampler.CreateSamples(raysDirectionsCached.Length);	
				break;
			case LightType.Point:
				var raysDirections3DCached = SamplePointTables.SpherePointSets[raytalsaRixSize - 2];
				if (raysDirections3D == raysDirections3DCached) return;
				raysDirections3D = raysDirections3DCached;

				allRaysData = LightSampler.CreateSamples(raysDirections3DCached.Length);
				break;
			default:
				allRaysData = LightSampler.EmptySamples;
				break;
		}
	}
}
