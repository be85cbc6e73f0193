// Stand-in for MvvmCross (not served here): logging interfaces, their extension methods and a console log provider.
using System;

namespace MvvmCross.Logging
{
    public enum MvxLogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public interface IMvxLog
    {
        bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters);
    }

    public interface IMvxLogProvider
    {
        IMvxLog GetLogFor<T>();
        IMvxLog GetLogFor(string name);
    }

    public static class MvxLogExtensions
    {
        public static void Debug(this IMvxLog logger, string message)
        {
            logger.Log(MvxLogLevel.Debug, () => message);
        }

        public static void Error(this IMvxLog logger, Func<string> messageFunc)
        {
            logger.Log(MvxLogLevel.Error, messageFunc);
        }

        public static void Error(this IMvxLog logger, string message, params object[] args)
        {
            logger.Log(MvxLogLevel.Error, () => message, null, args);
        }

        public static void ErrorException(this IMvxLog logger, string message, Exception exception, params object[] args)
        {
            logger.Log(MvxLogLevel.Error, () => message, exception, args);
        }
    }
}

namespace MvvmCross.Logging.LogProviders
{
    /// <summary>
    /// Writes each entry to the error console, so standard output stays the program's own.
    /// </summary>
    public class ConsoleLogProvider : IMvxLogProvider
    {
        public IMvxLog GetLogFor<T>() => GetLogFor(typeof(T).Name);

        public IMvxLog GetLogFor(string name) => new ConsoleLog(name);

        private sealed class ConsoleLog : IMvxLog
        {
            private readonly string _name;

            public ConsoleLog(string name)
            {
                _name = name;
            }

            public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
            {
                // A null messageFunc is the LibLog-style check for whether a level is enabled;
                // this stub answers true for every level and filters nothing.
                if (messageFunc == null)
                {
                    return true;
                }
                var message = messageFunc();
                if (formatParameters != null && formatParameters.Length > 0)
                {
                    message = string.Format(message, formatParameters);
                }
                Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{logLevel}] {_name}: {message}{(exception == null ? "" : Environment.NewLine + exception)}");
                return true;
            }
        }
    }
}
