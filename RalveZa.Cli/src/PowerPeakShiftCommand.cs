/*
 * Changes one weekday's peak-shift schedule: the command always hands back its single update
 * action, which needs all five options. GetCommandAction calls the action's Verify, which checks
 * the options against the shared rule. Verify then parses the day, the state and three
 * hours:minutes times, and stores them in ParameterArray in a fixed order. DoAction reads that
 * array by position, so Verify must succeed first. DoAction then reads the current peak-shift data
 * through the ISystemPowerConfiguration contract, edits the chosen day's entry and writes the
 * whole object back.
 */
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using RalveZa.Cli.Exceptions;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace RalveZa.Cli
{
    internal class PowerPeakShiftCommand : BaseCommand
    {
        public const string COMMAND_NAME = "peakshiftdailyconfiguration";

        private const string OPTION_DAY = "day";
        private const string OPTION_STATE = "state";
        private const string OPTION_STARTTIME = "starttime";
        private const string OPTION_ENDTIME = "endtime";
        private const string OPTION_CHARGESTARTTIME = "chargestarttime";

        private static readonly CommandOption _Day = new CommandOption(OPTION_DAY, true, true, "monday|tuesday|wednesday|thursday|friday|saturday|sunday");
        private static readonly CommandOption _State = new CommandOption(OPTION_STATE, true, true, "enabled|disabled");
        private static readonly CommandOption _StartTime = new CommandOption(OPTION_STARTTIME, true, true, "hours:minutes");
        private static readonly CommandOption _EndTime = new CommandOption(OPTION_ENDTIME, true, true, "hours:minutes");
        private static readonly CommandOption _ChargeStartTime = new CommandOption(OPTION_CHARGESTARTTIME, true, true, "hours:minutes");
        /// <summary>
        /// One rule covers all five options, and the update action is built with it. Verify
        /// consults this rule before it parses any value.
        /// </summary>
        private static readonly CommandOptionRule _configurationRule = new CommandOptionRule(
            new HashSet<CommandOption>
            {
                    _Day,
                    _State,
                    _StartTime,
                    _EndTime,
                    _ChargeStartTime
            }
        );
        /// <summary>
        /// Only the "day" key is mapped to an action, so a command line without a day option cannot
        /// reach UpdatePeakShiftAction.
        /// </summary>
        public PowerPeakShiftCommand() : base(
            COMMAND_NAME,
            new Dictionary<string, ICommandAction>
            {
                {OPTION_DAY, new UpdatePeakShiftAction()}
            })
        {

        }
        /// <summary>
        /// Returns the first registered action whose key is among the options and whose Verify
        /// passes. A Verify that returns false becomes InvalidValueProvidedException with the help
        /// text for that key. Exceptions thrown inside Verify pass through unchanged.
        /// </summary>
        public override ICommandAction GetCommandAction(Dictionary<string, string> commandOptions)
        {
            if (commandOptions == null)
            {
                throw new NoOptionProvidedException(Help(null));
            }

            foreach (var action in CommandActions)
            {
                if (commandOptions.Keys.Contains(action.Key))
                {
                    if (action.Value.Verify(commandOptions))
                    {
                        return action.Value;
                    }
                    else
                    {
                        throw new InvalidValueProvidedException(COMMAND_NAME, Help(action.Key));
                    }
                }
            }

            // No registered key was present, so the first supplied option is reported as the
            // unrecognised one.
            throw new InvalidOptionProvidedException(commandOptions.First().Key, Help(null));
        }

        private class UpdatePeakShiftAction : BaseAction
        {
            /// <summary>
            /// Each MinutesEnum value v allows the minute v*15. VerifyTimeSetting checks parsed
            /// minutes against this set and divides by TICK to get the enum value back.
            /// </summary>
            private static IEnumerable<int> _ValidEnums = ((MinutesEnum[])Enum.GetValues(typeof(MinutesEnum))).Select(x => (int)x* TICK);

            private const int TICK = 15;

            public UpdatePeakShiftAction() : base(_configurationRule)
            { }

            [ExcludeFromCodeCoverage]
            public override ReturnCodes DoAction()
            {
                var peakShift = (PeakShift)InvokeContractMethod("ISystemPowerConfiguration", "GetPeakShiftInformation");
                // A null result or any error other than Success counts as the platform not
                // supporting peak shift.
                if (peakShift == null || peakShift.Error != ErrorEnum.Success)
                {
                    throw new UnsupportedSettingException("PeakShift not supported");
                }

                // ParameterArray[0] is the DayOfWeek parsed in Verify and is used as the key into
                // the daily settings.
                var peakShiftDailySetting = peakShift.DailySettings[(DayOfWeek)ParameterArray[0]];
                var defaultTimeSetting = new TimeSetting();
                // When the state is disabled, all three times are replaced by a default
                // TimeSetting and the supplied times are ignored. Verify still requires those
                // times to be well formed.
                peakShiftDailySetting.StartTime = (bool)ParameterArray[1] ? (TimeSetting)ParameterArray[2] : defaultTimeSetting;
                peakShiftDailySetting.EndTime = (bool)ParameterArray[1] ? (TimeSetting)ParameterArray[3] : defaultTimeSetting;
                peakShiftDailySetting.ChargeTime = (bool)ParameterArray[1] ? (TimeSetting)ParameterArray[4] : defaultTimeSetting;

                // The full PeakShift object is sent back, not just the edited day, so the other
                // days keep the values that were just read.
                if ((ErrorEnum)InvokeContractMethod("ISystemPowerConfiguration", "SetPeakShiftInformation", peakShift) != ErrorEnum.Success)
                {
                    return ReturnCodes.Failure;
                }
                else
                {
                    return ReturnCodes.Success;
                }
            }

            /// <summary>
            /// Besides returning true or false, Verify throws InvalidValueProvidedException for a
            /// bad day, state or time, and fills ParameterArray as [day, enabled flag, start, end,
            /// charge start] for DoAction.
            /// </summary>
            public override bool Verify(IReadOnlyDictionary<string, string> commandOptions)
            {
                if(!this.CommandOptionRule.Verify(commandOptions))
                {
                    return false;
                }

                DayOfWeek day;
                // Parsing ignores case, so "Monday" and "MONDAY" both give DayOfWeek.Monday.
                if (!Enum.TryParse(commandOptions[OPTION_DAY], true, out day))
                {
                    throw new InvalidValueProvidedException("Given day is not supported");
                }

                if (!commandOptions[OPTION_STATE].Equals("enabled", StringComparison.OrdinalIgnoreCase) && !commandOptions[OPTION_STATE].Equals("disabled", StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidValueProvidedException("Given state is not supported");
                }
                var startTimeSetting = VerifyTimeSetting(OPTION_STARTTIME, commandOptions[OPTION_STARTTIME]);
                var endTimeSetting = VerifyTimeSetting(OPTION_ENDTIME, commandOptions[OPTION_ENDTIME]);
                var chargeTimeSetting = VerifyTimeSetting(OPTION_CHARGESTARTTIME, commandOptions[OPTION_CHARGESTARTTIME]);

                // The state is reduced to a bool here; index 1 is what DoAction tests to choose
                // between the given times and the defaults.
                ParameterArray = new Object[] {
                    day,
                    commandOptions[OPTION_STATE].Equals("enabled", StringComparison.OrdinalIgnoreCase) ? true : false,
                    startTimeSetting,
                    endTimeSetting,
                    chargeTimeSetting
                };
                return true;
            }

            private TimeSetting VerifyTimeSetting(string option, string str)
            {
                // Exactly one colon is required, so "7:15" passes this check while "715" and
                // "07:15:00" fail.
                var items = str.Split(':');
                if (items.Length != 2)
                {
                    throw new InvalidValueProvidedException("Given " + option + " " + str + " should be in the format <hours:minutes>, ie: 00:00");
                }

                int hours = 0;
                try
                {
                    hours = Convert.ToInt32(items[0]);
                    // A hours value outside 0 to 23 throws FormatException on purpose, so
                    // non-numeric text and out-of-range numbers get the same message in the catch
                    // below.
                    if (hours < 0 || hours > 23)
                    {
                        throw new FormatException();
                    }
                }
                catch (FormatException)
                {
                    throw new InvalidValueProvidedException("Given " + option + " " + str + " hours should be in the range 0 ~ 23");
                }

                int minutes = 0;
                try
                {
                    minutes = Convert.ToInt32(items[1]);
                    // Only minutes found in _ValidEnums are accepted; "14:20" fails here because
                    // 20 is not a multiple of 15.
                    if (!_ValidEnums.Contains(minutes))
                    {
                        throw new FormatException();
                    }
                }
                catch (FormatException)
                {
                    throw new InvalidValueProvidedException("Given " + option + " " + str + " minutes should be <00|15|30|45>");
                }

                // For example, "14:30" gives hours 14 and minutes 30, and 30 / 15 = 2 is cast to
                // MinutesEnum.
                return new TimeSetting(hours, (MinutesEnum)(byte)(minutes / TICK));
            }
        }
    }
}
