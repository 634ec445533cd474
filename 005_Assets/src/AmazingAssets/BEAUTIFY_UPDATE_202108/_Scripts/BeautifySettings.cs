/*
 * Keeps one scene-level Beautify settings component and reaches the Beautify effect stored in a
 * scene Volume's profile, caching the component, the Volume and the Beautify settings in static
 * fields. Lookups search the scene only when the matching cache is empty, and UnloadBeautify
 * clears all three caches to force a fresh search. Blink runs a coroutine on the scene instance
 * that animates the vignette blink value up and then back down.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace BeautifyHDRP
{
    [ExecuteInEditMode]
    public class BeautifySettings : MonoBehaviour
    {
        [Header("Scene Settings")]
        public Transform depthOfFieldTarget;
        public BeforeFocusHandler OnBeforeFocus;

        [System.NonSerialized]
        public static float depthOfFieldCurrentFocalPointDistance;
        private static BeautifySettings cachedInstance;

        /// <summary>
        /// Set by FindBeautifyVolume as a side effect, so callers may ignore its return value.
        /// </summary>
        private static Volume cachedVolume;
        /// <summary>
        /// Shared by both profile getters, so whichever runs first decides whether later calls get
        /// the sharedProfile or the profile component.
        /// </summary>
        private static Beautify cachedBeautify;

        public static Beautify BeautifyFromSharedProfile
        {
            get
            {
                if (cachedBeautify != null) return cachedBeautify;
                if (cachedVolume == null)
                {
                    FindBeautifyVolume();
                    if (cachedVolume == null)
                        return null;
                }
                if (!cachedVolume.sharedProfile.TryGet<Beautify>(out cachedBeautify))
                {
                    Debug.Log("Cant load Beautify settings");
                    return null;
                }
                return cachedBeautify;
            }
        }

        public static Beautify BeautifyFromProfile
        {
            get
            {
                if (cachedBeautify != null) return cachedBeautify;
                if (cachedVolume == null)
                {
                    FindBeautifyVolume();
                    if (cachedVolume == null)
                        return null;
                }
                if (!cachedVolume.profile.TryGet<Beautify>(out cachedBeautify))
                {
                    Debug.Log("Cant load Beautify settings");
                    return null;
                }
                return cachedBeautify;
            }
        }

        public static BeautifySettings SceneSettingsInstance
        {
            get
            {
                if (cachedInstance == null)
                {
                    // If no instance exists, this attaches one to the Beautify Volume's
                    // GameObject, or else creates a new GameObject for it.
                    cachedInstance = FindObjectOfType<BeautifySettings>();
                    if (cachedInstance == null)
                    {
                        cachedVolume = FindBeautifyVolume();
                        // A GameObject created with typeof(BeautifySettings) already has the
                        // component, so AddComponent below runs only for a Volume object that
                        // lacks it.
                        GameObject go = cachedVolume == null ? new GameObject("Beautify Scene Settings", typeof(BeautifySettings)) : cachedVolume.gameObject;
                        cachedInstance = go.GetComponent<BeautifySettings>();
                        if (cachedInstance == null)
                            cachedInstance = go.AddComponent<BeautifySettings>();
                    }
                }
                return cachedInstance;
            }
        }

        private static Volume FindBeautifyVolume()
        {
            // Returns the first Volume whose shared profile holds Beautify; a Volume with no
            // shared profile is skipped.
            foreach (Volume volume in FindObjectsOfType<Volume>())
            {
                if (volume.sharedProfile != null && volume.sharedProfile.Has<Beautify>())
                {
                    cachedVolume = volume;
                    return volume;
                }
            }
            return null;
        }

        public static void Blink(float duration, float maxValue = 1f)
        {
            // Rejecting zero also keeps the coroutine from dividing by zero when it computes t.
            if (duration <= 0) return;

            SceneSettingsInstance.StartCoroutine(SceneSettingsInstance.VignetteBlinkRoutine(duration, maxValue));
        }

        private IEnumerator VignetteBlinkRoutine(float duration, float maxValue)
        {
            Beautify beautify = BeautifyFromProfile;

            // The value is applied only while overrideState is true; it is set back to false at
            // the end.
            beautify.vignettingBlink.overrideState = true;

            float startTime = Time.time;
            WaitForEndOfFrame wfeof = new WaitForEndOfFrame();

            while (true)
            {
                float t = (Time.time - startTime) / duration;
                if (t > 1f) t = 1f;

                // Ease-out rise, for example t = 0.5 gives 0.5 × 1.5 = 0.75 of maxValue.
                float blinkCurve = t * (2f - t); // (2 - t) is easing.
                beautify.vignettingBlink.value = blinkCurve * maxValue;

                yield return wfeof;

                // Yielding before this check means the final value, maxValue here and zero in the
                // second loop, is written and shown for a frame before the loop exits.
                if (t >= 1f)
                    break;
            }

            // The fall gets its own duration, so a full blink lasts about twice the duration.
            startTime = Time.time;

            while (true)
            {
                float t = (Time.time - startTime) / duration;
                if (t > 1f) t = 1f;

                // Ease-in fall, for example t = 0.5 leaves (1 − 0.25) × maxValue, which is 0.75
                // when maxValue is 1.
                float blinkCurve = t * t;
                beautify.vignettingBlink.value = (1f - blinkCurve) * maxValue;

                yield return wfeof;

                if (t >= 1f)
                    break;
            }
            beautify.vignettingBlink.overrideState = false;
        }

        public static void UnloadBeautify()
        {
            cachedInstance = null;
            cachedVolume = null;
            cachedBeautify = null;
        }
    }
}
