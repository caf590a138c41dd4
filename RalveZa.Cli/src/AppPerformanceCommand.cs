using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RalveZa.Cli.Exceptions;

namespace RalveZa.Cli
{
    /// <summary>
    /// Command AppPerformance class. Implement the options for the command.
    /// Use to make application adaptive to increase the performance.
    /// </summary>
    sealed internal class AppPerformanceCommand : BaseCommand
    {
        public const string COMMAND_NAME = "appperformance";

        /// <summary>
        /// Option: restoretodefault
        /// </summary>
        private const string OPTION_RESTORE_TO_DEFAULT = "restoretodefault";

        /// <summary>
        /// Option Restore to default
        /// </summary>
        private static readonly CommandOption _RestoreToDefault = new CommandOption(OPTION_RESTORE_TO_DEFAULT);

        /// <summary>
        /// Command option rule of restore to default, using to verify whether the option for this command is correct.
        /// </summary>
        private static readonly CommandOptionRule _RestoreToDefaultRule = new CommandOptionRule(new HashSet<CommandOption>() { _RestoreToDefault });

        /// <summary>
        /// Constructor, calling base constructor with command name and dictionary.
        /// </summary>
        public AppPerformanceCommand()
            : base(COMMAND_NAME,
                   new Dictionary<string, ICommandAction>()
                   {
                       { OPTION_RESTORE_TO_DEFAULT, new RestoreToDefaultAction() },
                   })
        {
        }

        /// <inheritdoc/>
        public override ICommandAction GetCommandAction(Dictionary<string, string> commandOptions)
        {
            if (null == commandOptions)
            {
                // Options are null only when the command was given with no arguments after it, so
                // this is reached for a bare "/appperformance".
                throw new NoOptionProvidedException("This feature no longer exists.");
            }

            //based on the option to find the corresponding action, and use Verify to verify whether the action and commandOptions are matched, 
            //during the verification it will pass request with parameters to AppPerformance feature to check the given option is supported 
            //and the value of option is accepted or not.
            foreach (KeyValuePair<string, ICommandAction> action in CommandActions)
            {
                // The first action whose key appears among the options wins; any other options are
                // left for that action's rule to reject.
                if (commandOptions.Keys.Contains(action.Key))
                {
                    // Verify also fills ParameterArray, so it must run before DoAction is called
                    // on the returned action.
                    if (action.Value.Verify(commandOptions))
                    {
                        return action.Value;
                    }
                    //if Verify return false, might either option or its value is wrong and since we find the option we throws the exception with its options help info.
                    throw new InvalidValueProvidedException(action.Key, Help(action.Key));
                }
            }

            //throw exception if no matched option is found.
            throw new InvalidOptionProvidedException(commandOptions.First().Key, "This feature no longer exists.");
        }

        /// <summary>
        /// Action class for RestoreToDefault Class that Inherit from BaseAction.
        /// </summary>
        private class RestoreToDefaultAction : BaseAction
        {
            /// <summary>
            /// Constructor, calling parent constructor(base class) with given the command option rule which can verify whether restoretodefault option 
            /// and its argument is provided in a correct form.
            /// </summary>
            public RestoreToDefaultAction()
                : base(_RestoreToDefaultRule)
            {
            }

            [ExcludeFromCodeCoverage]
            /// <inheritdoc/>
            public override ReturnCodes DoAction()
            {
                // With an empty ParameterArray the contract method is looked up by name with zero
                // parameters.
                return Invoke("IAppPerformance", "RestoreToDefault", ParameterArray);
            }

            /// <inheritdoc/>
            public override bool Verify(IReadOnlyDictionary<string, string> commandOptions)
            {
                if (!CommandOptionRule.Verify(commandOptions))
                {
                    return false;
                }

                // An empty array rather than null, because InvokeContractMethod reads
                // ParameterArray.Length.
                ParameterArray = new object[0];
                return true;
            }
        }
    }
}
