using System;
using System.Diagnostics;
using System.IO;

namespace WelmeTor.Integration.Tests
{
    // What the host plug-in tests share: a library folder of their own (the format library's LocalApplicationData),
    // and the CLI run as the README runs it.
    public static class HostTestSupport
    {
        public static string NewHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "welmetor-host-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            return home;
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
