using System.Linq;
using UnityEngine;

namespace WelmeTor.Integration.Unity
{
    public class Boundings
    {
        public static Vector3 GetCenter(GameObject go)
        {
            if (go.transform.childCount != 0)
            {
                return go.transform.Cast<Transform>().Aggregate(Vector3.zero,
                           (current, go2) => current + GetCenter(go2.gameObject)) / go.transform.childCount;
            }
            var mr = go.GetComponent<MeshRenderer>();
            return mr != null ? mr.bounds.center : Vector3.zero;
        }

        public static Bounds GetBounds(GameObject go)
        {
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
            foreach (Transform child in go.transform)
            {
                bounds.Encapsulate(GetBounds(child.gameObject, bounds));
            }
            return bounds;
        }
    }
}
