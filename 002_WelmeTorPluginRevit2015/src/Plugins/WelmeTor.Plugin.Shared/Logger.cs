/*
 * Keeps a text log that exists only in DEBUG builds, because every public method carries
 * Conditional("DEBUG") and calls to them are removed elsewhere. Start opens the file once, Write
 * and ForceWrite append tab-indented lines, and Dispose closes it so that a later Start can open a
 * new one.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace WelmeTor
{
  public static class Logger
  {
    const bool IgnoreSuppressLog = false;

    public static int CurrentIndentation = 0;
    public static bool ForceSuppressLog = false;

    [Conditional("DEBUG")]
    public static void Write(string text, int indentation = 0)
    {
      // ForceSuppressLog silences this Write but not ForceWrite.
      if (ForceSuppressLog) return;

      try
      {
        if (_log != null)
        {
          if (indentation < 0)
            indentation = 0;
          // Negative indentation is clamped to zero. An indentation of 2 prefixes two tab
          // characters.
          _log.WriteLine(new string('\t', indentation) + text);
        }
      }
      catch { }
    }

    static StreamWriter _log;

    [Conditional("DEBUG")]
    public static void Start(string filePath, bool overwrite = false)
    {
      // Calls made while a log is open are ignored. StreamWriter(path) replaces an existing file,
      // and AutoFlush puts each line on disk at once.
      if (_log == null)
        _log = new StreamWriter(filePath) { AutoFlush = true };
    }

    [Conditional("DEBUG")]
    public static void Dispose()
    {
      if (_log != null)
      {
        _log.Close();
        _log.Dispose();
        _log = null;
      }
    }

    [Conditional("DEBUG")]
    public static void ForceWrite(int indentation, params string[] arguments)
    {
      string text = string.Concat(arguments);
      try
      {
        if (_log != null)
        {
          if (indentation < 0)
            indentation = 0;
          _log.WriteLine(new string('\t', indentation) + text);
        }
      }
      catch { }
    }

    [Conditional("DEBUG")]
    public static void Write(int indentation, params string[] arguments)
    {
      if (ForceSuppressLog) return;
      string text = string.Concat(arguments);
    }
  }
}
