// Stand-in for UnityEngine.Windows.Speech.SpeechSystemStatus.
namespace UnityEngine.Windows.Speech
{
    public enum SpeechSystemStatus { Stopped, Running, Failed }
}
