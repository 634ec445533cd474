// Stand-in hub server: the command that starts it.
using System;
using System.Threading;

namespace WelmeTor.HubServer
{
    static class Program
    {
        // HubServer.exe <port> [data folder] [user] [password]
        static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: HubServer.exe <port> [data folder] [user] [password]");
                return 2;
            }
            var server = new HubServer(port, args.Length > 1 ? args[1] : ".", args.Length > 2 ? args[2] : "demo", args.Length > 3 ? args[3] : "demo");
            server.Start();
            Console.WriteLine("Hub stand-in listening on " + server.BaseURL + " (data: " + server.DataPath + ")");
            new ManualResetEvent(false).WaitOne();
            return 0;
        }
    }
}
