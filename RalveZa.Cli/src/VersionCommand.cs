/*
 * Prints the executing assembly's name and version. GetCommandAction builds a fresh action on each
 * call and returns it only if its option rule accepts the options. Otherwise it throws, naming the
 * first supplied option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RalveZa.Cli.Exceptions;

namespace RalveZa.Cli
{
    internal sealed class VersionCommand : BaseCommand
    {
        public const string COMMAND_NAME = "version";

        public VersionCommand() : base(COMMAND_NAME)
        {
        }

        public override ICommandAction GetCommandAction(Dictionary<string, string> commandOptions)
        {
            VersionAction vaction = new VersionAction();
            if (!vaction.Verify(commandOptions))
            {
                // Rejected options are reported by their first key along with the command help.
                throw new InvalidOptionProvidedException(commandOptions.First().Key, Help());
            }

            return vaction;
        }

        private class VersionAction : BaseAction
        {
            /// <summary>
            /// The rule is built with a null option set, so the check in Verify uses no named
            /// options.
            /// </summary>
            public VersionAction() : base(new CommandOptionRule(null))
            {
            }

            public override ReturnCodes DoAction()
            {
                Version();

                return ReturnCodes.Success;
            }

            public override bool Verify(IReadOnlyDictionary<string, string> commandOptions)
            {
                return CommandOptionRule.Verify(commandOptions);
            }

            private static void Version()
            {
                // The output is the assembly's simple name, a space, and then its version string.
                Console.WriteLine($"{Assembly.GetExecutingAssembly().GetName().Name} {Assembly.GetExecutingAssembly().GetName().Version}");
            }
        };//VersionAction
    }
}
