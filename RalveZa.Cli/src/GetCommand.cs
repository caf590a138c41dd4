using System.Collections.Generic;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using RalveZa.Cli.Exceptions;

namespace RalveZa.Cli
{
    /// <summary>
    /// Lists settings and their values: all of them, or those of the categories ("-Power") and settings
    /// ("-Power.ChargingMode") given as options.
    /// </summary>
    internal sealed class GetCommand : BaseCommand
    {
        public const string COMMAND_NAME = "get";
        private const string OPTION_SETTINGS = "settings";

        public GetCommand() : base(COMMAND_NAME, new Dictionary<string, ICommandAction>
        {
            { OPTION_SETTINGS, new GetSettingsAction() },
        })
        {
        }

        public override ICommandAction GetCommandAction(Dictionary<string, string> commandOptions)
        {
            ICommandAction action = CommandActions[OPTION_SETTINGS];
            if (!action.Verify(commandOptions))
            {
                throw new InvalidOptionSyntaxException("Options of /get take no value." + Help());
            }

            return action;
        }

        private class GetSettingsAction : SettingsAction
        {
            public GetSettingsAction() : base(null)
            {
            }

            public override string Help()
            {
                return "[-<Category>|-<Category.Setting> ...]";
            }

            public override ReturnCodes DoAction()
            {
                IEnumerable<SettingsItem> items = ParameterArray == null
                    ? GetAllItems()
                    : ParameterArray.Cast<string>().SelectMany(name => name.Contains('.') ? new[] { GetItemIgnoreCase(name) } : GetItemListByCategory(name));

                return HandleResultFromPlugins("ISettings", items.Where(item => item != null).ToList());
            }

            /// <summary>
            /// No options lists every setting; otherwise each option is a flag naming a category or a setting.
            /// </summary>
            public override bool Verify(IReadOnlyDictionary<string, string> commandOptions)
            {
                if (commandOptions == null)
                {
                    ParameterArray = null;
                    return true;
                }

                ParameterArray = commandOptions.Keys.ToArray();
                return commandOptions.Values.All(value => value == null);
            }
        };//GetSettingsAction
    }
}
