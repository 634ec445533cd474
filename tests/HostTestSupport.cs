using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace WelmeTor.Integration.Tests
{
    // What the host plug-in tests share: a library folder of their own (the format library's LocalApplicationData),
    // the project an export adds to it, and the CLI run as the README runs it.
    public static class HostTestSupport
    {
        /// <summary>The tests' own home for the library (Mono reads XDG_DATA_HOME once, so one for the whole run).</summary>
        public static readonly string Home = CreateHome();

        private static string CreateHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "welmetor-host-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            return home;
        }

        /// <summary>The project folder that the export adds to the library.</summary>
        public static string NewProject(Action export)
        {
            var library = WelmeTor.Format.WelmeTor.LibraryDirectoryInfo;
            string[] before = library.Exists ? Directory.GetDirectories(library.FullName) : new string[0];
            export();
            return Directory.GetDirectories(library.FullName).Except(before).Single();
        }

        public static string Cli(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WelmeTor.Format.Cli.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + error.Result;
            }
        }
    }
}
