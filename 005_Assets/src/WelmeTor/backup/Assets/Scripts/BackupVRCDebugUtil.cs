/*
 * Draws all twelve edges of an axis-aligned box with Debug.DrawLine, each edge staying visible for
 * the given time.
 */
using UnityEngine;

namespace WelmeTor.UnityApp
{
    public class VRCDebugUtil : MonoBehaviour
    {
        public static void DebugDrawBoundingBox(Bounds bounds, Color color, float time)
        {
            // min, p0, p2 and p1 are the four corners of the bottom face at min.y, joined as a
            // loop.
            var p0 = new Vector3(bounds.min.x, bounds.min.y, bounds.max.z);
            var p1 = new Vector3(bounds.max.x, bounds.min.y, bounds.min.z);
            var p2 = new Vector3(bounds.max.x, bounds.min.y, bounds.max.z);
            Debug.DrawLine(bounds.min, p0, color, time);
            Debug.DrawLine(bounds.min, p1, color, time);
            Debug.DrawLine(p2, p0, color, time);
            Debug.DrawLine(p2, p1, color, time);
            // max, p3, p5 and p4 are the four corners of the top face at max.y.
            var p3 = new Vector3(bounds.min.x, bounds.max.y, bounds.max.z);
            var p4 = new Vector3(bounds.max.x, bounds.max.y, bounds.min.z);
            var p5 = new Vector3(bounds.min.x, bounds.max.y, bounds.min.z);
            Debug.DrawLine(bounds.max, p3, color, time);
            Debug.DrawLine(bounds.max, p4, color, time);
            Debug.DrawLine(p5, p3, color, time);
            Debug.DrawLine(p5, p4, color, time);
            // These last four lines are the vertical edges, each joining a bottom corner to the
            // top corner directly above it.
            Debug.DrawLine(bounds.max, p2, color, time);
            Debug.DrawLine(bounds.min, p5, color, time);
            Debug.DrawLine(p3, p0, color, time);
            Debug.DrawLine(p4, p1, color, time);
        }
    }
    
   
}
