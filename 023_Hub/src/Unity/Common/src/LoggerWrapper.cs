/*
 * Adapts up to three string callbacks to ILogger, one per severity. A callback left null turns
 * that severity into a no-op, since each call invokes it null-conditionally.
 */
using System;

namespace WelmeTor.Common
{
	public class LoggerWrapper : ILogger
	{
		private readonly Action<string> _log;
		private readonly Action<string> _err;
		private readonly Action<string> _warn;

		public LoggerWrapper(Action<string> log, Action<string> err = null, Action<string> warn = null)
		{
			this._log = log;
			this._err = err;
			this._warn = warn;
		}

		public void Log(string val)
		{
			this._log?.Invoke(val);
		}

		public void LogError(string val)
		{
			this._err?.Invoke(val);
		}

		public void LogWarning(string val)
		{
			this._warn?.Invoke(val);
		}
	}
}
