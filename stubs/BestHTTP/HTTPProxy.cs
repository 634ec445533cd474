// Stand-in for BestHTTP's HTTPProxy: the proxy's address.
using System;

namespace BestHTTP
{
    public class HTTPProxy
    {
        public Uri Address { get; }
        public HTTPProxy(Uri address) { Address = address; }
    }
}
