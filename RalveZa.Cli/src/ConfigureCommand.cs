using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract;
using RalveZa.Cli.Exceptions;

namespace RalveZa.Cli
{
    /// <summary>
    /// Sets settings: "-Category.Setting=value" for each one to change.
    /// </summary>
    internal sealed class ConfigureCommand : BaseCommand
    {
        public const string COMMAND_NAME = "configure";
        private const string OPTION_SETTINGS = "settings";

        public ConfigureCommand() : base(COMMAND_NAME, new Dictionary<string, ICommandAction>
        {
            { OPTION_SETTINGS, new SetAction() },
        })
        {
        }

        public override ICommandAction GetCommandAction(Dictionary<string, string> commandOptions)
        {
            if (commandOptions == null)
            {
                throw new NoOptionProvidedException(Help());
            }

            ICommandAction action = CommandActions[OPTION_SETTINGS];
            if (!action.Verify(commandOptions))
            {
                throw new InvalidValueProvidedException(commandOptions.First(option => string.IsNullOrEmpty(option.Value)).Key, Help());
            }

            return action;
        }

        private class SetAction : SettingsAction
        {
            public SetAction() : base(null)
            {
            }

            public override string Help()
            {
                return "-<Category.Setting>=<value> ...";
            }

            /// <summary>
            /// Sets each setting in turn; the first code other than Success is the command's result.
            /// </summary>
            public override ReturnCodes DoAction()
            {
                ReturnCodes returnCode = ReturnCodes.Success;
                foreach (var setting in ParameterArray.Cast<KeyValuePair<string, string>>())
                {
                    ReturnCodes settingCode = HandleResultFromPlugins("ISettings", Set(setting.Key, setting.Value));
                    returnCode = returnCode == ReturnCodes.Success ? settingCode : returnCode;
                }

                return returnCode;
            }

            /// <summary>
            /// The charging mode and the walk-away lock timer and mute settings have their own checks in SettingsAction.
            /// </summary>
            private Result Set(string name, string value)
            {
                switch (name.ToLowerInvariant())
                {
                    case "systempowerconfiguration.chargingmode":
                        return SetPowerChargingModeValue(name, value);
                    case "proximitysensor.walkawaylocktimer":
                        return SetProximityWalkAwayLockTimer(name, value);
                    case "proximitysensor.walkawaymute":
                        return SetWalkAwayMuteValue(name, value);
                    default:
                        return SetItemValue(name, value);
                }
            }

            public override bool Verify(IReadOnlyDictionary<string, string> commandOptions)
            {
                ParameterArray = commandOptions.Cast<object>().ToArray();
                return commandOptions.Values.All(value => !string.IsNullOrEmpty(value));
            }
        };//SetAction
    }
}
