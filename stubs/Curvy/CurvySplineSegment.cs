// Stand-in for Curvy's CurvySplineSegment: a control point and the piece of the spline from it to the next one.
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public class CurvySplineSegment : MonoBehaviour
    {
        internal CurvySpline spline;
        internal int index;

        public CurvySpline Spline => spline;

        /// <summary>The segment's length, measured along the spline.</summary>
        public float Length
        {
            get
            {
                float len = 0f;
                int n = Mathf.Max(1, Mathf.CeilToInt(spline.MaxPointsPerUnit * 4));
                Vector3 prev = spline.Interpolate(LocalFToTF(0f));
                for (int i = 1; i <= n; i++)
                {
                    Vector3 p = spline.Interpolate(LocalFToTF((float)i / n));
                    len += Vector3.Distance(prev, p);
                    prev = p;
                }
                return len;
            }
        }

        /// <summary>The spline's TF (0..1 over all segments) of a point at localF (0..1) along this segment.</summary>
        public float LocalFToTF(float localF)
        {
            int n = spline.Count;
            return n == 0 ? 0f : Mathf.Clamp01((index + Mathf.Clamp01(localF)) / n);
        }
    }
}
