using System;
using System.IO;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.LogFile;
using Torritix.Client.Framework.Enums;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Client.Framework.Agent
{
    /// <summary>
    /// The agent's log: one file for all its plugins, named and rolled as the config says, and the console.
    /// </summary>
    internal sealed class AgentLogWriter : IDisposable
    {
        private const long MaxFileSize = 10 * 1024 * 1024;

        private readonly object _lock = new object();
        private readonly string _path;
        private readonly RolloverScheme _scheme;
        private StreamWriter _file;

        public AgentLogWriter(IAgentConfig config)
        {
            _scheme = config.LogFileScheme;
            string folder = config.LogRootFolder ?? Path.Combine(config.AgentDataDirectory ?? AppContext.BaseDirectory, "Logs");
            string prefix = config.LogPrefixName ?? config.ProductName ?? "Agent";
            _path = Path.Combine(folder, _scheme == RolloverScheme.DateAndTimeStamp ? $"{prefix}_{DateTime.Now:yyyyMMdd_HHmmss}.log" : $"{prefix}.log");
            try
            {
                Directory.CreateDirectory(folder);
                Open(roll: true);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Console.Error.WriteLine($"Agent log file {_path} cannot be written ({ex.Message}); logging to the console only.");
            }
        }

        public void Write(string logId, LogLevel level, string message, Exception exception)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level,-7}] [{logId}] {message}";
            if (exception != null)
            {
                line += Environment.NewLine + exception;
            }

            lock (_lock)
            {
                Console.WriteLine(line);
                if (_file == null)
                {
                    return;
                }

                _file.WriteLine(line);
                if (_scheme == RolloverScheme.SizeWithRolloverOnRestart && _file.BaseStream.Length > MaxFileSize)
                {
                    _file.Dispose();
                    Open(roll: true);
                }
            }
        }

        private void Open(bool roll)
        {
            if (roll && _scheme == RolloverScheme.SizeWithRolloverOnRestart && File.Exists(_path))
            {
                File.Move(_path, Path.ChangeExtension(_path, ".1.log"), overwrite: true);
            }

            _file = new StreamWriter(new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _file?.Dispose();
                _file = null;
            }
        }
    }

    /// <summary>
    /// A plugin's view of the agent's log: its lines carry the plugin's log id.
    /// </summary>
    internal sealed class AgentLog : ILog
    {
        private readonly AgentLogWriter _writer;
        private readonly string _logId;

        public AgentLog(AgentLogWriter writer, string logId)
        {
            _writer = writer;
            _logId = logId;
        }

        public void Trace(string message) => _writer.Write(_logId, LogLevel.Trace, message, null);

        public void Trace(Exception exception, string message = null) => _writer.Write(_logId, LogLevel.Trace, message, exception);

        public void Debug(string message) => _writer.Write(_logId, LogLevel.Debug, message, null);

        public void Debug(Exception exception, string message = null) => _writer.Write(_logId, LogLevel.Debug, message, exception);

        public void Info(string message) => _writer.Write(_logId, LogLevel.Info, message, null);

        public void Info(Exception exception, string message = null) => _writer.Write(_logId, LogLevel.Info, message, exception);

        public void Warning(string message) => _writer.Write(_logId, LogLevel.Warning, message, null);

        public void Warning(Exception exception, string message = null) => _writer.Write(_logId, LogLevel.Warning, message, exception);

        public void Error(string message) => _writer.Write(_logId, LogLevel.Error, message, null);

        public void Error(Exception exception, string message = null) => _writer.Write(_logId, LogLevel.Error, message, exception);

        public void Error(string message, Exception exception) => _writer.Write(_logId, LogLevel.Error, message, exception);
    }
}
