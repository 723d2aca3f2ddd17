// Stand-in for the outside Core.Framework.Extension assembly: loggers that write one line per
// entry to standard error.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Core.Framework.Extension.Application.Instrumentation.Log
{
    public interface ILogger
    {
        void Trace(string message, params object[] args);
        void Debug(string message, params object[] args);
        void Info(string message, params object[] args);
        void InfoException(Exception exception, string message);
        void Warn(string message, params object[] args);
        void Warn(Exception exception, string message);
        void Error(string message, params object[] args);
        void Error(Exception exception, string message);
        void DevError(string message);
    }

    /// <summary>
    /// Names the loggers of one connection. Loggers keep the version current when they were made,
    /// so a new version tells one connection attempt from the next.
    /// </summary>
    public sealed class LoggerFactory
    {
        private static readonly ConcurrentDictionary<string, LoggerFactory> _factories =
            new ConcurrentDictionary<string, LoggerFactory>();

        private readonly string _name;
        private int _version;

        private LoggerFactory(string name)
        {
            _name = name;
        }

        public static ILogger GetClassLogger(string className)
        {
            return new Logger(className);
        }

        public static LoggerFactory GetLoggerFactory(string name)
        {
            return _factories.GetOrAdd(name, n => new LoggerFactory(n));
        }

        public ILogger GetLogger<T>()
        {
            return new Logger($"{_name}#{_version}.{typeof(T).Name}");
        }

        public ILogger GetRootLogger()
        {
            return new Logger($"{_name}#{_version}");
        }

        public ILogger GetNullLogger()
        {
            return new Logger(null);
        }

        public void IncrementVersion()
        {
            Interlocked.Increment(ref _version);
        }

        private sealed class Logger : ILogger
        {
            private readonly string _name;

            public Logger(string name)
            {
                _name = name;
            }

            public void Trace(string message, params object[] args) => Write("TRACE", null, message, args);
            public void Debug(string message, params object[] args) => Write("DEBUG", null, message, args);
            public void Info(string message, params object[] args) => Write("INFO", null, message, args);
            public void InfoException(Exception exception, string message) => Write("INFO", exception, message);
            public void Warn(string message, params object[] args) => Write("WARN", null, message, args);
            public void Warn(Exception exception, string message) => Write("WARN", exception, message);
            public void Error(string message, params object[] args) => Write("ERROR", null, message, args);
            public void Error(Exception exception, string message) => Write("ERROR", exception, message);
            public void DevError(string message) => Write("DEVERROR", null, message);

            private void Write(string level, Exception exception, string message, params object[] args)
            {
                if (_name == null)
                    return;

                var text = args.Length == 0 ? message : string.Format(message, args);
                var line = $"{DateTime.Now:HH:mm:ss.fff} {level} [{_name}] {text}";
                Console.Error.WriteLine(exception == null ? line : line + Environment.NewLine + exception);
            }
        }
    }
}
