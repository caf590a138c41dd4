using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RalveZa.Cli
{
    /// <summary>
    /// Class CommandOptionRule contains all the options a command needed and use Verify method to verify if the option is valid and 
    /// the type is matched.
    /// </summary>
    internal class CommandOptionRule
    {
        public HashSet<CommandOption> CommandOptions { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="commandOptions">command options</param>
        public CommandOptionRule(HashSet<CommandOption> commandOptions)
        {
            CommandOptions = commandOptions;
        }

        /// <summary>
        /// Get the help string to print the right usage of command and its options.
        /// </summary>
        /// <returns></returns>
        public string GetHelpString()
        {
            StringBuilder helpBuild = new StringBuilder();
            // HashSet order is not guaranteed, so the order of options in the help text is not
            // guaranteed either.
            foreach (CommandOption option in CommandOptions)
            {
                // AppendFormat treats braces as format items, so a "{" or "}" in an option name or
                // description would throw.
                helpBuild.AppendFormat(option.GetHelpString());
                helpBuild.Append(" ");
            }
            return helpBuild.ToString();
        }

        /// <summary>
        /// Verify the options are valid or not and also the options' value.
        /// </summary>
        /// <param name="commandOptions">options and their values</param>
        /// <returns></returns>
        public bool Verify(IReadOnlyDictionary<string, string> commandOptions)
        {
            //null means no options
            if (null == commandOptions)
            {
                // No options are accepted only when the rule itself has no options.
                return null == CommandOptions;
            }

            //some command's options would be null, including no "=value", return false for those commands.
            if (null == CommandOptions)
            {
                return false;
            }

            //a required option is missing
            if (CommandOptions.Any(option => option.Required &&
                !commandOptions.Keys.Any(key => option.Name.Equals(key, System.StringComparison.OrdinalIgnoreCase))))
            {
                return false;
            }

            foreach (KeyValuePair<string, string> commandOptionKeyValuePair in commandOptions)
            {
                //ignore case
                var commandOption = CommandOptions.FirstOrDefault(option => option.Name.Equals(commandOptionKeyValuePair.Key, System.StringComparison.OrdinalIgnoreCase));
                // If can't find the option or the passed in commandOption shows that it is valueRequired but it doesn't has a value
                // or it isn't valueRequired (is a flag type of option) but it has a value, return false
                if (null == commandOption ||
                    (commandOption.ValueRequired && string.IsNullOrEmpty(commandOptionKeyValuePair.Value)) ||
                    (!commandOption.ValueRequired && null != commandOptionKeyValuePair.Value))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
