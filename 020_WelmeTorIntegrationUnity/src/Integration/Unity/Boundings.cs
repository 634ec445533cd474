/*
 * Computes a world-space center and an axis-aligned box for a GameObject hierarchy from its
 * MeshRenderers. GetBounds seeds the box at GetCenter's point and then grows it recursively over
 * the object and each of its descendants.
 */
using System.Linq;
using UnityEngine;

namespace WelmeTor.Integration.Unity
{
    public class Boundings
    {
        public static Vector3 GetCenter(GameObject go)
        {
            // Only direct children with a MeshRenderer somewhere beneath them count, inactive ones
            // included; when any exist, this object's own renderer is ignored.
            var kids = go.transform.Cast<Transform>().Where(t => t.GetComponentInChildren<MeshRenderer>(true) != null).ToList();
            if (kids.Count != 0)
            {
                return kids.Aggregate(Vector3.zero,
                           (current, go2) => current + GetCenter(go2.gameObject)) / kids.Count;
            }
            var mr = go.GetComponent<MeshRenderer>();
            return mr != null ? mr.bounds.center : Vector3.zero;
        }

        public static Bounds GetBounds(GameObject go)
        {
            // Starting from a zero-size box means the center point is always inside the result.
            var bounds = new Bounds(GetCenter(go), Vector3.zero);
            return GetBounds(go, bounds);
        }

        private static Bounds GetBounds(GameObject go, Bounds bounds)
        {
            if (go.transform.childCount == 0)
            {
                var mr = go.GetComponent<MeshRenderer>();
                if (mr == null) return bounds;
                bounds.Encapsulate(mr.bounds);
                return bounds;
            }
            var own = go.GetComponent<MeshRenderer>();
            if (own != null) bounds.Encapsulate(own.bounds);
            foreach (Transform child in go.transform)
            {
                bounds.Encapsulate(GetBounds(child.gameObject, bounds));
            }
            return bounds;
        }
    }
}
