using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in keeps one scene for the whole process: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What the tests share: a fresh scene, the sample Bridge folder, the player run as its user runs it.</summary>
public static class Engine
{
    /// <summary>
    /// The folder the test assembly runs from, which also holds the sample and UnityPlayer.exe.
    /// </summary>
    public static string Output => Path.GetDirectoryName(typeof(Engine).Assembly.Location);

    public static string BridgeSample => Path.Combine(Output, "BridgeSample");

    public static void NewScene()
    {
        // Each test starts from the Test scene and a freshly initialised player loop.
        SceneManager.LoadScene("Test");
        PlayerLoop.Initialize();
    }

    public static string RunPlayer(string arguments, out int exitCode)
    {
        // Arguments go in as given, so callers quote paths themselves.
        var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Output, "UnityPlayer.exe") + "\" " + arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Output
        };
        using (var process = Process.Start(start))
        {
            // Both streams are drained in the background before waiting, so a full pipe cannot
            // block the player; the wait has no timeout.
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEndAsync();
            process.WaitForExit();
            exitCode = process.ExitCode;
            return output.Result + error.Result;
        }
    }
}
