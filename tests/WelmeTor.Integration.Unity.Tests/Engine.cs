using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in keeps one scene for the whole process: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What the tests share: a fresh scene, the programs run as their users run them, the house project.</summary>
public static class Engine
{
    /// <summary>
    /// The house is converted once per process, on first use of HouseProject. The GUID gives each
    /// process its own temp folder.
    /// </summary>
    private static readonly Lazy<string> House = new Lazy<string>(() =>
    {
        var dir = Path.Combine(Path.GetTempPath(), "welmetor-house-" + Guid.NewGuid().ToString("N"));
        Assert.Equal(0, Run("WelmeTor.Format.Cli.exe", "convert \"" + Path.Combine(Output, "Model", "house.obj") + "\" -o \"" + dir + "\" -s 1", out _));
        Assert.Equal(0, Run("WelmeTor.Format.Cli.exe", "optimize \"" + dir + "\"", out _));
        return dir;
    });

    public static string Output => AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>Model/house.obj (walls and a roof, in the layers Walls and Roof) converted and optimized by the CLI.</summary>
    public static string HouseProject => House.Value;

    public static void NewScene()
    {
        SceneManager.LoadScene("Test");
        PlayerLoop.Initialize();
    }

    public static int Run(string program, string arguments, out string output)
    {
        var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Output, program) + "\" " + arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Output
        };
        using (var process = Process.Start(start))
        {
            // Both streams are drained asynchronously before WaitForExit, so neither pipe can fill
            // and block the child.
            var stdout = process.StandardOutput.ReadToEndAsync();
            var stderr = process.StandardError.ReadToEndAsync();
            process.WaitForExit();
            // The output is all of stdout followed by all of stderr, not interleaved.
            output = stdout.Result + stderr.Result;
            return process.ExitCode;
        }
    }
}
