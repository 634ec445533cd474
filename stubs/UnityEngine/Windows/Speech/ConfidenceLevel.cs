// Stand-in for UnityEngine.Windows.Speech.ConfidenceLevel.
namespace UnityEngine.Windows.Speech
{
    public enum ConfidenceLevel { High, Medium, Low, Rejected }
}
