using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RalveZa.Cli.Exceptions;

namespace RalveZa.Cli
{
    /// <summary>
    /// Command Audio class. Implement the options for the command.
    /// Use to sync the audio feature's data from the server side.
    /// </summary>
    sealed internal class AudioCommand : BaseCommand
    {
        public const string COMMAND_NAME = "audio";

        /// <summary>
        /// Option: syncserverdata
        /// </summary>
        private const string OPTION_SYNC_SERVER_DATA = "syncserverdata";

        /// <summary>
        /// Option name: type
        /// </summary>
        private const string OPTION_TYPE = "type";

        /// <summary>
        /// show helper text or not
        /// </summary>
        private const bool SHOW_HELPER = false;

        /// <summary>
        /// Option SyncServerData
        /// </summary>
        private static readonly CommandOption _SyncServerData = new CommandOption(OPTION_SYNC_SERVER_DATA);

        /// <summary>
        /// Option Type
        /// </summary>
        private static readonly CommandOption _Type = new CommandOption(OPTION_TYPE, valueRequired: true, valueDescription: "Sync Type");

        /// <summary>
        /// Command option rule of _SyncServerData, using to verify whether the option for this command is correct.
        /// </summary>
        private static readonly CommandOptionRule _SyncServerDataRule = new CommandOptionRule(new HashSet<CommandOption>() { _SyncServerData, _Type });

        /// <summary>
        /// Constructor, calling base constructor with command name and dictionary.
        /// </summary>
        public AudioCommand()
            : base(COMMAND_NAME,
                   new Dictionary<string, ICommandAction>()
                   {
                        { OPTION_SYNC_SERVER_DATA, new SyncServerDataAction() }
                   })
        {
        }

        /// <inheritdoc/>
        public override ICommandAction GetCommandAction(Dictionary<string, string> commandOptions)
        {
            if (null == commandOptions)
            {
                // An empty message is passed here, unlike AppPerformanceCommand, which passes a
                // message text.
                throw new NoOptionProvidedException(string.Empty);
            }

            // Based on the option to find the corresponding action, and use Verify to verify whether the action and commandOptions are matched, 
            // during the verification it will pass request with parameters to Audio feature to check the given option is supported and the value of option is accepted or not.
            foreach (KeyValuePair<string, ICommandAction> action in CommandActions)
            {
                // Only "syncserverdata" selects the action; "-type" on its own falls through to
                // the invalid-option exception below.
                if (commandOptions.Keys.Contains(action.Key))
                {
                    if (action.Value.Verify(commandOptions))
                    {
                        return action.Value;
                    }
                    
                    // If Verify return false, might either option or its value is wrong and since we find the option we throws the exception with its options help info.
                    throw new InvalidValueProvidedException(action.Key, string.Empty);
                }
            }

            // Throw exception if no matched option is found.
            throw new InvalidOptionProvidedException(commandOptions.First().Key, string.Empty);
        }

        /// <summary>
        /// Action class for sync server data class that Inherit from BaseAction.
        /// </summary>
        class SyncServerDataAction : BaseAction
        {
            /// <summary>
            /// Constructor, calling parent constructor with given the command option rule which can verify whether "syncserverdata" option and its argument is provided in correct form.
            /// </summary>
            public SyncServerDataAction()
                : base(_SyncServerDataRule)
            {
            }

            [ExcludeFromCodeCoverage]
            /// <inheritdoc/>
            public override ReturnCodes DoAction()
            {
                // The single "type" value is passed as a string; the method is resolved by name
                // and a parameter count of 1.
                return Invoke("IAudio", "SyncServerData", ParameterArray);
            }

            /// <inheritdoc/>
            public override bool Verify(IReadOnlyDictionary<string, string> commandOptions)
            {
                if (!CommandOptionRule.Verify(commandOptions))
                {
                    return false;
                }

                ParameterArray = new object[1];
                // The rule has already passed, and _Type is marked as required and needing a
                // value, so the key is present and non-empty.
                ParameterArray[0] = commandOptions[OPTION_TYPE];
                return true;
            }
        }
    }
}
