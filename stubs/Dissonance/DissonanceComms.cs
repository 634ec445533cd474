// Stand-in for Dissonance's DissonanceComms: the local player (present while the component is enabled), the
// microphone chosen, mute and deafen, and the players of the voice session. No audio is captured: the local player
// speaks while its broadcast trigger transmits (push to talk held) and it is not muted. The voice session goes through
// the game's Mirror session, as Dissonance's Mirror integration carries it (MirrorVoiceStateMessage): each player
// sends its state when it changes and once a second, the server hands each state on to every client.
using System.Collections.Generic;
using System.Linq;
using Dissonance.Integrations.MirrorIgnorance;
using Mirror;
using UnityEngine;

namespace Dissonance
{
    public class DissonanceComms : MonoBehaviour
    {
        private readonly List<VoicePlayerState> m_Players = new List<VoicePlayerState>();
        private NetworkConnection m_Connection;
        private bool m_SentSpeaking;
        private float m_NextSend;
        public string LocalPlayerName { get; set; }
        public string MicrophoneName { get; set; }
        public bool IsMuted { get; set; }
        public bool IsDeafened { get; set; }

        public IReadOnlyList<VoicePlayerState> Players
        {
            get
            {
                Refresh();
                return m_Players;
            }
        }

        private void Awake()
        {
            NetworkClient.RegisterHandler<MirrorVoiceStateMessage>((conn, message) => Received(message));
            // on the host, the server hands each player's state on to every client
            NetworkServer.RegisterHandler<MirrorVoiceStateMessage>((conn, message) => NetworkServer.SendToAll(message));
        }

        private void Update()
        {
            Refresh();
            var local = m_Players.FirstOrDefault(p => p.IsLocal);
            if (local == null || !NetworkClient.isConnected) return;
            if (NetworkClient.connection != m_Connection)
            {
                m_Connection = NetworkClient.connection;
                m_NextSend = 0;
            }
            if (local.IsSpeaking == m_SentSpeaking && Time.realtimeSinceStartup < m_NextSend) return;
            Send(local.Name, true, local.IsSpeaking);
            m_SentSpeaking = local.IsSpeaking;
            m_NextSend = Time.realtimeSinceStartup + 1;
        }

        private void OnDisable()
        {
            if (NetworkClient.isConnected && !string.IsNullOrEmpty(LocalPlayerName)) Send(LocalPlayerName, false, false);
            m_Players.Clear();
            m_Connection = null;
        }

        // The local player while enabled, speaking while a trigger transmits and the microphone is not muted; the
        // remote players while the session lasts and their states keep coming.
        private void Refresh()
        {
            if (!enabled || string.IsNullOrEmpty(LocalPlayerName))
            {
                m_Players.Clear();
                return;
            }
            m_Players.RemoveAll(p => p.IsLocal ? p.Name != LocalPlayerName : !NetworkClient.isConnected || p.Name == LocalPlayerName || Time.realtimeSinceStartup > p.LastHeard + 5);
            var local = m_Players.FirstOrDefault(p => p.IsLocal);
            if (local == null) m_Players.Insert(0, local = new VoicePlayerState(LocalPlayerName, true));
            local.IsSpeaking = !IsMuted && GetComponents<VoiceBroadcastTrigger>().Any(t => t.enabled && t.IsTransmitting);
        }

        private void Send(string name, bool present, bool speaking)
            => NetworkClient.Send(new MirrorVoiceStateMessage { PlayerName = name, Present = present, Speaking = speaking });

        private void Received(MirrorVoiceStateMessage message)
        {
            if (!enabled || message.PlayerName == LocalPlayerName) return;
            var player = m_Players.FirstOrDefault(p => !p.IsLocal && p.Name == message.PlayerName);
            if (!message.Present)
            {
                m_Players.Remove(player);
                return;
            }
            if (player == null) m_Players.Add(player = new VoicePlayerState(message.PlayerName, false));
            player.IsSpeaking = message.Speaking;
            player.LastHeard = Time.realtimeSinceStartup;
        }
    }
}
