using System;
using System.Reflection;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// What a layout sees of one log call.
    /// </summary>
    public sealed class LoggingEvent
    {
        /// <summary>
        /// Version of the running program (the entry assembly).
        /// </summary>
        public static string ServiceVersion { get; } = Assembly.GetEntryAssembly()?.GetName().Version?.ToString();

        public DateTime Timestamp { get; }

        public LogLevel Level { get; }

        public string LoggerName { get; }

        public string Message { get; }

        /// <summary>
        /// The exception text, or an empty string.
        /// </summary>
        public string Exception { get; }

        public ILogPropertyDictionary Properties { get; }

        internal LoggingEvent(log4net.Core.LoggingEvent loggingEvent)
        {
            Timestamp = loggingEvent.TimeStamp;
            Level = new LogLevel(loggingEvent.Level);
            LoggerName = loggingEvent.LoggerName;
            Message = loggingEvent.RenderedMessage;
            Exception = loggingEvent.GetExceptionString();
            var properties = new LogPropertyDictionary();
            foreach (var key in loggingEvent.Properties.GetKeys())
            {
                properties[key] = loggingEvent.Properties[key];
            }
            Properties = properties;
        }
    }
}
