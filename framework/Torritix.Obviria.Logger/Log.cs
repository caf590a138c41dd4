using System;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// <see cref="ILog"/> over a log4net logger.
    /// </summary>
    public sealed class Log : ILog
    {
        private readonly log4net.Core.ILogger _Logger;

        internal Log(log4net.Core.ILogger logger)
        {
            _Logger = logger;
        }

        public void Debug(object message) => Debug(message, null);
        public void Debug(object message, Exception exception) => Write(LogLevel.Debug, message, exception, null);
        public void Info(object message) => Info(message, null);
        public void Info(object message, Exception exception) => Write(LogLevel.Info, message, exception, null);
        public void Warn(object message) => Warn(message, null);
        public void Warn(object message, Exception exception) => Write(LogLevel.Warn, message, exception, null);
        public void Error(object message) => Error(message, null);
        public void Error(object message, Exception exception) => Write(LogLevel.Error, message, exception, null);
        public void Fatal(object message) => Fatal(message, null);
        public void Fatal(object message, Exception exception) => Write(LogLevel.Fatal, message, exception, null);

        public void Write(LogLevel level, object message, Exception exception, ILogPropertyDictionary properties)
        {
            if (!_Logger.IsEnabledFor(level.BaseLevel))
            {
                return;
            }

            var loggingEvent = new log4net.Core.LoggingEvent(typeof(Log), _Logger.Repository, _Logger.Name, level.BaseLevel, message, exception);
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    loggingEvent.Properties[property.Key] = property.Value;
                }
            }
            _Logger.Log(loggingEvent);
        }
    }
}
