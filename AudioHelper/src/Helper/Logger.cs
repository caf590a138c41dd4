/*
 * Sends each message to the console and appends it with a timestamp to one log file per run,
 * through a single lazily created shared instance. SetLogPath can move that file into another
 * existing folder but keeps its name.
 */
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System;

namespace AudioHelper.Helper {

    [ExcludeFromCodeCoverage]
    public class Logger {
        /// <summary>
        /// Evaluated once when the type is initialized, so every write in a run uses this name.
        /// </summary>
        private static readonly string LogFileName = $"AudioHelper_{DateTimeOffset.Now.ToUnixTimeSeconds()}.log";
        private static readonly string LogFolderPath = Path.Combine(Environment.CurrentDirectory, "Logs");

        private static Logger _instance;
        private string _logFilePath = Path.Combine(LogFolderPath, LogFileName);

        private Logger() { }

        public static Logger Instance => _instance ?? (_instance = new Logger());

        /// <summary>
        /// A blank path keeps the default Logs folder and returns true. A folder that does not
        /// exist returns false and keeps the default. The default folder is created either way.
        /// </summary>
        public bool SetLogPath(string path) {
            if (!string.IsNullOrWhiteSpace(path)) {
                if (!Directory.Exists(path)) {
                    CreateInternalLogDirectory();
                    return false;
                }

                _logFilePath = Path.Combine(path, LogFileName);
            }

            CreateInternalLogDirectory();
            return true;
        }

        private void CreateInternalLogDirectory() {
            if (!Directory.Exists(LogFolderPath)) {
                Directory.CreateDirectory(LogFolderPath);
            }
        }

        public void Log(string message) {
            Console.WriteLine(message);
            LogFile(message);
        }

        public void Log(Exception exception) {
            Console.WriteLine(exception.Message);
            LogFile(exception.Message);
        }

        /// <summary>
        /// Write errors go only to the console, so logging never throws to callers.
        /// </summary>
        private void LogFile(string message) {
            try {
                File.AppendAllText(_logFilePath, $"{DateTime.Now}----{message}{Environment.NewLine}");
            } catch (Exception exp) {
                Console.WriteLine("Error while writing the logs -> " + exp.Message);
            }
        }
    }
}
