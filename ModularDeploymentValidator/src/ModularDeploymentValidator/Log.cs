/*
 * Sets up application logging in two steps that must run in order. First, SetLogPathName picks a
 * folder and stores it in LogPathName. Then Configure<T> builds a unique file name in that folder,
 * creates the file with an explicit access list, and registers a debug appender and a size-rolling
 * file appender with LogManager. If Configure runs before a folder is set, or the file cannot be
 * created, it returns without registering any appender.
 */
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Logger.Appender;
using Torritix.Obviria.Logger.Filter;
using Torritix.Obviria.Logger.Layout;
using System;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ModularDeploymentValidator
{
    public static class Log
    {
        public static string LogPathName { get; private set; }

        public static void SetLogPathName(bool logInWorkingDirectory)
        {
            // Chooses between the process's current directory and the user's temp folder; nothing
            // is checked here, so a missing folder only shows up later in GetLogFileName.
            LogPathName = logInWorkingDirectory ? Directory.GetCurrentDirectory() : Path.GetTempPath();
        }

        public static void Configure<T>()
        {
            string fullFilePath = GetLogFileName(LogPathName);
            // An empty name from GetLogFileName also lands here as false, so a failure skips both
            // appenders, not just the file one.
            if (!CreateLogFileWithACL(fullFilePath))
            {
                return;
            }

            // The debug appender passes only Debug-level events, while the file appender keeps
            // Info through Fatal. The file rolls by size at 12 × 1024 × 1024 = 12,582,912 bytes
            // and keeps at most two files. The inter-process lock lets several processes write to
            // the same file.
            LogManager.Configure(
                typeof(T).Assembly,
                new DebugAppender
                {
                    Layout = new SimpleLayout(),
                    FilterList = { new LevelMatchFilter { LogLevelToMatch = LogLevel.Debug } }
                },
                new RollingFileAppender
                {
                    File = fullFilePath,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxFileCount = 2,
                    MaxFileSize = (SizeUnit)(12L * 1024 * 1024),
                    LockingModel = new FileAppender.InterProcessLock(),
                    Layout =
                        new PatternLayout(_providedExceptionsPattern)
                        {
                            IgnoresException = false,
                        },
                    //By default, FileAppender could only write log info. While as for demand, O1 also need to write Warn and Error log to local file.
                    FilterList = { new LevelRangeFilter { LogLevelMax = LogLevel.Fatal, LogLevelMin = LogLevel.Info } }
                });
        }

        /// <summary>
        /// Produces "[timestamp] {level @ logger} message" per event, followed on a new line by
        /// any exception; the seconds-resolution timestamp is formatted with the current culture.
        /// </summary>
        private static readonly Func<LoggingEvent, string> _providedExceptionsPattern = @event =>
        {
            var timestamp = string.Format("{0:yyyy-MM-dd HH:mm:ss}", @event.Timestamp);
            var level = @event.Level;
            var loggerName = @event.LoggerName;
            var message = @event.Message;
            var exception = @event.Exception;
            // The exception is appended only when its text is non-empty, so ordinary events stay
            // on a single line.
            var exceptionInfo = !string.IsNullOrEmpty(exception) ? $"{Environment.NewLine}{exception}" : string.Empty;

            // The doubled braces emit literal braces: level Info, logger Foo and message "started"
            // give "[timestamp] {Info @ Foo} started".
            return $"[{timestamp}] {{{level} @ {loggerName}}} {message}{exceptionInfo}";
        };

        private static string GetLogFileName(string logPathName)
        {
            // Returning an empty string is the failure signal that CreateLogFileWithACL and
            // Configure check for.
            if (string.IsNullOrWhiteSpace(logPathName))
            {
                return string.Empty;
            }

            if (!Directory.Exists(logPathName))
            {
                return string.Empty;
            }

            // Path.GetTempFileName creates a file in the temp folder and returns its path.
            // Removing "tmp" (case-sensitive) and the extension leaves a short token, so a name
            // like tmp1A2B.tmp yields 1A2B.
            string shortRandomPathName = Path.GetFileNameWithoutExtension(Path.GetTempFileName().Replace("tmp", ""));
            string fullFilePath = Path.Combine(
                logPathName,
                string.Concat(
                "ModularDeploymentValidator_",
                DateTime.Now.ToString("yyyyMMddHHmmss"),
                "_",
                shortRandomPathName,
                ".log"));

            // An existing file with the same name is never reused; the empty result makes
            // Configure give up instead.
            return File.Exists(fullFilePath) ? string.Empty : fullFilePath;
        }

        private static bool CreateLogFileWithACL(string logFileName)
        {
            if (string.IsNullOrWhiteSpace(logFileName))
            {
                return false;
            }

            try
            {
                // Administrators get full control and Users get read-and-execute, set on the file
                // at creation rather than inherited from the folder.
                FileSecurity fileSecurity = new FileSecurity();
                IdentityReference identityAdministrator = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(identityAdministrator, FileSystemRights.FullControl, AccessControlType.Allow));
                IdentityReference identityUsers = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(identityUsers, FileSystemRights.ReadAndExecute, AccessControlType.Allow));
                // The file is created and closed at once, so the rolling appender opens it later.
                // FileMode.Create would truncate an existing file, but GetLogFileName has already
                // ruled that out.
                new FileInfo(logFileName).Create(FileMode.Create, FileSystemRights.FullControl, FileShare.None, 4096, FileOptions.None, fileSecurity).Dispose();
            }
            catch
            {
                // Any failure, such as access denied or an invalid path, becomes false instead of
                // an exception.
                return false;
            }

            return true;
        }
    }
}
