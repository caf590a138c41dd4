/*
 * Maps a parsed command name to a newly created command module and supplies the general usage text
 * used when the name is not recognized. Each call builds a fresh instance, so no state is shared
 * between calls.
 */
using System;
using System.Text;
using RalveZa.Cli.Exceptions;

namespace RalveZa.Cli
{
    /// <summary>
    /// Class CommandFactory, create the command class,
    /// option is in pairs of name and value
    /// values might be
    /// 0, 1 numeric-or-bool
    /// "" string
    /// time-in-seconds
    /// </summary>
    sealed internal class CommandFactory
    {
        /// <summary>
        /// Get the command module based on input command
        /// </summary>
        /// <param name="command">command</param>
        /// <returns></returns>
        /// <exception cref="InvalidCommandProvidedException"></exception>
        public static ICommandModule GetCommandModule(string command)
        {
            // A switch on a string compares ordinally, so only the exact spelling and case of each
            // listed name matches.
            switch (command)
            {
                case "help":
                    return new HelpCommand();
                case "version":
                    return new VersionCommand();
                case "get":
                    return new GetCommand();
                case "configure":
                    return new ConfigureCommand();
                case AppPerformanceCommand.COMMAND_NAME:
                    return new AppPerformanceCommand();
                case "notificationsettings":
                    return new NotificationSettingCommand();
                case "network":
                    return new NetworkCommand();
                case AudioCommand.COMMAND_NAME:
                    return new AudioCommand();
                case "getimportexportdirectory":
                    return new GetImportExportDirectoryCommand();
                case "systempowerconfiguration":
                    return new SystemPowerConfigurationCommand();
                case PowerAdvancedChargeCommand.COMMAND_NAME:
                    return new PowerAdvancedChargeCommand();
                case PowerPeakShiftCommand.COMMAND_NAME:
                    return new PowerPeakShiftCommand();

                default:
                    // The exception carries the general usage text so the caller can show it along
                    // with the unknown command.
                    throw new InvalidCommandProvidedException(command, GetCommandUsage());
            }
        }

        /// <summary>
        /// Get the command usage.
        /// </summary>
        /// <returns></returns>
        public static string GetCommandUsage()
        {
            StringBuilder builder = new StringBuilder();
            // The text starts with a line break and an "Usage:" line, then lists one command per
            // line.
            builder.Append(Environment.NewLine).Append("Usage:" + Environment.NewLine)
                .Append("/help" + Environment.NewLine)
                .Append("/version" + Environment.NewLine)
                .Append("/get [Options]" + Environment.NewLine)
                .Append("/configure [Options]" + Environment.NewLine)
                .Append("/notificationsettings [Options]" + Environment.NewLine)
                .Append("/systempowerconfiguration [Options]" + Environment.NewLine);

            return builder.ToString();
        }
    }
}
