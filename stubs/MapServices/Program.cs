// Map-services stand-in: the command that starts it.
using System;
using System.Threading;

namespace WelmeTor.MapServices
{
    static class Program
    {
        // MapServices.exe <port> [data folder]
        static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: MapServices.exe <port> [data folder]");
                return 2;
            }
            var server = new MapServer(port, args.Length > 1 ? args[1] : System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            server.Start();
            Console.WriteLine("Map services stand-in listening on " + server.BaseURL + " (" + server.Places.Count + " places)");
            new ManualResetEvent(false).WaitOne();
            return 0;
        }
    }
}
