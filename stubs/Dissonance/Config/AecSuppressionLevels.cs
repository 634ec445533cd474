// Stand-in for Dissonance's AecSuppressionLevels.
namespace Dissonance.Config
{
    public enum AecSuppressionLevels { Disabled = -1, Low = 0, Moderate = 1, High = 2 }
}
