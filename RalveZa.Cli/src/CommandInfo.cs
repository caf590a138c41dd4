using System.Collections.Generic;

namespace RalveZa.Cli
{
    /// <summary>
    /// Class CommandInfo holds a parsed command and its options.
    /// </summary>
    public class CommandInfo
    {
        /// <summary>
        /// Command name without the '/' prefix
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// Options and their values, a flag option has a null value
        /// </summary>
        public Dictionary<string, string> CommandOption { get; set; }
    }
}
