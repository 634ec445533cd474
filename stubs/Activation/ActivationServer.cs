// Stand-in for WelmeTor's licence activation server, which can't be had here. It always refuses: no key, setting or
// date makes it answer "activated".
namespace WelmeTor.Activation
{
    public static class ActivationServer
    {
        public static ActivationAnswer Verify(string product, string machine)
        {
            return new ActivationAnswer(false, "the activation server refused " + product + " on " + machine + " (no licence is activated for this machine).");
        }
    }
}
