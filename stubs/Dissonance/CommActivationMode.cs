// Stand-in for Dissonance's CommActivationMode.
namespace Dissonance
{
    public enum CommActivationMode { None, VoiceActivation, PushToTalk, Open }
}
