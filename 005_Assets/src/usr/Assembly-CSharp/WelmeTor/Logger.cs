/*
 * Writes debug-only text lines to a single log file. Start opens the writer once, and Dispose
 * closes it and clears it so a later Start can open another file. Between those two calls, the
 * string Write and ForceWrite append tab-indented lines. ForceSuppressLog mutes Write but not
 * ForceWrite, and every public method is marked Conditional on DEBUG.
 */
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace WelmeTor
{
    public static class Logger
    {
        private const bool IgnoreSuppressLog = false;
        public static int CurrentIndentation;
        public static bool ForceSuppressLog;
        private static StreamWriter _log;

        /// <summary>
        /// Because of the Conditional attribute, calls to this method, including the evaluation of
        /// their arguments, are compiled away wherever DEBUG is not defined.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Write(string text, int indentation = 0)
        {
            if (ForceSuppressLog)
            {
                return;
            }

            try
            {
                if (_log != null)
                {
                    // Negative indentation is clamped to zero, and an indentation of 3 prefixes
                    // the line with three tab characters.
                    if (indentation < 0)
                    {
                        indentation = 0;
                    }

                    _log.WriteLine(new string('\t', indentation) + text);
                }
            }
            catch
            {
                // ignored
            }
        }

        [Conditional("DEBUG")]
        public static void Start(string filePath, bool overwrite = false)
        {
            // A second Start while a writer is open is ignored, so the first file stays in use.
            if (_log == null)
            {
                // AutoFlush pushes each line out as soon as it is written.
                _log = new StreamWriter(filePath)
                {
                    AutoFlush = true
                };
            }
        }

        [Conditional("DEBUG")]
        public static void Dispose()
        {
            if (_log != null)
            {
                _log.Close();
                _log.Dispose();
                // Clearing the field makes later writes do nothing and lets Start open a new file.
                _log = null;
            }
        }

        /// <summary>
        /// Unlike Write, this ignores ForceSuppressLog and joins its arguments with no separator.
        /// </summary>
        [Conditional("DEBUG")]
        public static void ForceWrite(int indentation, params string[] arguments)
        {
            var message = string.Concat(arguments);

            try
            {
                if (_log != null)
                {
                    if (indentation < 0)
                    {
                        indentation = 0;
                    }

                    _log.WriteLine(new string('\t', indentation) + message);
                }
            }
            catch
            {
                // ignored
            }
        }

        [Conditional("DEBUG")]
        public static void Write(int indentation, params string[] arguments)
        {
            if (ForceSuppressLog)
            {
                return;
            }
            var message = string.Concat(arguments);
        }
    }
}
