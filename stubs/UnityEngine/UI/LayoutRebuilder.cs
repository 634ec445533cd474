// Stand-in for UnityEngine.UI.LayoutRebuilder: lays out a rect's layout groups at once (the groups lay out on their own here).
namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }

        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
