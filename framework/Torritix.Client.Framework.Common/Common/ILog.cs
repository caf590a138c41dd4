using System;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// A plugin's log.
    /// </summary>
    public interface ILog
    {
        void Trace(string message);

        void Trace(Exception exception, string message = null);

        void Debug(string message);

        void Debug(Exception exception, string message = null);

        void Info(string message);

        void Info(Exception exception, string message = null);

        void Warning(string message);

        void Warning(Exception exception, string message = null);

        void Error(string message);

        void Error(Exception exception, string message = null);

        void Error(string message, Exception exception);
    }

    /// <summary>
    /// Creates logs.
    /// </summary>
    public interface ILogFactory
    {
        ILog CreateLogger(string logId, Type type);

        ILog CreateLog(string logId, Type type = null);
    }
}
