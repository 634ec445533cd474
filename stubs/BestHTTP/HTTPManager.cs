// Stand-in for BestHTTP's HTTPManager: the proxy every request goes through.
namespace BestHTTP
{
    public static class HTTPManager
    {
        public static HTTPProxy Proxy { get; set; }
    }
}
