using System.Text;

namespace RalveZa.Cli
{
    /// <summary>
    /// Class CommandOption stores information for a single command options, verify the option is given or not, 
    /// if the option should has value and has how's value description.
    /// </summary>
    internal class CommandOption
    {
        /// <summary>
        /// If the option is a mandatory information when invoking a command.
        /// </summary>
        public bool Required { get; }

        /// <summary>
        /// If the option needs a value.
        /// </summary>
        public bool ValueRequired {get;}

        /// <summary>
        /// option name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// value description
        /// </summary>
        public string ValueDescription { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">option name</param>
        /// <param name="required">if contains that option when invoke a command</param>
        /// <param name="valueRequired">if that option has a valye</param>
        /// <param name="valueDescription">value description</param>
        public CommandOption(string name, bool required = true, bool valueRequired = false, string valueDescription = "")
        {
            Name = name;
            Required = required;
            ValueRequired = valueRequired;
            ValueDescription = valueDescription;
        }

        /// <summary>
        /// Get the help string about this option.
        /// </summary>
        /// <returns></returns>
        public string GetHelpString()
        {
            StringBuilder helpBuilder = new StringBuilder("-");
            string valueDescription = string.IsNullOrEmpty(ValueDescription) ? "value" : ValueDescription;
            // Example: a value option "type" with description "Sync Type" prints "-type=<Sync
            // Type>"; an empty description prints "<value>".
            helpBuilder.Append(ValueRequired ? Name + "=<" + valueDescription + ">" : Name);

            // Optional options are wrapped in brackets, for example "[-type=<value>]".
            if (!Required)
            {
                return $"[{helpBuilder}]";
            }

            return helpBuilder.ToString();
        }
    }
}
