// Stand-in for OSA's frame8 extensions: the component found at a path under a transform ("" is the transform).
using UnityEngine;

namespace frame8.Logic.Misc.Other.Extensions
{
    public static class TransformExtensions
    {
        public static T GetComponentAtPath<T>(this Transform transform, string path, out T component) where T : Component
        {
            var target = string.IsNullOrEmpty(path) ? transform : transform.Find(path);
            component = target == null ? null : target.GetComponent<T>();
            return component;
        }
    }
}
