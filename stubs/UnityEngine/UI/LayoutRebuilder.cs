// Stand-in for UnityEngine.UI.LayoutRebuilder: layouts are not computed here (nothing is drawn); rebuilds are counted.
namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static int rebuildCount { get; private set; }
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) => rebuildCount++;
        public static void MarkLayoutForRebuild(RectTransform rect) => rebuildCount++;
    }
}
