using UnityEngine;

namespace WelmeTor.UnityApp
{
    public static class MathExtension
    {
        // Whether two values differ by less than the tolerance.
        public static bool AlmostEquals(this float a, float b, float tolerance) => Mathf.Abs(a - b) < tolerance;
    }
}
