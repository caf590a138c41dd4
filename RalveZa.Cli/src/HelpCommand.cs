using System;
using System.Collections.Generic;
using System.Linq;
using RalveZa.Cli.Exceptions;

namespace RalveZa.Cli
{
    /// <summary>
    /// Prints the usage of the commands; it takes no options.
    /// </summary>
    internal sealed class HelpCommand : BaseCommand
    {
        public const string COMMAND_NAME = "help";

        public HelpCommand() : base(COMMAND_NAME)
        {
        }

        public override ICommandAction GetCommandAction(Dictionary<string, string> commandOptions)
        {
            HelpAction haction = new HelpAction();
            if (!haction.Verify(commandOptions))
            {
                throw new InvalidOptionProvidedException(commandOptions.First().Key, Help());
            }

            return haction;
        }

        private class HelpAction : BaseAction
        {
            public HelpAction() : base(new CommandOptionRule(null))
            {
            }

            public override ReturnCodes DoAction()
            {
                Console.WriteLine(CommandFactory.GetCommandUsage());

                return ReturnCodes.Success;
            }

            public override bool Verify(IReadOnlyDictionary<string, string> commandOptions)
            {
                return CommandOptionRule.Verify(commandOptions);
            }
        };//HelpAction
    }
}
