using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RalveZa.Cli.Exceptions;

namespace RalveZa.Cli
{
    /// <summary>
    /// Network: lists the connected networks' SSIDs, or clears the network context history.
    /// </summary>
    internal sealed class NetworkCommand : BaseCommand
    {
        public const string COMMAND_NAME = "network";
        private const string OPTION_CONNECTED_SSID = "connectedssid";
        private const string OPTION_CLEAR_CONTEXT_HISTORY = "clearcontexthistory";

        private static readonly CommandOptionRule _ConnectedSsidRule = new CommandOptionRule(new HashSet<CommandOption> { new CommandOption(OPTION_CONNECTED_SSID) });
        private static readonly CommandOptionRule _ClearContextHistoryRule = new CommandOptionRule(new HashSet<CommandOption> { new CommandOption(OPTION_CLEAR_CONTEXT_HISTORY) });

        public NetworkCommand() : base(COMMAND_NAME, new Dictionary<string, ICommandAction>
        {
            { OPTION_CONNECTED_SSID, new NetworkAction(_ConnectedSsidRule, "GetConnectedNetworkSSID") },
            { OPTION_CLEAR_CONTEXT_HISTORY, new NetworkAction(_ClearContextHistoryRule, "ClearNetworkContextHistory") },
        })
        {
        }

        public override ICommandAction GetCommandAction(Dictionary<string, string> commandOptions)
        {
            if (commandOptions == null)
            {
                throw new NoOptionProvidedException(Help());
            }

            foreach (var cmd in CommandActions)
            {
                if (commandOptions.Keys.Contains(cmd.Key))
                {
                    if (cmd.Value.Verify(commandOptions))
                    {
                        return cmd.Value;
                    }
                    throw new InvalidValueProvidedException(COMMAND_NAME, Help(cmd.Key));
                }
            }

            throw new InvalidOptionProvidedException(commandOptions.First().Key, Help());
        }

        private class NetworkAction : BaseAction
        {
            private readonly string _MethodName;

            public NetworkAction(CommandOptionRule rule, string methodName) : base(rule)
            {
                _MethodName = methodName;
            }

            [ExcludeFromCodeCoverage]
            public override ReturnCodes DoAction()
            {
                return Invoke("INetwork", _MethodName, ParameterArray);
            }

            public override bool Verify(IReadOnlyDictionary<string, string> commandOptions)
            {
                ParameterArray = new object[0];
                return CommandOptionRule.Verify(commandOptions);
            }
        };//NetworkAction
    }
}
