using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using WelmeTor.Common.Hub;
using Xunit;

namespace WelmeTor.Common.Tests
{
    /// <summary>One stand-in server for all tests, on a free port of 127.0.0.1, serving a data folder with a small SVF.</summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string User = "demo@example.test";
        public const string Password = "s3cret";

        public readonly HubServer.HubServer Server;
        public readonly string Root = Path.Combine(Path.GetTempPath(), "welmetor-tests-" + Guid.NewGuid().ToString("N"));
        public string DataPath => Path.Combine(Root, "data");
        public string BaseURL => Server.BaseURL;

        public ServerFixture()
        {
            Directory.CreateDirectory(DataPath);
            SvfMaker.Write(DataPath);
            // Binding port 0 makes the OS pick a free port; the listener is stopped before the
            // server is constructed so the server can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = new HubServer.HubServer(port, DataPath, User, Password);
            Server.Start();
            // HubClient.ServerURL is static, so every test in the "server" collection talks to
            // this one server.
            HubClient.ServerURL = Server.BaseURL;
        }

        /// <summary>A fresh folder for a client's persistent data.</summary>
        public string NewFolder(string name)
        {
            var path = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(path);
            return path;
        }

        public void Dispose()
        {
            Server.Dispose();
            // A failure to delete the temp folder is ignored so that it does not fail the test
            // run.
            try { Directory.Delete(Root, true); } catch { }
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
