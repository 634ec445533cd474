/*
 * Fans log, error and warning messages out to every registered ILogger through one static Logger.
 * LoggerWrapper adapts plain delegates into an ILogger, so callers can register either a logger
 * object or up to three actions.
 */
using System;
using System.Collections.Generic;

namespace WelmeTor.Common
{
    public class LoggerWrapper : ILogger
    {
        readonly Action<string> _log;
        readonly Action<string> _err;
        readonly Action<string> _warn;

        /// <summary>
        /// Any action may be null, which silently drops that level; by default only plain Log
        /// messages reach a wrapper.
        /// </summary>
        public LoggerWrapper(Action<string> log, Action<string> err = null, Action<string> warn = null)
        {
            _log = log;
            _err = err;
            _warn = warn;
        }
        
        public void Log(string val)
        {   
            _log?.Invoke(val);
        }

        public void LogError(string val)
        {
            _err?.Invoke(val);
        }

        public void LogWarning(string val)
        {
            _warn?.Invoke(val);
        }
    }
}

namespace WelmeTor.Common
{
    public class Logger
    {
        static Logger _instance;
        readonly List<ILogger> _loggers;

        private Logger()
        {
            _loggers = new List<ILogger>();
        }

        public static Logger GetInstance()
        {
            // Created on first use; every static method goes through this shared instance.
            return _instance ?? (_instance = new Logger());
        }
        
        public static void AddLogger(ILogger logger)
        {
            // There is no duplicate check, so a logger added twice receives each message twice.
            GetInstance()._loggers.Add(logger);
        }
        
        public static void AddLogger(System.Action<string> log, System.Action<string> err = null, System.Action<string> warn = null)
        {
            GetInstance()._loggers.Add(new LoggerWrapper(log, err, warn));
        }

        /// <summary>
        /// Loggers are called in registration order on the caller's thread; with none registered
        /// the message is dropped.
        /// </summary>
        public static void Log(string val)
        {
            foreach (var item in GetInstance()._loggers)
            {
                item.Log(val);
            }
        }
        
        public static void LogError(string val)
        {
            foreach (var item in GetInstance()._loggers)
            {
                item.LogError(val);
            }
        }
        
        public static void LogWarning(string val)
        {
            foreach (var item in GetInstance()._loggers)
            {
                item.LogWarning(val);
            }
        }
    }
}
