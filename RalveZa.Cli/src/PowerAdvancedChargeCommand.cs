/*
 * Checks and applies one weekday's advanced-charge schedule from the options day, state, starttime
 * and endtime. GetCommandAction finds the registered option key among the supplied options and
 * asks the nested action to verify them. Verify parses the four values and stores them in
 * ParameterArray in a fixed order. DoAction reads that array by index, builds a settings entry for
 * the day and sends it through the system power configuration contract. Verify must therefore
 * succeed before DoAction runs, or the array does not hold the parsed values.
 */
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RalveZa.Cli.Exceptions;

namespace RalveZa.Cli
{
    internal sealed class PowerAdvancedChargeCommand : BaseCommand
    {
        public const string COMMAND_NAME = "advancedchargeconfiguration";
        private const string OPTION_DAY = "day";
        private const string OPTION_STATE = "state";
        private const string OPTION_STARTTIME = "starttime";
        private const string OPTION_ENDTIME = "endtime";
        private static readonly CommandOption _Day = new CommandOption(OPTION_DAY, true, true, "monday|tuesday|wednesday|thursday|friday|saturday|sunday");
        private static readonly CommandOption _State = new CommandOption(OPTION_STATE, true, true, "enabled|disabled");
        private static readonly CommandOption _StartTime = new CommandOption(OPTION_STARTTIME, true, true, "hours:minutes");
        private static readonly CommandOption _EndTime = new CommandOption(OPTION_ENDTIME, true, true, "hours:minutes");
        /// <summary>
        /// One rule groups all four options; the action checks it first in Verify, before any value
        /// is parsed.
        /// </summary>
        private static readonly CommandOptionRule _configurationRule = new CommandOptionRule(new HashSet<CommandOption> { _Day, _State, _StartTime, _EndTime });

        /// <summary>
        /// Only the day key is registered, so its presence selects the update action; the other
        /// three options are read by that action.
        /// </summary>
        public PowerAdvancedChargeCommand() : base(COMMAND_NAME, new Dictionary<string, ICommandAction>
        {
            { OPTION_DAY, new UpdateAdvancedChargeAction() },
        })
        {

        }

        public override ICommandAction GetCommandAction(Dictionary<string, string> commandOptions)
        {
            if (commandOptions == null)
            {
                throw new NoOptionProvidedException(Help());
            }

            // The first registered key found among the options decides the action. If Verify
            // returns false, a value error with help for that key is thrown; Verify can also throw
            // its own value errors with more specific messages.
            foreach (var cmd in CommandActions)
            {
                if (commandOptions.Keys.Contains(cmd.Key))
                {
                    if (cmd.Value.Verify(commandOptions))
                    {
                        return cmd.Value;
                    }
                    else
                    {
                        throw new InvalidValueProvidedException(COMMAND_NAME, Help(cmd.Key));
                    }
                }
            }

            // Reached when no registered key was supplied; the first supplied key is reported.
            // With an empty dictionary, First() throws InvalidOperationException instead.
            throw new InvalidOptionProvidedException(commandOptions.First().Key, Help());
        }

        private class UpdateAdvancedChargeAction : BaseAction
        {
            private const int TICK = 15;
            /// <summary>
            /// Each MinutesEnum value times TICK is an allowed minute value; for example, a member
            /// with value 2 allows 30 minutes. The Select is deferred, so the mapping is recomputed
            /// on every Contains call.
            /// </summary>
            private static IEnumerable<int> _ValidEnums = ((MinutesEnum[])Enum.GetValues(typeof(MinutesEnum))).Select(x => (int)x * TICK);

            public UpdateAdvancedChargeAction() : base(_configurationRule)
            {
            }

            [ExcludeFromCodeCoverage]
            public override ReturnCodes DoAction()
            {
                // ParameterArray holds [0] the DayOfWeek, [1] true when enabled, [2] the start and
                // [3] the end TimeSpan. The entry is keyed by that day.
                AdvancedChargeDailySettings dailySet = new AdvancedChargeDailySettings((DayOfWeek)ParameterArray[0]);
                {
                    // When the state is disabled, both times become default(TimeSpan), which is
                    // 00:00, and the parsed times are discarded.
                    dailySet.StartTime = (bool)ParameterArray[1] ? (TimeSpan)ParameterArray[2] : default;
                    dailySet.EndTime = (bool)ParameterArray[1] ? (TimeSpan)ParameterArray[3] : default;

                    AdvancedCharge ac = new AdvancedCharge();
                    // Only the chosen day is written into DailySettings, so one call changes one
                    // day's entry.
                    ac.DailySettings[dailySet.DayOfWeek] = dailySet;

                    // Any result other than Success from the service counts as failure; no detail
                    // is passed on.
                    if ((ErrorEnum)InvokeContractMethod("ISystemPowerConfiguration", "SetAdvancedChargeInformation", ac) != ErrorEnum.Success)
                    {
                        return ReturnCodes.Failure;
                    }
                }
                return ReturnCodes.Success;
            }

            /// <summary>
            /// A failed rule check returns false, so the caller throws with help text. A bad day,
            /// state or time throws at once with a message naming the bad value.
            /// </summary>
            public override bool Verify(IReadOnlyDictionary<string, string> commandOptions)
            {
                if (!CommandOptionRule.Verify(commandOptions))
                {
                    return false;
                }

                // The match ignores case, so "Monday" and "MONDAY" both parse. Enum.TryParse also
                // accepts numeric text, so "1" yields Monday.
                if (!Enum.TryParse(commandOptions[OPTION_DAY], true, out DayOfWeek dayOfWeek))
                {
                    throw new InvalidValueProvidedException("Given day is not supported");
                }
                if (!(commandOptions[OPTION_STATE].Equals("enabled", StringComparison.OrdinalIgnoreCase) || commandOptions[OPTION_STATE].Equals("disabled", StringComparison.OrdinalIgnoreCase)))
                {
                    throw new InvalidValueProvidedException("Given state is not supported");
                }
                // Both times are parsed and checked even when the state is disabled, so a disabled
                // entry still needs valid times.
                var st = VerifyTimeSpan(OPTION_STARTTIME, commandOptions[OPTION_STARTTIME]);
                var et = VerifyTimeSpan(OPTION_ENDTIME, commandOptions[OPTION_ENDTIME]);
                ParameterArray = new object[] { dayOfWeek, commandOptions[OPTION_STATE].Equals("enabled", StringComparison.OrdinalIgnoreCase) ? true : false, st, et };

                return true;
            }

            /// <summary>
            /// Parses exactly two-digit hours, a colon and two-digit minutes, then checks that the
            /// minutes are among the allowed multiples of TICK.
            /// </summary>
            private TimeSpan VerifyTimeSpan(string option, string str)
            {
                TimeSpan timespan;
                try
                {
                    timespan = TimeSpan.ParseExact(str, "hh\\:mm", null);
                }
                catch (OverflowException)
                {
                    // An out-of-range component, such as hour 25, raises OverflowException. This
                    // catch must come before the general one, which would otherwise take it.
                    throw new InvalidValueProvidedException("Given " + option + " " + str + " time should be in the range 00:00 ~ 23:45");
                }
                catch (Exception)
                {
                    // Any other parse failure, such as non-digit text, is reported as a format
                    // error.
                    throw new InvalidValueProvidedException("Given " + option + " " + str + " should be in the format <hours:minutes>, ie: 00:00");
                }
                // A time that parses still fails here unless its minute part equals some
                // MinutesEnum value times 15.
                if (!_ValidEnums.Contains(timespan.Minutes))
                {
                    throw new InvalidValueProvidedException("Given " + option + " " + str + " minutes should be <00|15|30|45>");
                }

                return timespan;
            }
        };//UpdateAdvancedChargeAction
    }
}
