/*
 * Sets up the program's logging: a per-run log file created with a fixed access list, plus a
 * debug-output appender. SetLogPathName must run before Configure, because Configure reads the
 * directory it stores. GetLogFileName builds a unique file path in that directory, and
 * CreateLogFileWithACL creates the empty file. If either step fails, Configure returns without
 * registering any appenders, so later log calls write no file.
 */
using Torritix.Obviria.Logger;
using Torritix.Obviria.Logger.Appender;
using Torritix.Obviria.Logger.Filter;
using Torritix.Obviria.Logger.Layout;
using System;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;

namespace InstallerCustomAction
{
    public static class Log
    {

        #region Private Fields

        /// <summary>
        /// Formats one line as "[time] {level @ logger} message". The exception text is gathered
        /// and appended on a new line when present.
        /// </summary>
        private static readonly Func<LoggingEvent, string> _ProvidedExceptionsPattern = (LoggingEvent @event) =>
        {
            var time = string.Format("{0:yyyy-MM-dd HH:mm:ss}", @event.Timestamp);
            var severity = @event.Level;
            var name = @event.LoggerName;
            var message = @event.Message;
            var exceptions = string.Empty;
            // A null or empty exception string adds nothing, so plain events stay on one line.
            if (!string.IsNullOrEmpty(@event.Exception))
            {
                exceptions = $"{Environment.NewLine}{@event.Exception}";
            }
            else
            {
                exceptions = string.Empty;
            }

            return string.Format("[{0}] {{{1} @ {2}}} {3}{4}", time, severity, name, message, exceptions);
        };

        #endregion

        /// <summary>
        /// Null until SetLogPathName runs; a null or missing directory makes Configure do nothing.
        /// </summary>
        private static string LogPathName;

        private static string GetLogFileName(string logPathName)
        {
            if (string.IsNullOrWhiteSpace(logPathName)) { return string.Empty; }
            if (!Directory.Exists(logPathName)) { return string.Empty; }

            // Path.GetTempFileName returns a unique path such as ...\tmpXXXX.tmp; removing every
            // "tmp" and keeping the file name without extension leaves XXXX as a random suffix.
            string tempFileRandomName = Path.GetFileNameWithoutExtension(Path.GetTempFileName().Replace("tmp", ""));
            // Yields e.g. InstallerCustomAction_yyyyMMddHHmmss_XXXX.log, with the timestamp in
            // local time to the second.
            var logPath = Path.Combine(logPathName, $"InstallerCustomAction_{DateTime.Now.ToString("yyyyMMddHHmmss")}_{tempFileRandomName}.log");
            // An existing file is never reused; the empty result stops Configure.
            if (File.Exists(logPath)) { return string.Empty; }
            return logPath;
        }

        private static bool CreateLogFileWithACL(string logFileName)
        {
            if (string.IsNullOrWhiteSpace(logFileName)) { return false; }

            try
            {
                var fileStorageFileSecurity = new FileSecurity();
                IdentityReference adminIdRef = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                fileStorageFileSecurity.AddAccessRule(new FileSystemAccessRule(adminIdRef, FileSystemRights.FullControl, AccessControlType.Allow));

                IdentityReference usersIdRef = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                fileStorageFileSecurity.AddAccessRule(new FileSystemAccessRule(usersIdRef, FileSystemRights.ReadAndExecute, AccessControlType.Allow));

                // The access rules are applied at creation, giving Administrators full control and
                // Users read and execute. The stream is closed at once, leaving an empty file for
                // the appender to open.
                using (new FileInfo(logFileName).Create(FileMode.Create, FileSystemRights.FullControl, FileShare.None, 4096, FileOptions.None, fileStorageFileSecurity)) { }
            }
            catch
            {
                // Any creation failure reports false, so Configure skips all appenders.
                return false;
            }

            return true;
        }

        /// <summary>
        /// logInWorkingDirectory set to false for non factory, true for factory
        /// </summary>
        /// <param name="logInWorkingDirectory"></param>
        public static void SetLogPathName(bool logInWorkingDirectory)
        {
            // true selects the process's current directory; false selects the user's temporary
            // folder.
            LogPathName = logInWorkingDirectory ? Directory.GetCurrentDirectory() : Path.GetTempPath();
        }

        public static void Configure<T>()
        {
            string logFileName = GetLogFileName(LogPathName);
            if (!CreateLogFileWithACL(logFileName))
            {
                return;
            }

            Assembly assembly = typeof(T).Assembly;
            var appenders = new LogAppender[]
            {
                    new DebugAppender
                    {
                        Layout = new SimpleLayout(),
                        FilterList =
                        {
                            new LevelMatchFilter
                            {
                                // The debug output receives only Debug-level events, and none of
                                // those reach the file.
                                LogLevelToMatch = LogLevel.Debug
                            }
                        }
                    },
                    new RollingFileAppender
                    {
                        File = logFileName,
                        RollingStyle = RollingFileAppender.RollingMode.Size,
                        MaxFileCount = 2,
                        MaxFileSize = (Torritix.Obviria.FrameworkCore.SizeUnit)12582912L,
                        LockingModel = new FileAppender.InterProcessLock(),
                        Layout = new PatternLayout(_ProvidedExceptionsPattern)
                        {
                            IgnoresException = false
                        },
                        FilterList =
                        {
                            new LevelRangeFilter
                            {
                                // The file takes Info through Fatal and rolls by size at 12582912
                                // bytes (12 MiB), keeping at most two files. It is shared between
                                // processes through an inter-process lock.
                                LogLevelMax = LogLevel.Fatal,
                                LogLevelMin = LogLevel.Info
                            }
                        }
                    }
            };

            // Registers both appenders against the assembly of T, the type passed by the caller.
            LogManager.Configure(assembly, appenders);
        }
        
    }
}
