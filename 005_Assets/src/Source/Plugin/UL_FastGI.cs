/*
 * Keeps every enabled component in a static list so other code can iterate them and call
 * ApplyCulling. ApplyCulling sends a light entry to CameraMaterialHelper. When culling distances
 * are set, it also fades and disables the real Light by camera distance. It remembers the
 * intensity it last wrote so it can tell when that value was changed elsewhere.
 */
using System.Collections.Generic;

using UnityEngine;



[AddComponentMenu("TALSARIX Lighting/TALSARIX Fast GI")]
[RequireComponent(typeof(Light))]
[ExecuteInEditMode]
public sealed class UL_FastGI : MonoBehaviour
{
    /// <summary>
    /// Filled in OnEnable and emptied in OnDisable, so it holds only enabled components; disabling
    /// just the Light leaves the entry in place.
    /// </summary>
    public static readonly List<UL_FastGI> all = new List<UL_FastGI>();
    public Light Light{
        get { return _light ? _light : _light = GetComponent<Light>(); }
    }

    [Range(1, 10)] public float expand = 3f;

    [Range(0, 1)] public float intensity = 0.1f;

    [Header("Culling"), Range(0, 400)] public float softCullingDistance = 40f;

    [Range(0, 500)] public float hardCullingDistance = 50f;

    private Light _light;
    private float _origIntensity;
    private float _origValueDirect;


    private void OnEnable()
    {
        all.Add(this);
    }

    private void OnDisable()
    {
        all.Remove(this);
    }


    internal void ApplyCulling()
    {
        if (_light == null)
        {
            _light = GetComponent<Light>();
            if (_light == null)
            {
                return;
            }
        }

        var pos = Vector3.zero;
        var offset = expand;
        var tr = transform;
        // Spot lights are sampled one unit ahead along forward with radius expand*3, point lights
        // at their position with expand times range; other types return without adding anything.
        switch (_light.type)
        {
            case LightType.Spot:
                pos = tr.position + tr.forward;
                offset *= 3f;
                break;
            case LightType.Point:
                pos = tr.position;
                offset *= _light.range;

                break;
            default:return;
        }

        var color =
            _light.useColorTemperature &&
            System.Math.Abs(_light.colorTemperature - 6570f) > 5f
                ? _light.color.linear * Mathf.CorrelatedColorTemperatureToRGB(_light.colorTemperature)
                : _light.color.linear;
        float curInt = _light.intensity;

        // A soft distance at or near the hard one turns culling off: the entry is always added and
        // the Light is left untouched.
        if (softCullingDistance > hardCullingDistance - 0.1f)
        {
            CameraMaterialHelper.AddLight(pos, offset, intensity * CameraMaterialHelper.IntensityScale(curInt) * color.linear, false);
        }
        else
        {
            // _origIntensity holds what this method last wrote, so a mismatch means the intensity
            // was changed elsewhere and becomes the new base.
            if (_origIntensity != curInt)
            {
                _origValueDirect = curInt;
            }

            // Squared distances skip a square root, so both thresholds are squared to match.
            var distance = (CameraMaterialHelper.CameraPosition - pos).sqrMagnitude;
            var soft2 = softCullingDistance * softCullingDistance;
            float optValue;

            if (distance < soft2)
            {
                CameraMaterialHelper.AddLight(pos, offset, intensity * CameraMaterialHelper.IntensityScale(curInt) * color.linear, false);
                _light.intensity = _origIntensity = _origValueDirect;
                _light.enabled = true;
            }
            else
            {
                var hard2 = hardCullingDistance * hardCullingDistance;
                if (distance > hard2)
                {
                    _light.intensity = _origIntensity = 0;
                    _light.enabled = false;
                }
                else
                {
                    // Cubic fade between the squared thresholds, e.g. soft 40, hard 50, squared
                    // distance 2050: ratio 1 - 450/900 = 0.5, factor 0.125.
                    var ratio = 1.0f - ((distance - soft2) / (hard2 - soft2));
                    optValue = ratio * ratio * ratio;
                    CameraMaterialHelper.AddLight(pos, offset, optValue * intensity * CameraMaterialHelper.IntensityScale(curInt) *
                                               color.linear, false);
                    _light.intensity = _origIntensity = _origValueDirect * optValue;
                    _light.enabled = true;
                }
            }
        }
    }
}
