// Stand-in for the answer of WelmeTor's licence activation server.
namespace WelmeTor.Activation
{
    public class ActivationAnswer
    {
        public ActivationAnswer(bool activated, string message)
        {
            Activated = activated;
            Message = message;
        }

        public bool Activated { get; }

        public string Message { get; }
    }
}
