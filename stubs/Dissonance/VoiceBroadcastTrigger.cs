// Stand-in for the app's Dissonance VoiceBroadcastTrigger: how the local player's voice is sent (push to talk or
// voice activation); the app pauses it while its user types (_isTexting).
using UnityEngine;

namespace Dissonance
{
    public class VoiceBroadcastTrigger : MonoBehaviour
    {
        public CommActivationMode Mode = CommActivationMode.VoiceActivation;
        public bool _isTexting;
    }
}
