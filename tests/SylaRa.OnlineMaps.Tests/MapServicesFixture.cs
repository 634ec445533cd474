using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using WelmeTor.MapServices;
using Object = UnityEngine.Object;

// The engine stand-in's scene and the map's statics are global: the tests run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The map-services stand-in on a free port of 127.0.0.1, with the place list of its data folder.</summary>
public sealed class MapServicesFixture : IDisposable
{
    public readonly MapServer Server;

    public MapServicesFixture()
    {
        // Port 0 lets the system pick a free port; the listener is stopped so the server can bind
        // that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // The walk goes up to the folder holding WelmeTor.sln; with none above, GetDirectoryName
        // gives null at the root and Path.Combine throws.
        var root = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "WelmeTor.sln"))) root = Path.GetDirectoryName(root);
        Server = new MapServer(port, Path.Combine(root, "stubs", "MapServices", "data"));
        Server.Start();
    }

    public string Url => Server.BaseURL;

    /// <summary>Runs the player's OnlineMaps part against the server and returns what it printed.</summary>
    public string RunPart(params string[] args)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            // The caller's arguments come after the fixed ones; --frames caps the run at 6000
            // frames.
            var exit = UnityPlayer.Program.Main(new[] { "--part=OnlineMaps", "--services=" + Url, "--frames=6000" }.Concat(args).ToArray());
            // The exception carries the part's output so a failed run shows what it printed.
            if (exit != 0) throw new InvalidOperationException("The part did not finish:\n" + output);
        }
        finally
        {
            Console.SetOut(console);
            // Includes inactive objects, so the next run starts with an empty scene.
            foreach (var root in Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null)) Object.DestroyImmediate(root.gameObject);
        }
        return output.ToString();
    }

    public void Dispose() => Server.Stop();
}
