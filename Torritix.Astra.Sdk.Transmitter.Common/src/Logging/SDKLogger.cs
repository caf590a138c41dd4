using Torritix.Astra.Sdk.Transmitter.Common.Entities;

namespace Torritix.Astra.Sdk.Transmitter.Common.Logging
{
    /// <summary>The SDK's log: lines at or above the configured level, appended to AstraSdk.log in the configured folder.</summary>
    public static class SDKLogger
    {
        private static readonly object Sync = new();
        private static string? _file;
        private static SDKLogLevel _level = SDKLogLevel.Info;
        private static long _sizeLimit = long.MaxValue;

        public static void ConfigureLogger(ClientConfiguration configuration)
        {
            lock (Sync)
            {
                Directory.CreateDirectory(configuration.FolderPath!);
                _file = Path.Combine(configuration.FolderPath!, "AstraSdk.log");
                _level = configuration.SDKLogConfig?.LogLevel ?? SDKLogLevel.Info;
                _sizeLimit = configuration.SDKLogConfig?.FileSizeLimitInBytes ?? long.MaxValue;
            }
        }

        public static void Debug(string message, LoggerComponentName component = LoggerComponentName.SDK) => Write(SDKLogLevel.Debug, message, null, component);

        public static void Info(string message, LoggerComponentName component = LoggerComponentName.SDK) => Write(SDKLogLevel.Info, message, null, component);

        public static void Error(string message, LoggerComponentName component = LoggerComponentName.SDK) => Write(SDKLogLevel.Error, message, null, component);

        public static void Error(string message, Exception? exception, LoggerComponentName component = LoggerComponentName.SDK) => Write(SDKLogLevel.Error, message, exception, component);

        private static void Write(SDKLogLevel level, string message, Exception? exception, LoggerComponentName component)
        {
            lock (Sync)
            {
                if (_file == null || level < _level) { return; }
                try
                {
                    // The file starts over once it reaches its size limit.
                    if (File.Exists(_file) && new FileInfo(_file).Length >= _sizeLimit) { File.Delete(_file); }
                    File.AppendAllText(_file, $"{DateTime.UtcNow:O} [{level}] [{component}] {message}{(exception == null ? "" : " " + exception)}{Environment.NewLine}");
                }
                catch (IOException)
                {
                    // Logging never fails the caller.
                }
            }
        }
    }

    /// <summary>The part of the SDK or its host a log line comes from.</summary>
    public enum LoggerComponentName
    {
        SDK,
        TXSDK,
        Plugin,
        ASTRATRANSMITTER,
    }

    public enum SDKLogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
    }

    public class SDKLogConfiguration
    {
        public SDKLogLevel LogLevel { get; set; }

        public long FileSizeLimitInBytes { get; set; }
    }
}
