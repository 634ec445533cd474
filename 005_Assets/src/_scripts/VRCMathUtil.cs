/*
 * Small geometry helpers for same-side, point-in-triangle and 2D segment-intersection tests, plus
 * a numeric comparison of dotted version strings.
 */
using UnityEngine;

namespace WelmeTor.UnityApp
{
    public class VRCMathUtil : MonoBehaviour
    {
        /// <summary>
        /// p1 and p2 are on the same side of line ab when their cross products with ab point the
        /// same way. A zero product counts as the same side, so points on the line pass.
        /// </summary>
        public static bool SameSide(Vector3 p1, Vector3 p2, Vector3 a, Vector3 b)
        {
            var cp1 = Vector3.Cross(b - a, p1 - a);
            var cp2 = Vector3.Cross(b - a, p2 - a);
            if (Vector3.Dot(cp1, cp2) >= 0)
                return true;
            return false;
        }

        /// <summary>
        /// p is inside when it lies on the same side of each edge as the opposite vertex; points on
        /// an edge count as inside.
        /// </summary>
        public static bool PointInTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            if (SameSide(p, a, b, c) && SameSide(p, b, a, c) && SameSide(p, c, a, b))
                return true;
            return false;

        }

        public static bool LineSegmentsIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector3 p4, out Vector2 intersection)
        {
            intersection = Vector2.zero;

            // d is the 2D cross product of the two directions. It is zero for parallel or
            // collinear segments, which are reported as not intersecting.
            var d = (p2.x - p1.x) * (p4.y - p3.y) - (p2.y - p1.y) * (p4.x - p3.x);

            if (d == 0.0f)
            {
                return false;
            }

            // u and v are positions along p1→p2 and p3→p4, and both must lie in [0, 1]. For p1
            // (0,0), p2 (2,0), p3 (1,−1), p4 (1,1): d = 4, u = v = 0.5, and the intersection is
            // (1,0).
            var u = ((p3.x - p1.x) * (p4.y - p3.y) - (p3.y - p1.y) * (p4.x - p3.x)) / d;
            var v = ((p3.x - p1.x) * (p2.y - p1.y) - (p3.y - p1.y) * (p2.x - p1.x)) / d;

            if (u < 0.0f || u > 1.0f || v < 0.0f || v > 1.0f)
            {
                return false;
            }

            intersection.x = p1.x + u * (p2.x - p1.x);
            intersection.y = p1.y + u * (p2.y - p1.y);

            return true;
        }

        /// <summary>
        /// A function that compares two Version
        /// </summary>
        /// <returns>-1 if _version is older, 0 if _version is the same, and 1 if _version is newer</returns>
        /// <param name="_version">Version.</param>
        /// <param name="_target">Target.</param>
        public static int VersionCheck(string _version, string _target)
        {
            string[] _authorVersion = _version.Split('.');
            string[] _compareVersion = _target.Split('.');
            int _length = _compareVersion.Length > _authorVersion.Length ? _compareVersion.Length : _authorVersion.Length;
            for (int i = 0; i < _length; i++)
            {
                // Missing components count as 0, so "1.2" equals "1.2.0". Components compare as
                // numbers, so "1.10" is newer than "1.9". A non-numeric component makes int.Parse
                // throw.
                int _a = i < _authorVersion.Length ? int.Parse(_authorVersion[i]) : 0;
                int _b = i < _compareVersion.Length ? int.Parse(_compareVersion[i]) : 0;
                if (_a < _b)
                    return -1;
                else if (_a > _b)
                    return 1;
            }
            return 0;
        }

    }
}
