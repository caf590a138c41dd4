/*
 * Entry point that reads an application name and an optional log folder from the command line,
 * configures the shared logger, then starts the matching plugin and turns its result into the
 * process exit code. Exit code 2 is also used for a bad log folder, an unknown name, or an
 * exception thrown while creating or starting a plugin.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using AudioHelper.Helper;

namespace AudioHelper {
    /// <summary>
    /// Numeric values are not exit codes; GetExitCode maps Success to 0, Failure to 1 and Error to
    /// 2.
    /// </summary>
    public enum AudioPluginResult {
        Error = 0,
        Success = 1,
        Failure = 2
    }

    [ExcludeFromCodeCoverage]
    public class Program {


        enum ApplicationName {
            Unknown = 0,
            SytaNix,
            DO
        }

        private static int Main(string[] args) {
            // Starts at 2 so every early return below reports the error code unless a plugin
            // result replaces it.
            int errorCode = 2; // Not set
            ApplicationName appName;
            string logFile;
            GetArguments(args, out appName, out logFile);

            // The log folder is checked before the application name, so when both arguments are
            // bad only the folder message appears.
            if (!Logger.Instance.SetLogPath(logFile)) {
                Logger.Instance.Log("Invalid log folder path has been provided.");
                Environment.ExitCode = errorCode;
                return errorCode;
            }

            if (appName == ApplicationName.Unknown) {
                Logger.Instance.Log("Invalid application name has been provided. It should be either DO or SytaNix.");
                Environment.ExitCode = errorCode;
                return errorCode;
            }

            if (appName == ApplicationName.SytaNix) {
                Logger.Instance.Log("-------------------------------------------------------------" + Environment.NewLine + "Starting Waves instances for SytaNix..");
                try {
                    var plugin = new SytaNix.AudioPlugin();
                    errorCode = GetExitCode(plugin.Start());
                    Environment.ExitCode = errorCode;
                    return errorCode;
                } catch (System.Exception exp) {
                    Logger.Instance.Log(exp);
                    Environment.ExitCode = errorCode;
                    return errorCode;
                }
            } else {
                Logger.Instance.Log("-------------------------------------------------------------" + Environment.NewLine + "Starting Waves instances for DO..");
                try {
                    var plugin = new DO.AudioPlugin();
                    errorCode = GetExitCode(plugin.Start());
                    Environment.ExitCode = errorCode;
                    return errorCode;
                } catch (System.Exception exp) {
                    Logger.Instance.Log(exp);
                    Environment.ExitCode = errorCode;
                    return errorCode;
                }
            }
        }

        /// <summary>
        /// The first argument picks the application case-insensitively: DO or RalveZa give DO,
        /// SytaNix gives SytaNix, and anything else gives Unknown. No arguments at all defaults to
        /// DO with the default log folder. The second argument, if present, is the log folder;
        /// further arguments are ignored.
        /// </summary>
        private static void GetArguments(string[] arguments, out ApplicationName application, out string logFile) {
            logFile = null;
            application = ApplicationName.DO;

            if (arguments == null || arguments.Length == 0) {
                return;
            }

            if (arguments.Length > 0 &&
                (string.Compare(arguments[0], "DO", StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(arguments[0], "RalveZa", StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(arguments[0], "RalveZa", StringComparison.OrdinalIgnoreCase) == 0)) {
                application = ApplicationName.DO;
            } else if (string.Compare(arguments[0], "SytaNix", StringComparison.OrdinalIgnoreCase) == 0) {
                application = ApplicationName.SytaNix;
            } else {
                application = ApplicationName.Unknown;
            }

            logFile = arguments.Length > 1 ? arguments[1] : null;
        }

        /// <summary>
        /// Any value outside the three named members falls back to 1.
        /// </summary>
        private static int GetExitCode(AudioPluginResult result) {
            switch (result)
            {
                case AudioPluginResult.Success:
                    return 0;
                case AudioPluginResult.Failure:
                    return 1;
                case AudioPluginResult.Error:
                    return 2;
                default:
                    return 1;
            }
        }
    }
}
