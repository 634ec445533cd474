/*
 * Command-line entry point that parses DownloadOptions, registers a file-and-console logger and
 * returns the options' Consume result as the exit code. LocalLogger hands each message to a queue
 * drained by one background thread, so logging calls do not wait on console or file writes.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CommandLine;
using WelmeTor.Common.Options;

namespace WelmeTor.Common
{
    class Program
    {
        //Get user AppData folder
        public static string AppDataPath
        {
            get
            {
                // Roaming AppData's parent is the user's AppData folder, which also holds
                // LocalLow; DoNotVerify returns the path even if the folder is absent.
                DirectoryInfo appData = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify));

                return appData.Parent.FullName;
            }
        }

        //Gets folder to store WelmeTor logs for error reporting
        public static string WelmeTorErrorFolderLocation
        {
            get
            {
                return Path.Combine(AppDataPath, "LocalLow", "WelmeTor");
            }
        }
        
        static async Task<int> Main(string[] args)
        {
            // Invariant culture keeps number and date formatting the same whatever the machine's
            // locale.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            
            //  Main parser
            var mainResult = Parser.Default.ParseArguments<DownloadOptions>(args);
            // Value stays null when parsing fails or only help or version output was requested,
            // giving exit code 1.
            if (mainResult.Value == null)
                return 1;

            // The logger is added only after parsing succeeds, so parser messages never reach the
            // log file.
            Logger.AddLogger(new LocalLogger(Path.Combine(WelmeTorErrorFolderLocation,"bim360_download_log.txt")));
            return await mainResult.Value.Consume();
        }

        public class LocalLogger : ILogger
        {
            public StreamWriter _logWriter;
            public BlockingCollection<string> _queue = new BlockingCollection<string>();

            public LocalLogger(string path)
            {
                FileInfo fileInfo = new FileInfo(path);
                if (!fileInfo.Directory.Exists)
                    fileInfo.Directory.Create();

                // The log file is recreated on each run, and AutoFlush pushes each line out as
                // soon as it is written.
                _logWriter = new StreamWriter(fileInfo.FullName) { AutoFlush = true };
                new Thread(() =>
                {
                    while (true)
                    {
                        // Take blocks until a message arrives, so the thread waits idly and writes
                        // messages in the order they were queued.
                        string log = _queue.Take();
                        Console.WriteLine(log);
                        if(_logWriter != null)
                            _logWriter.WriteLine(log);
                    }
                    
                }) { IsBackground = true}.Start();
            }
            
            public void Log(string val)
            {
                _queue.Add(val);
            }

            public void LogError(string val)
            {
                string error = "Error: " + val;
                _queue.Add(error);
            }

            public void LogWarning(string val)
            {
                string warning = "Warning: " + val;
                _queue.Add(warning);
            }
        }
    }
}
