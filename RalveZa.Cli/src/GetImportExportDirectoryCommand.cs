using System;
using System.Collections.Generic;
using System.Linq;
using RalveZa.Cli.Exceptions;

namespace RalveZa.Cli
{
    /// <summary>
    /// Prints the folder the import/export .json files are kept in; it takes no options.
    /// </summary>
    internal sealed class GetImportExportDirectoryCommand : BaseCommand
    {
        public const string COMMAND_NAME = "getimportexportdirectory";

        public GetImportExportDirectoryCommand() : base(COMMAND_NAME)
        {
        }

        public override ICommandAction GetCommandAction(Dictionary<string, string> commandOptions)
        {
            GetImportExportDirectoryAction action = new GetImportExportDirectoryAction();
            if (!action.Verify(commandOptions))
            {
                throw new InvalidOptionProvidedException(commandOptions.First().Key, Help());
            }

            return action;
        }

        private class GetImportExportDirectoryAction : BaseAction
        {
            public GetImportExportDirectoryAction() : base(new CommandOptionRule(null))
            {
            }

            public override ReturnCodes DoAction()
            {
                Console.WriteLine(ImportExportPath);

                return ReturnCodes.Success;
            }

            public override bool Verify(IReadOnlyDictionary<string, string> commandOptions)
            {
                return CommandOptionRule.Verify(commandOptions);
            }
        };//GetImportExportDirectoryAction
    }
}
