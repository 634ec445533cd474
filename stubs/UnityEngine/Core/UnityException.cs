// Stand-in for UnityEngine.UnityException: an error of the engine's API.
namespace UnityEngine
{
    public class UnityException : System.Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
