// Stand-in for Dissonance's VoiceSettings: the voice settings asset (echo cancellation's suppression level).
namespace Dissonance.Config
{
    public class VoiceSettings
    {
        public static VoiceSettings Instance { get; } = new VoiceSettings();
        public AecSuppressionLevels AecSuppressionAmount { get; set; } = AecSuppressionLevels.Moderate;
    }
}
