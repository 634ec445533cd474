// Stand-in for Curvy's CurvySpline: a smooth curve through its control points (Catmull-Rom through the points; the
// Bezier mode with automatic handles along the neighbours' direction, scaled by each segment's length), its segments,
// and points along it.
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public class CurvySpline : MonoBehaviour
    {
        private readonly List<CurvySplineSegment> points = new List<CurvySplineSegment>();

        public CurvyInterpolation Interpolation = CurvyInterpolation.CatmullRom;
        public float MaxPointsPerUnit = 8f;
        public float AutoHandleDistance = 0.39f;

        public static CurvySpline Create() => new GameObject("Curvy Spline").AddComponent<CurvySpline>();

        public int ControlPointCount => points.Count;

        public float Length
        {
            get
            {
                float len = 0f;
                for (CurvySplineSegment s = FirstSegment; s != null; s = GetNextSegment(s)) len += s.Length;
                return len;
            }
        }

        /// <summary>The segments: one from each control point to the next.</summary>
        public int Count => Mathf.Max(0, points.Count - 1);

        public CurvySplineSegment FirstSegment => Count > 0 ? points[0] : null;

        public CurvySplineSegment LastSegment => Count > 0 ? points[Count - 1] : null;

        public CurvySplineSegment GetNextSegment(CurvySplineSegment segment) =>
            segment != null && segment.index + 1 < Count ? points[segment.index + 1] : null;

        public void Clear()
        {
            foreach (CurvySplineSegment p in points) Destroy(p.gameObject);
            points.Clear();
        }

        public CurvySplineSegment[] Add(params Vector3[] controlPoints)
        {
            var added = new CurvySplineSegment[controlPoints.Length];
            for (int i = 0; i < controlPoints.Length; i++)
            {
                CurvySplineSegment p = new GameObject("CP" + points.Count.ToString("0000")).AddComponent<CurvySplineSegment>();
                p.transform.parent = transform;
                p.transform.localPosition = controlPoints[i];
                p.spline = this;
                p.index = points.Count;
                points.Add(p);
                added[i] = p;
            }
            return added;
        }

        /// <summary>The point at tf (0..1 over the whole spline), in the spline's local space or in world space.</summary>
        public Vector3 Interpolate(float tf, Space space = Space.Self)
        {
            if (points.Count == 0) return space == Space.Self ? Vector3.zero : transform.position;
            Vector3 local;
            if (points.Count == 1) local = points[0].transform.localPosition;
            else
            {
                float f = Mathf.Clamp01(tf) * Count;
                int i = Mathf.Min(Count - 1, (int)f);
                float t = f - i;
                Vector3 p1 = P(i), p2 = P(i + 1);
                if (Interpolation == CurvyInterpolation.Linear) local = Vector3.Lerp(p1, p2, t);
                else if (Interpolation == CurvyInterpolation.Bezier)
                {
                    // Automatic handles: along the neighbours' direction, AutoHandleDistance of the segment's length.
                    float len = Vector3.Distance(p1, p2) * AutoHandleDistance;
                    Vector3 h1 = p1 + (P(i + 1) - P(i - 1)).normalized * len;
                    Vector3 h2 = p2 - (P(i + 2) - P(i)).normalized * len;
                    float u = 1f - t;
                    local = u * u * u * p1 + 3f * u * u * t * h1 + 3f * u * t * t * h2 + t * t * t * p2;
                }
                else
                {
                    // TCB also lands here and is drawn as Catmull-Rom; Curvy's TCB curve matches
                    // that only when tension, continuity and bias are all zero.
                    Vector3 p0 = P(i - 1), p3 = P(i + 2);
                    float t2 = t * t, t3 = t2 * t;
                    local = 0.5f * ((2f * p1) + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
                }
            }
            return space == Space.Self ? local : transform.TransformPoint(local);
        }

        private Vector3 P(int i) => points[Mathf.Clamp(i, 0, points.Count - 1)].transform.localPosition;
    }
}
