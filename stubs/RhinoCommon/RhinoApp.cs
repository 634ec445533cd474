// Stand-in for Rhino.RhinoApp, Rhino.ApplicationSettings and Rhino.UI.Dialogs of RhinoCommon: the running Rhino.
// The host example loads a plug-in assembly (its PlugIn and its commands) and runs commands by name, as typing a
// command name does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Rhino.Commands;
using Rhino.PlugIns;

namespace Rhino
{
    public static class RhinoApp
    {
        private static readonly StringBuilder history = new StringBuilder();
        private static readonly Dictionary<string, Command> commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

        public static Version Version { get; } = new Version(7, 4, 21078, 1001);

        /// <summary>The command line: what is written shows on the console and in the command history.</summary>
        public static TextWriter CommandLineOut { get; } = new HistoryWriter();

        public static string CommandHistoryWindowText => history.ToString();

        /// <summary>Rhino loading a .rhp: creates its PlugIn and registers its commands.</summary>
        public static PlugIn LoadPlugIn(Assembly assembly)
        {
            PlugIn plugIn = null;
            foreach (Type type in assembly.GetTypes().Where(t => !t.IsAbstract))
            {
                if (typeof(PlugIn).IsAssignableFrom(type)) plugIn = (PlugIn)Activator.CreateInstance(type);
            }
            foreach (Type type in assembly.GetTypes().Where(t => !t.IsAbstract && typeof(Command).IsAssignableFrom(t)))
            {
                var command = (Command)Activator.CreateInstance(type);
                commands[command.EnglishName] = command;
                CommandLineOut.WriteLine("Command registered: " + command.EnglishName);
            }
            return plugIn;
        }

        public static IEnumerable<string> CommandNames => commands.Keys;

        /// <summary>Runs a command on the active document, as typing its name does.</summary>
        public static Result RunCommand(string englishName, RunMode mode = RunMode.Interactive)
        {
            CommandLineOut.WriteLine("Command: " + englishName);
            return commands[englishName].Run(RhinoDoc.ActiveDoc, mode);
        }

        private class HistoryWriter : TextWriter
        {
            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char value)
            {
                history.Append(value);
                Console.Write(value);
            }
        }
    }

    public static class ApplicationSettings
    {
        public static class FileSettings
        {
            public static string WorkingFolder { get; set; }
        }
    }
}

namespace Rhino.UI
{
    public static class Dialogs
    {
        /// <summary>Rhino's message box; here its text goes to the command line.</summary>
        public static void ShowMessage(string message, string title)
        {
            RhinoApp.CommandLineOut.WriteLine("[" + title + "] " + message);
        }
    }
}
