// Stand-in for UnityEngine.Windows.Speech.DictationCompletionCause.
namespace UnityEngine.Windows.Speech
{
    public enum DictationCompletionCause { Complete, AudioQualityFailure, Canceled, TimeoutExceeded, PauseLimitExceeded, NetworkFailure, MicrophoneUnavailable, UnknownError }
}
