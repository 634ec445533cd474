// Stand-in for Battlehub's TransformExtensions: Stretch fills the parent rect.
using UnityEngine;

namespace Battlehub.Utils
{
    public static class TransformExtensions
    {
        public static void Stretch(this Transform transform)
        {
            if (!(transform is RectTransform rt)) return;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
        }
    }
}
