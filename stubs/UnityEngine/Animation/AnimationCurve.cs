// Stand-in for UnityEngine.AnimationCurve: a curve that scripts hold and serialize; Evaluate interpolates between its
// keys (linearly, or smoothstep for EaseInOut).
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        private float t0, v0, t1 = 1, v1 = 1;
        private bool smooth;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve { t0 = timeStart, v0 = valueStart, t1 = timeEnd, v1 = valueEnd };

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve { t0 = timeStart, v0 = valueStart, t1 = timeEnd, v1 = valueEnd, smooth = true };

        public float Evaluate(float time)
        {
            float t = t1 == t0 ? 1 : Mathf.Clamp01((time - t0) / (t1 - t0));
            if (smooth) t = t * t * (3 - 2 * t);
            return v0 + (v1 - v0) * t;
        }
    }
}
