/*
 * Drives a Unity scene's sky, weather and vegetation through a set of properties, each of which
 * writes through to components held by the VolumeManager or to global shader values. Awake
 * registers the single instance, sets the weather to zero, captures the controller's starting
 * local time, then pushes cloud speed, cloud density and the snow and rain textures to the
 * shaders. The snow and rain setters both feed a shared cloud density equal to the larger of the
 * two. The effects toggles recheck the same 0.1 intensity threshold that the weather setters use,
 * so both paths agree on which particle systems are live.
 */
using UnityEngine;
using System;
using UnityEngine.Rendering;

namespace WelmeTor.UnityApp.Simulation
{
    public class EnviorSettings : MonoBehaviour
    {
        public static readonly DateTime TimestampStart = new DateTime(2018, 1, 1);
        public static readonly DateTime TimestampEnd = new DateTime(2023, 12, 31);

        /// <summary>
        /// Assigned in Awake, so it is null until this component has awoken, and a second instance
        /// replaces the first.
        /// </summary>
        public static EnviorSettings Instance;

        /// <summary>
        /// Indexed directly by CloudPreset, so every preset index used must lie inside this array.
        /// </summary>
        public Sim_UniversalCloudLayer[] cloudPresets;

        /// <summary>
        /// Every property setter below dereferences this, so it must be assigned before Awake runs.
        /// </summary>
        public VolumeManager volumeManager;

        /// <summary>
        /// Backing values for the public properties: climateStart holds CloudDensity,
        /// cloudSpeedStart holds the CloudSpeed ratio, and cloudIndexStart holds CloudPreset.
        /// dateTimeStart is the local time captured in Awake and is reused as the date by
        /// GetDateTimeFromValue.
        /// </summary>
        private SunTime dateTimeStart;
        private float timeOfDayStart;
        private float climateStart;
        private float weatherStartRain;
        private float weatherStartSnow;
        private float cloudSpeedStart;
        private int cloudIndexStart;
        /// <summary>
        /// Writing this field directly only stores the index; the coordinates change only when the
        /// value goes through LocationPreset.
        /// </summary>
        public int _LLPreset;

        public Texture2D snowAlbedo;
        public Texture2D snowNormal;
        public Texture2D snowSmoothness;
        public Texture2D rainRippleNormal;
        public Texture2D rainPuddleNormal;

        public bool m_showEffects = true;
        public bool m_showScreenEffects = true;
        public float cloudSpeedBase = 0.005f;

        public int LocationPreset
        {
            get
            {
                return _LLPreset;
            }
            // Stores the index, then writes a fixed longitude and latitude pair through the
            // Longitude and Latitude setters, so the time zone is recomputed as well. An index
            // with no case keeps the stored number but leaves the previous coordinates in place.
            set
            {
                _LLPreset = value;
                switch (_LLPreset)
                {
                    case 0:
                        Longitude = 116.25738f;
                        Latitude = 39.939064f;
                        break;
                    case 1:
                        Longitude = 120.03181f;
                        Latitude = 30.261612f;
                        break;
                    case 2:
                        Longitude = 103.93546f;
                        Latitude = 30.658749f;
                        break;
                    case 3:
                        Longitude = 91.07529f;
                        Latitude = 29.648947f;
                        break;
                    case 4:
                        Longitude = 113.98762f;
                        Latitude = 22.352982f;
                        break;
                    case 5:
                        Longitude = 139.2094f;
                        Latitude = 35.509064f;
                        break;
                    case 6:
                        Longitude = -74.11977f;
                        Latitude = 40.697662f;
                        break;
                    case 7:
                        Longitude = -118.69192f;
                        Latitude = 34.02073f;
                        break;
                    case 8:
                        Longitude = 36.82514f;
                        Latitude = 55.581524f;
                        break;
                    case 9:
                        Longitude = 12.395915f;
                        Latitude = 41.910240f;
                        break;
                    case 10:
                        Longitude = -0.2416802f;
                        Latitude = 51.52877f;
                        break;
                    case 11:
                        Longitude = 2.2769957f;
                        Latitude = 48.858948f;
                        break;
                    case 12:
                        Longitude = 13.28465f;
                        Latitude = 52.50697f;
                        break;
                    case 13:
                        Longitude = 150.6518f;
                        Latitude = -33.847355f;
                        break;
                    case 14:
                        Longitude = 31.223444f;
                        Latitude = 30.059559f;
                        break;
                    case 15:
                        Longitude = -43.586067f;
                        Latitude = -22.913754f;
                        break;
                    case 16:
                        Longitude = -48.007397f;
                        Latitude = -15.721585f;
                        break;
                    case 17:
                        Longitude = 72.741104f;
                        Latitude = 19.082521f;
                        break;
                }
            }
        }

        public int CloudPreset
        {
            get
            {
                return cloudIndexStart;
            }
            set
            {
                // Assigning the index already in use does nothing, so a preset is never reloaded
                // onto itself.
                if (cloudIndexStart != value)
                {
                    cloudIndexStart = value;
                    // The speed ratio is read before the preset is loaded and written back after
                    // it, so the ratio in effect before the load is put back. Cloud density is
                    // then reapplied from the current snow and rain amounts.
                    var lastSpeedRatio = GetCloudSpeedRatio();
                    // The index is stored before this access, so an out-of-range value leaves
                    // cloudIndexStart changed even though the array access throws.
                    volumeManager.proceduralCloudVolume.FromUniversal(cloudPresets[cloudIndexStart].universalCloud, false);
                    CloudSpeed = lastSpeedRatio;

                    CloudDensity = GetMaxWeatherAmount();
                }
            }
        }

        public float Longitude
        {
            get
            {
                return volumeManager.dateTimeController.m_longitude;
            }
            set
            {
                volumeManager.dateTimeController.m_longitude = value;
                // The UTC offset always follows the longitude, so setting the longitude alone is
                // enough to move the clock's time zone.
                volumeManager.dateTimeController.m_timeUTCOffset = CaculateTimeZone(value);
            }
        }

        public float Latitude
        {
            get
            {
                return volumeManager.dateTimeController.m_latitude;
            }
            set
            {
                volumeManager.dateTimeController.m_latitude = value;
            }
        }

        public float TimeOfDay
        {
            // Rebuilds a DateTime from the controller's local time fields and converts its clock
            // part to a day fraction, for example 18:00:00 gives 64800 / 86400 = 0.75.
            get
            {
                var dateTime = new DateTime(volumeManager.dateTimeController.m_timeLocal.year,
                    volumeManager.dateTimeController.m_timeLocal.month,
                    volumeManager.dateTimeController.m_timeLocal.day,
                    volumeManager.dateTimeController.m_timeLocal.hour,
                    volumeManager.dateTimeController.m_timeLocal.minute,
                    volumeManager.dateTimeController.m_timeLocal.second);
                return GetTimeOfDay(dateTime);
            }
            // Keeps the controller's current date and replaces only the time of day, then swaps
            // shadow casting between the sun and moon lights.
            set
            {
                var dateTime = new DateTime(volumeManager.dateTimeController.m_timeLocal.year,
                    volumeManager.dateTimeController.m_timeLocal.month,
                    volumeManager.dateTimeController.m_timeLocal.day,
                    volumeManager.dateTimeController.m_timeLocal.hour,
                    volumeManager.dateTimeController.m_timeLocal.minute,
                    volumeManager.dateTimeController.m_timeLocal.second);

                var dateTimeValue = GetDateTimeFromMins(dateTime, value);

                volumeManager.dateTimeController.m_timeLocal.SetFromDateTime(dateTimeValue);

                // isDayTime reads the hour that was just written, so the light swap always matches
                // the new time.
                if (isDayTime)
                {
                    volumeManager.deferredSun.GetComponent<Light>().shadows = LightShadows.Soft;
                    volumeManager.forwardSun.GetComponent<Light>().shadows = LightShadows.Soft;

                    volumeManager.deferredMoon.GetComponent<Light>().shadows = LightShadows.None;
                    volumeManager.forwardMoon.GetComponent<Light>().shadows = LightShadows.None;

                    volumeManager.lensFlare.enabled = true;
                }
                else
                {
                    volumeManager.deferredSun.GetComponent<Light>().shadows = LightShadows.None;
                    volumeManager.forwardSun.GetComponent<Light>().shadows = LightShadows.None;

                    volumeManager.deferredMoon.GetComponent<Light>().shadows = LightShadows.Soft;
                    volumeManager.forwardMoon.GetComponent<Light>().shadows = LightShadows.Soft;
                    volumeManager.lensFlare.enabled = false;
                }
            }
        }

        public float CloudSpeed
        {
            get
            {
                return cloudSpeedStart;
            }
            // The stored value is a ratio; the actual velocity is the ratio times cloudSpeedBase.
            // With the default base of 0.005, a ratio of 100 gives 0.5, so reprojection drops to 1
            // frame and coverage starts drifting. A ratio of 50 gives 0.25 and 2 frames, and a
            // ratio of 20 gives 0.1 and 3 frames.
            set
            {
                cloudSpeedStart = value;
                var speed = cloudSpeedStart * cloudSpeedBase;
                volumeManager.proceduralCloudVolume.m_baseVelocity = new Vector2(speed, -speed);

                if (speed > 0.4f)
                {
                    volumeManager.proceduralCloudVolume.m_reprojectionFrames = 1;
                    volumeManager.proceduralCloudVolume.m_coverageVelocity = new Vector2(0.01f, -0.01f);
                    // The early return keeps the nonzero coverage velocity; every slower branch
                    // falls through and resets the coverage velocity to zero.
                    return;
                }
                else if (speed > 0.2f)
                {
                    volumeManager.proceduralCloudVolume.m_reprojectionFrames = 2;
                }
                else
                {
                    volumeManager.proceduralCloudVolume.m_reprojectionFrames = 3;
                }
                volumeManager.proceduralCloudVolume.m_coverageVelocity = Vector2.zero;
            }
        }
        public Vector2 noiseTilling = new Vector4(0.02f, 0.02f);

        public float CloudDensity
        {
            get
            {
                return climateStart;
            }
            // Mathf.Lerp clamps its factor to 0..1, so a value outside that range is stored as
            // given but drives the volume as if clamped. For example, 0.5 gives coverage 0.35,
            // shadow persistence 0.376 and fog density 5.
            set
            {
                climateStart = value;
                volumeManager.proceduralCloudVolume.m_coverageIntensity = Mathf.Lerp(0.3f, 0.4f,climateStart);
                volumeManager.proceduralCloudVolume.m_shadowPersistence = Mathf.Lerp(0.252f, 0.5f, climateStart);
                volumeManager.weatherFog.m_density = Mathf.Lerp(0f, 10f, climateStart);
            }
        }

        public float SnowIntensity
        {
            get
            {
                return weatherStartSnow;
            }
            // Cloud density is recomputed as the larger of snow and rain, so adding snow never
            // thins clouds that rain has already thickened. The particle system runs only above
            // 0.1 and only while effects are enabled, and the spawn rate goes from 300 to 8000; an
            // intensity of 0.5 gives 4150.
            set
            {
                weatherStartSnow = value;
                CloudDensity = GetMaxWeatherAmount();
                volumeManager.VegetationControl.globalOverlay = weatherStartSnow;
                Shader.SetGlobalFloat("SnowStrength", weatherStartSnow);
                volumeManager.snowVFX.gameObject.SetActive(EffectsEnabled && weatherStartSnow > 0.1f);
                volumeManager.snowVFX.SetFloat("Rate", Mathf.Lerp(300, 8000, weatherStartSnow));
            }
        }

        public float RainIntensity
        {
            get
            {
                return weatherStartRain;
            }
            // This mirrors SnowIntensity, with a rain spawn rate from 300 to 10000 (0.5 gives
            // 5150). It also drives the on-screen raindrop effect, which is gated by the
            // screen-effects flag at the same 0.1 threshold and spawns at 3 to 12.
            set
            {
                weatherStartRain = value;
                CloudDensity = GetMaxWeatherAmount();
                Shader.SetGlobalFloat("RainStrength", weatherStartRain);
                volumeManager.VegetationControl.globalWetness = weatherStartRain;
                volumeManager.rainVFX.gameObject.SetActive(EffectsEnabled && weatherStartRain > 0.1f);
                volumeManager.rainVFX.SetFloat("Rate", Mathf.Lerp(300, 10000, weatherStartRain));
                volumeManager.raindropFX.active = m_showScreenEffects && weatherStartRain > 0.1f;
                volumeManager.raindropFX.StaticSpawnRate.Override(Mathf.Lerp(3, 12, weatherStartRain));
            }
        }

        public float WindPower
        {
            get
            {
                return volumeManager.VegetationMotion.windPower;
            }
            // The same value drives both vegetation sway and the snow particles' wind.
            set
            {
                volumeManager.VegetationMotion.windPower = value;
                volumeManager.snowVFX.SetFloat("WindStrength", value);
            }
        }

        public bool EffectsEnabled
        {
            get
            {
                return m_showEffects;
            }
            // Turning effects back on reactivates only the systems whose current intensity exceeds
            // the same 0.1 threshold the weather setters use, so the two paths stay consistent.
            set
            {
                m_showEffects = value;
                if (m_showEffects)
                {
                    volumeManager.snowVFX.gameObject.SetActive(weatherStartSnow > 0.1f);
                    volumeManager.rainVFX.gameObject.SetActive(weatherStartRain > 0.1f);
                }
                else
                {
                    volumeManager.snowVFX.gameObject.SetActive(false);
                    volumeManager.rainVFX.gameObject.SetActive(false);
                }
            }
        }

        public bool ScreenEffectsEnabled
        {
            get
            {
                return m_showScreenEffects;
            }
            // This only toggles the raindrop overlay; its spawn rate keeps whatever RainIntensity
            // last set.
            set
            {
                m_showScreenEffects = value;
                if (m_showScreenEffects)
                {
                    volumeManager.raindropFX.active = weatherStartRain > 0.1f;
                }
                else
                {
                    volumeManager.raindropFX.active = false;
                }
            }
        }

        public float SeasonLevel
        {
            get
            {
                return volumeManager.VegetationControl.seasonControl;
            }
            set
            {
                volumeManager.VegetationControl.seasonControl = value;
            }
        }

        /// <summary>
        /// The weather is zeroed first, so the density and speed calls that follow see a maximum
        /// weather amount of 0. CloudSpeed reads the volume's existing base velocity and normalises
        /// it into a ratio, which reapplies the reprojection and coverage settings for that speed.
        /// </summary>
        void Awake()
        {
            Instance = this;
            WindPower = 0.3f;
            SnowIntensity = 0f;
            RainIntensity = 0f;//init weather amount
            dateTimeStart = volumeManager.dateTimeController.m_timeLocal;
            var dateTime = new DateTime(dateTimeStart.year,
                dateTimeStart.month,
                dateTimeStart.day,
                dateTimeStart.hour,
                dateTimeStart.minute,
                dateTimeStart.second);
            var todValue = GetTimeOfDay(dateTime);
            timeOfDayStart = todValue;
            //init speedRatio
            CloudSpeed = GetCloudSpeedRatio();
            //init climate
            CloudDensity = GetMaxWeatherAmount();
            //init cloud preset index
            CloudPreset = 0;

            Shader.SetGlobalTexture("SnowAlbedo", snowAlbedo);
            Shader.SetGlobalTexture("SnowNormal", snowNormal);
            Shader.SetGlobalTexture("SnowSmoothness", snowSmoothness);
            Shader.SetGlobalTexture("RainRippleNormal", rainRippleNormal);
            Shader.SetGlobalTexture("RainPuddleNormal", rainPuddleNormal);

            // A Vector2 is uploaded as a global vector, so the shader receives the two tiling
            // values in its first components.
            Shader.SetGlobalVector("WeatherNoiseTiling", noiseTilling);
        }

        private bool isDayTime
        {
            get
            {
                // Only hours 7 through 17 count as day; 06:59 and 18:00 both fall in the night
                // branch.
                return volumeManager.dateTimeController.m_timeLocal.hour > 6 && volumeManager.dateTimeController.m_timeLocal.hour < 18;
            }
        }

        private float GetMaxWeatherAmount()
        {
            return Mathf.Max(weatherStartSnow, weatherStartRain);
        }

        private float GetCloudSpeedRatio()
        {
            // This is the inverse of the CloudSpeed setter, recovering the ratio from the x
            // component of the volume's velocity.
            return volumeManager.proceduralCloudVolume.m_baseVelocity.x / cloudSpeedBase;
        }

        /// <summary>
        /// Truncates longitude / 15 toward zero, then rounds away from zero when the remainder
        /// exceeds half a zone. For example, 116.25 gives 7 with a remainder of 11.25, so the zone
        /// is 8. For -74.1 it gives -4 with a remainder magnitude of 14.1, so the zone is -5. A
        /// remainder of exactly 7.5 stays in the lower zone.
        /// </summary>
        public static int CaculateTimeZone(float longitude)
        {
            int zone;
            int x = (int)(longitude / 15);
            if (Mathf.Abs(longitude % 15) <= 7.5)
            {
                zone = x;
            }
            else
            {
                zone = x + (longitude > 0 ? +1 : -1);
            }
            return zone;
        }

        /// <summary>
        /// t is a fraction of a day rather than minutes. It is capped at 23:59:59 so that 1.0
        /// cannot produce hour 24, which DateTime rejects. For example, t = 0.5 gives 43200
        /// seconds, or 12:00:00, on the date of d. A negative t is not clamped and yields a
        /// negative hour, which the DateTime constructor rejects with an exception.
        /// </summary>
        public DateTime GetDateTimeFromMins(DateTime d, float t)
        {
            t = Mathf.Min(t, 86399f / 86400f);
            int Hour = (int)(t * 24 * 3600) / 3600;
            int Minute = ((int)(t * 24 * 3600) - Hour * 3600) / 60;
            int Second = (int)(t * 24 * 3600) - Hour * 3600 - Minute * 60;
            return new DateTime(d.Year, d.Month, d.Day, Hour, Minute, Second);
        }

        /// <summary>
        /// Whole seconds since midnight divided by 86400; milliseconds are ignored, so the result
        /// lies in [0, 1).
        /// </summary>
        public float GetTimeOfDay(DateTime d)
        {
            return (d.Hour * 3600 + d.Minute * 60 + d.Second) / 86400f;
        }

        /// <summary>
        /// Uses the same conversion as GetDateTimeFromMins, but the date comes from the time
        /// captured in Awake rather than from a caller-supplied DateTime.
        /// </summary>
        public DateTime GetDateTimeFromValue(float t)
        {
            t = Mathf.Min(t, 86399f / 86400f);
            int Hour = (int)(t * 24 * 3600) / 3600;
            int Minute = ((int)(t * 24 * 3600) - Hour * 3600) / 60;
            int Second = (int)(t * 24 * 3600) - Hour * 3600 - Minute * 60;
            return new DateTime(dateTimeStart.year, dateTimeStart.month, dateTimeStart.day, Hour, Minute, Second);
        }

        /// <summary>
        /// Gives the same result as GetTimeOfDay; both map a clock time to a day fraction that the
        /// conversions above turn back into hours, minutes and seconds.
        /// </summary>
        public float GetValueFromDateTime(DateTime d)
        {
            return (d.Hour * 3600 + d.Minute * 60 + d.Second) / 86400f;
        }
    }

}
