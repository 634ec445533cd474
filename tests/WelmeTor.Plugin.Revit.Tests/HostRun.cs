using System;
using System.Diagnostics;
using System.IO;

namespace WelmeTor.Plugin.Revit.Tests
{
    /// <summary>Runs examples/RevitHost as its user does, with the WelmeTor library in a folder of its own.</summary>
    public sealed class HostRun : IDisposable
    {
        /// <summary>
        /// One data folder per instance; Dispose removes it with everything the host wrote.
        /// </summary>
        public readonly string DataHome = Path.Combine(Path.GetTempPath(), "revithost-tests-" + Guid.NewGuid());

        public string Library => Path.Combine(DataHome, "com.welmetor.library");

        public string Run(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RevitHost.exe");
            // Each argument is quoted so that one with spaces stays one argument.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // The host's data, the library included, goes under DataHome rather than the user's
            // own data folder.
            info.EnvironmentVariables["XDG_DATA_HOME"] = DataHome;
            using (var process = Process.Start(info))
            {
                // Standard error is drained in the background while standard output is read;
                // reading one after the other can stall once the unread pipe fills.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                // A host still running after two minutes is killed.
                if (!process.WaitForExit(120000)) process.Kill();
                return output + error.Result;
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(DataHome)) Directory.Delete(DataHome, true);
        }
    }
}
