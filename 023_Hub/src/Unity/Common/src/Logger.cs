/*
 * Process-wide logging fan-out: a lazily created singleton holds a list of ILogger sinks. Each
 * static Log, LogError or LogWarning call forwards the message to every registered sink in
 * registration order. With no sinks added, messages go nowhere. Plain delegates can be registered
 * and are wrapped in a LoggerWrapper.
 */
using System;
using System.Collections.Generic;

namespace WelmeTor.Common
{
    public class Logger
    {
        private static Logger _instance = null;

        private readonly List<ILogger> _loggers;

        private Logger()
        {
	        this._loggers = new List<ILogger>();
        }

        public static Logger GetInstance()
        {
            return _instance ?? (_instance = new Logger());
        }

        public static void AddLogger(ILogger logger)
        {
            // Sinks are never removed and duplicates are kept, so a logger added twice receives
            // each message twice.
            GetInstance()._loggers.Add(logger);
        }

        public static void AddLogger(Action<string> log, Action<string> err = null, Action<string> warn = null)
        {
	        GetInstance()._loggers.Add(new LoggerWrapper(log, err, warn));
        }

        public static void Log(string val)
        {
	        foreach (ILogger logger in GetInstance()._loggers)
	        {
				logger.Log(val);
	        }
        }

        public static void LogError(string val)
        {
	        foreach (ILogger logger in GetInstance()._loggers)
	        {
		        logger.LogError(val);
            }
        }

        public static void LogWarning(string val)
        {
	        foreach (ILogger logger in GetInstance()._loggers)
	        {
		        logger.LogWarning(val);
            }
        }
    }
}
