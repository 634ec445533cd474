// Stand-in for UnityEngine.QualitySettings: the quality values the project reads.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static float lodBias { get; set; } = 1f;
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
    }
}
