// Stand-in for Dissonance's VoicePlayerState: a player in the voice session and whether they speak (the local
// player's broadcast, a remote player's state as the session carries it; no audio).
namespace Dissonance
{
    public class VoicePlayerState
    {
        public string Name { get; }
        public bool IsLocal { get; }
        public bool IsSpeaking { get; internal set; }
        internal float LastHeard;
        internal VoicePlayerState(string name, bool isLocal) { Name = name; IsLocal = isLocal; }
    }
}
