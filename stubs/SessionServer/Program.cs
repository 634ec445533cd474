// Stand-in session UGC server: the command that starts it.
using System;
using System.Threading;

namespace WelmeTor.SessionServer
{
    static class Program
    {
        // SessionServer.exe [address] [port]: the app reaches it on its session's server address, port 9524
        static int Main(string[] args)
        {
            var server = new SessionServer(args.Length > 0 ? args[0] : "127.0.0.1", args.Length > 1 ? int.Parse(args[1]) : 9524);
            server.Start();
            Console.WriteLine("Session UGC stand-in listening on " + server.BaseURL);
            new ManualResetEvent(false).WaitOne();
            return 0;
        }
    }
}
