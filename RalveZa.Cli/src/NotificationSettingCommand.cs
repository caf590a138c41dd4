using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RalveZa.Cli.Exceptions;

namespace RalveZa.Cli
{
    /// <summary>
    /// Notification settings: lists the notifications turned off, or turns them all on again.
    /// </summary>
    internal sealed class NotificationSettingCommand : BaseCommand
    {
        public const string COMMAND_NAME = "notificationsettings";
        private const string OPTION_GET_DISABLED = "getdisabled";
        private const string OPTION_RESTORE_TO_DEFAULT = "restoretodefault";

        private static readonly CommandOptionRule _GetDisabledRule = new CommandOptionRule(new HashSet<CommandOption> { new CommandOption(OPTION_GET_DISABLED) });
        private static readonly CommandOptionRule _RestoreToDefaultRule = new CommandOptionRule(new HashSet<CommandOption> { new CommandOption(OPTION_RESTORE_TO_DEFAULT) });

        public NotificationSettingCommand() : base(COMMAND_NAME, new Dictionary<string, ICommandAction>
        {
            { OPTION_GET_DISABLED, new ToastAction(_GetDisabledRule, "GetAllDisabledFriendlyName") },
            { OPTION_RESTORE_TO_DEFAULT, new ToastAction(_RestoreToDefaultRule, "EnableAll") },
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

        /// <summary>
        /// Calls one method of the toast contract, which holds which notifications are turned off.
        /// </summary>
        private class ToastAction : BaseAction
        {
            private readonly string _MethodName;

            public ToastAction(CommandOptionRule rule, string methodName) : base(rule)
            {
                _MethodName = methodName;
            }

            [ExcludeFromCodeCoverage]
            public override ReturnCodes DoAction()
            {
                return Invoke("IToast", _MethodName, ParameterArray);
            }

            public override bool Verify(IReadOnlyDictionary<string, string> commandOptions)
            {
                ParameterArray = new object[0];
                return CommandOptionRule.Verify(commandOptions);
            }
        };//ToastAction
    }
}
