/*
 * Handles the systempowerconfiguration command, whose only action restores BIOS alerts.
 * GetCommandAction matches the supplied options against the single registered key and lets the
 * action verify them. Verify resets the parameter array and checks the option rule, and DoAction
 * passes that array to the RestoreBIOSAlerts contract method. Any failure during the call is
 * rethrown as UnsupportedCommandException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RalveZa.Cli.Exceptions;

namespace RalveZa.Cli
{
    internal sealed class SystemPowerConfigurationCommand : BaseCommand
    {
        public const string COMMAND_NAME = "systempowerconfiguration";
        private const string OPTION_ALERTS_RESTORE = "alertsrestore";
        private static readonly CommandOption _AlertsRestore = new CommandOption(OPTION_ALERTS_RESTORE, true, false);
        /// <summary>
        /// The rule covers only the alertsrestore option, and AlertsRestoreAction checks it in
        /// Verify.
        /// </summary>
        private static readonly CommandOptionRule _AlertsRestoreRule = new CommandOptionRule(new HashSet<CommandOption> { _AlertsRestore });

        public SystemPowerConfigurationCommand() : base(COMMAND_NAME, new Dictionary<string, ICommandAction>
        {
            { OPTION_ALERTS_RESTORE, new AlertsRestoreAction() },
        })
        {
        }

        public override ICommandAction GetCommandAction(Dictionary<string, string> commandOptions)
        {
            if (commandOptions == null)
            {
                throw new NoOptionProvidedException(Help());
            }

            // The first registered key present among the options selects the action; a false
            // Verify becomes a value error with help for that key.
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

            // No registered key was supplied, so the first supplied key is reported along with the
            // command help.
            throw new InvalidOptionProvidedException(commandOptions.First().Key, Help());
        }


        private class AlertsRestoreAction : BaseAction
        {
            public AlertsRestoreAction() : base(_AlertsRestoreRule)
            {
            }

            [ExcludeFromCodeCoverage]
            public override ReturnCodes DoAction()
            {
                try
                {
                    return Invoke("ISystemPowerConfiguration", "RestoreBIOSAlerts", ParameterArray);
                }
                catch (Exception e)
                {
                    // Only the inner exception's message is carried over; the caught exception is
                    // not attached. If there is no inner exception, the message passed is null.
                    throw new UnsupportedCommandException(e?.InnerException?.Message);
                }
            }

            public override bool Verify(IReadOnlyDictionary<string, string> commandOptions)
            {
                // A new one-element array, holding null, is set on every Verify, before the rule
                // check, and is passed unchanged to Invoke.
                ParameterArray = new object[1];
                
                return CommandOptionRule.Verify(commandOptions);
            }

        };//AlertsRestoreAction
        
    }
}
