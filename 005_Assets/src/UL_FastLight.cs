using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

// Lightweight, purpose-built point light. Also allows for editing the color temperature directly.
[ExecuteInEditMode]
[AddComponentMenu("TALSARIX Lighting/TALSARIX Fast Light")]
public sealed class UL_FastLight : MonoBehaviour
{
    #region Bindings
    public LightUnit unit;
    // If set, will use a subtractive blend to light values. Use this for making areas of the screen darker.
    public bool subtractive = false;

    [Range(1000, 20000)]
    public float colorTemperature = 6570f;
    [ColorUsage (false,false)]
    public Color color = Color.white;
    [Range(0, 100000)]
    public float intensity = 1000;
    [Range(0, 15)]
    public float range = 10;
    [Header("Culling")]
    [Range(0, 400)]
    public float softCullingDistance = 40;
    [Range(0, 500)]
    public float hardCullingDistance = 50;
    #endregion
    #region Statics
    public static readonly List<UL_FastLight> all = new List<UL_FastLight>();
    #endregion
    #region Culling
    /// <summary>
    /// Returns whether or not this light is fully culled using the Hard Culling Distance.
    /// </summary>
    public bool CalcIsFullyCulled(Transform t)
    {
        // If the soft distance is not below the hard distance, culling is disabled.
        if (softCullingDistance > hardCullingDistance - 0.1f)
        {
            return false;
        }

        // Lights with no transform target count as culled
        if (t == null) return true;

        float worldSqr = (t.position - transform.position).sqrMagnitude;
        if (worldSqr < softCullingDistance * softCullingDistance) return false;
        // Between soft and hard the light is faded rather than culled, so only beyond hard counts
        // as fully culled.
        if (worldSqr > hardCullingDistance * hardCullingDistance) return true;
        return false;
    }
    #endregion
    #region Shading
    internal void ShadeLight()
    {
        Vector3 position = transform.position;
        // Only temperatures more than 5 away from the default 6570 tint the color, so the default
        // leaves color.linear untouched.
        Color lightColor = Math.Abs(colorTemperature - 6570f) > 5f
            ? color.linear * Mathf.CorrelatedColorTemperatureToRGB(colorTemperature)
            : color.linear;

        // Culling disabled: always shade at full strength
        if (softCullingDistance > hardCullingDistance - 0.1f)
        {
            CameraMaterialHelper.AddLight(position, range, CameraMaterialHelper.ConvertIntensity(intensity) * lightColor, subtractive);
            return;
        }

        float distanceSqr = (CameraMaterialHelper.cameraPosition - position).sqrMagnitude;
        float softSqr = softCullingDistance * softCullingDistance;
        if (distanceSqr < softSqr)
        {
            CameraMaterialHelper.AddLight(position, range, CameraMaterialHelper.ConvertIntensity(intensity) * lightColor, subtractive);
            return;
        }

        float hardSqr = hardCullingDistance * hardCullingDistance;
        if (distanceSqr > hardSqr)
        {
            return;
        }

        // Fade out between the soft and hard culling distances
        float fade = 1f - (distanceSqr - softSqr) / (hardSqr - softSqr);
        CameraMaterialHelper.AddLight(position, range, fade * fade * fade * CameraMaterialHelper.ConvertIntensity(intensity) * lightColor, subtractive);
    }
    #endregion
    #region Unity
    private void OnEnable()
    {
        // Lights are listed only while enabled; OnDisable removes them again.
        all.Add(this);
    }

    private void OnDisable()
    {
        all.Remove(this);
    }
    #endregion
}
