using System;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// A named logger; every call becomes a <see cref="LoggingEvent"/> for the appenders configured through <see cref="LogManager"/>.
    /// </summary>
    public interface ILog
    {
        void Debug(object message);
        void Debug(object message, Exception exception);
        void Info(object message);
        void Info(object message, Exception exception);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void Error(object message);
        void Error(object message, Exception exception);
        void Fatal(object message);
        void Fatal(object message, Exception exception);

        /// <summary>
        /// Logs at any level, including the custom ones, with properties the layouts read from <see cref="LoggingEvent.Properties"/>.
        /// </summary>
        void Write(LogLevel level, object message, Exception exception, ILogPropertyDictionary properties);
    }
}
