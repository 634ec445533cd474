// Stand-in for UnityEngine.Windows.Speech.DictationRecognizer: Windows' speech recognizer is not present here.
// Start says so through DictationError and the recognizer stays Failed; no text is ever recognized.
using System;

namespace UnityEngine.Windows.Speech
{
    public sealed class DictationRecognizer : IDisposable
    {
        public delegate void DictationResultDelegate(string text, ConfidenceLevel confidence);
        public delegate void DictationHypothesisDelegate(string text);
        public delegate void DictationCompletedDelegate(DictationCompletionCause cause);
        public delegate void DictationErrorHandler(string error, int hresult);

        public event DictationResultDelegate DictationResult;
        public event DictationHypothesisDelegate DictationHypothesis;
        public event DictationCompletedDelegate DictationComplete;
        public event DictationErrorHandler DictationError;

        public SpeechSystemStatus Status { get; private set; } = SpeechSystemStatus.Stopped;

        public void Start()
        {
            Status = SpeechSystemStatus.Failed;
            const string message = "no speech recognizer is present (Windows speech recognition is not available here)";
            Debug.LogWarning("[DictationRecognizer] " + message);
            DictationError?.Invoke(message, unchecked((int)0x80004005));
        }

        public void Stop() { if (Status == SpeechSystemStatus.Running) Status = SpeechSystemStatus.Stopped; }

        public void Dispose() => Status = SpeechSystemStatus.Stopped;
    }
}
