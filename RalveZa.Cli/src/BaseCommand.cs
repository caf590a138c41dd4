using System;
using System.Collections.Generic;
using System.Text;

namespace RalveZa.Cli
{
    /// <summary>
    /// Abstract class BaseCommand, implement interface ICommandModule. Is the base class for all the command classed.
    /// Derived classes are AppPerformanceCommand, AudioCommand, ConfigureCommand, GetCommand,GetImportExportDirectoryCommand,
    /// NetworkCommand, NotificationSettingCommand, SystemPowerConfigurationCommand, VersionCommand
    /// </summary>
    abstract internal class BaseCommand : ICommandModule
    {
        /// <summary>
        /// Command name
        /// </summary>
        public readonly string CommandName;

        /// <summary>
        /// command's options and its descriptor
        /// </summary>
        protected readonly Dictionary<string, ICommandAction> CommandActions;

        /// <summary>
        /// Based on the options to find the corresponding command action, create command action if needed.
        /// </summary>
        /// <param name="commandOptions">options and their values</param>
        /// <returns></returns>
        public abstract ICommandAction GetCommandAction(Dictionary<string, string> commandOptions);

        /// <summary>
        /// Constructor with parameter
        /// </summary>
        /// <param name="commandName">command's name</param>
        /// <param name="commandActions">commands's options and their descriptor</param>
        protected BaseCommand(string commandName, Dictionary<string, ICommandAction> commandActions = null)
        {
            // These are stored by reference; derived commands pass in a new dictionary for each
            // instance.
            CommandName = commandName;
            CommandActions = commandActions;
        }

        /// <summary>
        /// Help with option name. Display correct format to use this command.
        /// </summary>
        /// <param name="optionName">option such asa push-rate, peak-shift and settings</param>
        /// <returns></returns>
        public string Help(string optionName = null)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(Environment.NewLine).Append("Usage:").Append(Environment.NewLine);

            //when there is no options, directly display the command usage
            if (null == CommandActions || 0 == CommandActions.Count)
            {
                builder.Append('/').Append(CommandName).Append(Environment.NewLine);
                return builder.ToString();
            }

            //if an option is provided, display the usage for it.
            if (!string.IsNullOrEmpty(optionName) && CommandActions.TryGetValue(optionName, out ICommandAction commandAction))
            {
                // Output for a single option has no trailing newline, unlike the listing of all
                // options below.
                builder.Append('/').Append(CommandName).Append(' ').Append(commandAction.Help());
                return builder.ToString();
            }

            //if nothing provided, loop all the options and display their usages.
            foreach (ICommandAction commandActionItem in CommandActions.Values)
            {
                builder.Append('/').Append(CommandName).Append(' ').Append(commandActionItem.Help()).Append(Environment.NewLine);
            }
            return builder.ToString();
        }
    }
}
