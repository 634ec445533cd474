// Stand-in for Dissonance's VoicePlayerState: a player in the voice session and whether they speak (never, with no
// audio here).
namespace Dissonance
{
    public class VoicePlayerState
    {
        public string Name { get; }
        public bool IsSpeaking => false;
        internal VoicePlayerState(string name) { Name = name; }
    }
}
