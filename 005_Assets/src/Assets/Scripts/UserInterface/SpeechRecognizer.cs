/*
 * Creates one shared dictation recognizer when the object wakes and disposes it when the object is
 * destroyed; if construction throws, the error is logged and the field stays unset.
 */
using System;
using UnityEngine;
using UnityEngine.Windows.Speech;

namespace WelmeTor.Viewer
{
    public class SpeechRecognizer : MonoBehaviour
    {
        public static DictationRecognizer Recognizer;

        private void Awake()
        {
            try
            {
                Recognizer = new DictationRecognizer();
            }
            catch (Exception e)
            {
                Debug.Log("[SpeechRecognizer] Dictation Recognizer doesn't work. " + e);
            }
        }

        private void OnDestroy()
        {
            Recognizer?.Dispose();
        }
    }
}
