// Stand-in for MvvmCross 7 logging (not served): IMvxLog, IMvxLogProvider, MvxLogLevel, MvxLogProviderType and the
// MvxLogExtensions the app calls, written through Serilog's static Log.Logger (read at each write, so a logger that the app
// builds or rebuilds later is the one used).
using System;
using System.Globalization;
using Serilog.Events;

namespace MvvmCross.Logging
{
    /// <summary>
    /// Sends log calls to Serilog. Each named log reads Serilog's global Log.Logger at every write
    /// and maps the level (Trace to Verbose, Info to Information, Warn to Warning). If that level
    /// is enabled, it formats the message with invariant culture and writes it with the log's name
    /// as the source context. A format string that fails keeps the raw text with the arguments
    /// appended. The null provider's logs report every level as disabled.
    /// </summary>
    public enum MvxLogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public enum MvxLogProviderType
    {
        None,
        Serilog
    }

    public interface IMvxLog
    {
        bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters);
        bool IsLogLevelEnabled(MvxLogLevel logLevel);
    }

    public interface IMvxLogProvider
    {
        IMvxLog GetLogFor(Type type);
        IMvxLog GetLogFor<T>();
        IMvxLog GetLogFor(string name);
    }

    /// <summary>The global log that MvxSetup registers (IoC IMvxLog).</summary>
    public static class MvxLog
    {
        public static IMvxLog Instance { get; set; }
    }

    public class SerilogMvxLogProvider : IMvxLogProvider
    {
        public IMvxLog GetLogFor(Type type) => new SerilogMvxLog(type.FullName);
        public IMvxLog GetLogFor<T>() => GetLogFor(typeof(T));
        public IMvxLog GetLogFor(string name) => new SerilogMvxLog(name);
    }

    public class SerilogMvxLog : IMvxLog
    {
        readonly string _name;

        public SerilogMvxLog(string name) { _name = name; }

        static LogEventLevel ToSerilog(MvxLogLevel level)
        {
            switch (level)
            {
                case MvxLogLevel.Trace: return LogEventLevel.Verbose;
                case MvxLogLevel.Debug: return LogEventLevel.Debug;
                case MvxLogLevel.Info: return LogEventLevel.Information;
                case MvxLogLevel.Warn: return LogEventLevel.Warning;
                case MvxLogLevel.Error: return LogEventLevel.Error;
                default: return LogEventLevel.Fatal;
            }
        }

        public bool IsLogLevelEnabled(MvxLogLevel logLevel) => Serilog.Log.Logger.IsEnabled(ToSerilog(logLevel));

        public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
        {
            if (messageFunc == null)
                return IsLogLevelEnabled(logLevel);
            var level = ToSerilog(logLevel);
            var logger = Serilog.Log.Logger;
            if (!logger.IsEnabled(level))
                return false;
            var message = messageFunc() ?? "";
            if (formatParameters != null && formatParameters.Length > 0)
            {
                try { message = string.Format(CultureInfo.InvariantCulture, message, formatParameters); }
                catch (FormatException) { message += " " + string.Join(", ", formatParameters); }
            }
            logger.ForContext(Serilog.Core.Constants.SourceContextPropertyName, _name).Write(level, exception, "{MvxMessage:l}", message);
            return true;
        }
    }

    public class NullMvxLogProvider : IMvxLogProvider
    {
        sealed class NullLog : IMvxLog
        {
            public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters) => false;
            public bool IsLogLevelEnabled(MvxLogLevel logLevel) => false;
        }

        public IMvxLog GetLogFor(Type type) => new NullLog();
        public IMvxLog GetLogFor<T>() => new NullLog();
        public IMvxLog GetLogFor(string name) => new NullLog();
    }

    public static class MvxLogExtensions
    {
        /// <summary>
        /// A null logger is skipped here, but the library's extensions throw ArgumentNullException
        /// for it.
        /// </summary>
        static void Write(IMvxLog logger, MvxLogLevel level, string message, Exception exception, object[] args)
            => logger?.Log(level, () => message, exception, args);

        public static void Trace(this IMvxLog logger, string message) => Write(logger, MvxLogLevel.Trace, message, null, null);
        public static void Trace(this IMvxLog logger, string message, params object[] args) => Write(logger, MvxLogLevel.Trace, message, null, args);
        public static void Debug(this IMvxLog logger, string message) => Write(logger, MvxLogLevel.Debug, message, null, null);
        public static void Debug(this IMvxLog logger, string message, params object[] args) => Write(logger, MvxLogLevel.Debug, message, null, args);
        public static void Info(this IMvxLog logger, string message) => Write(logger, MvxLogLevel.Info, message, null, null);
        public static void Info(this IMvxLog logger, string message, params object[] args) => Write(logger, MvxLogLevel.Info, message, null, args);
        public static void Warn(this IMvxLog logger, string message) => Write(logger, MvxLogLevel.Warn, message, null, null);
        public static void Warn(this IMvxLog logger, string message, params object[] args) => Write(logger, MvxLogLevel.Warn, message, null, args);
        public static void Error(this IMvxLog logger, string message) => Write(logger, MvxLogLevel.Error, message, null, null);
        public static void Error(this IMvxLog logger, string message, params object[] args) => Write(logger, MvxLogLevel.Error, message, null, args);
        public static void Error(this IMvxLog logger, Func<string> messageFunc) => logger?.Log(MvxLogLevel.Error, messageFunc);
        public static void Error(this IMvxLog logger, Exception exception, string message, params object[] args) => Write(logger, MvxLogLevel.Error, message, exception, args);
        public static void ErrorException(this IMvxLog logger, string message, Exception exception, params object[] formatParams) => Write(logger, MvxLogLevel.Error, message, exception, formatParams);
        public static void Fatal(this IMvxLog logger, string message) => Write(logger, MvxLogLevel.Fatal, message, null, null);
    }
}
