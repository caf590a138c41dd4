using System.Collections.Generic;

namespace RalveZa.Cli
{
    /// <summary>
    /// A command ("/name"): finds the action for the given options and shows its usage.
    /// </summary>
    internal interface ICommandModule
    {
        ICommandAction GetCommandAction(Dictionary<string, string> commandOptions);

        string Help(string optionName = null);
    }
}
