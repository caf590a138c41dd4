using System.Collections.Generic;

namespace RalveZa.Cli
{
    /// <summary>
    /// One option of a command: verifies the options given and runs the request.
    /// </summary>
    internal interface ICommandAction
    {
        ReturnCodes DoAction();

        bool Verify(IReadOnlyDictionary<string, string> commandOptions);

        string Help();
    }
}
