// Stand-in for Dissonance's DissonanceComms: the local player (present while the component is enabled), the
// microphone chosen, mute and deafen. Without audio no player is speaking.
using System.Collections.Generic;
using UnityEngine;

namespace Dissonance
{
    public class DissonanceComms : MonoBehaviour
    {
        private readonly List<VoicePlayerState> m_Players = new List<VoicePlayerState>();
        public string LocalPlayerName { get; set; }
        public string MicrophoneName { get; set; }
        public bool IsMuted { get; set; }
        public bool IsDeafened { get; set; }

        public IReadOnlyList<VoicePlayerState> Players
        {
            get
            {
                m_Players.RemoveAll(p => p.Name != LocalPlayerName);
                if (enabled && !string.IsNullOrEmpty(LocalPlayerName) && m_Players.Count == 0) m_Players.Add(new VoicePlayerState(LocalPlayerName));
                if (!enabled) m_Players.Clear();
                return m_Players;
            }
        }
    }
}
