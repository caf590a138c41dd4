using System;
using System.Linq;

namespace RalveZa.Cli
{
    internal static class Program
    {
        /// <summary>
        /// Parses the command line, runs the command's action (which prints its output) and exits with its return code;
        /// an error prints its message (with the usage where the error carries it) and exits with Failure.
        /// </summary>
        internal static int Main(string[] args)
        {
            try
            {
                CommandInfo commandInfo = Arguments.ParseCommands(args).First();
                ICommandModule commandModule = CommandFactory.GetCommandModule(commandInfo.Command);
                return (int)commandModule.GetCommandAction(commandInfo.CommandOption).DoAction();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.GetBaseException().Message);
                return (int)ReturnCodes.Failure;
            }
        }
    }
}
