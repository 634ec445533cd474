// Stand-in for the app's Dissonance VoiceBroadcastTrigger: how the local player's voice is sent (push to talk or
// voice activation); the app pauses it while its user types (_isTexting). Push to talk transmits while the scene's
// talk input is held (the M key that the app's chat page names). Voice activation needs a voice that the microphone
// hears: with no audio here it never transmits.
using UnityEngine;

namespace Dissonance
{
    public class VoiceBroadcastTrigger : MonoBehaviour
    {
        public CommActivationMode Mode = CommActivationMode.VoiceActivation;
        public bool _isTexting;
        public KeyCode InputKey = KeyCode.M;

        public bool IsTransmitting => !_isTexting && Mode == CommActivationMode.PushToTalk && Input.GetKey(InputKey);
    }
}
