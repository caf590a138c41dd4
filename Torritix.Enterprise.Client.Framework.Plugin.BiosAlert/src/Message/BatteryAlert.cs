using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    /// <summary>
    /// Generates reports of battery conditions reported by BIOS
    /// </summary>
    internal class BatteryAlert : UserMessage
    {
        /// <summary>
        /// The cause word is a bit mask, but messages are looked up by the whole value, so two bits
        /// set at once look up their combined name.
        /// </summary>
        [Flags]
        internal enum BatteryCause : ushort
        {
            BatteryUnknown = 1 << 0,
            CommunicationIssue = 1 << 1,
            HealthGood_Caution1 = 1 << 2,       // CAUTION 1: Battery is OK but has reached the low point.
            HealthFair_Caution2 = 1 << 3,       // CAUTION 2: Battery is weak and we advise you to replace it.
            HealthPoor_Replace = 1 << 4,      // Battery is functioning but near its “end of life”. System may soon require immediate shut down.
            HealthError_PermFail = 1 << 5,  // FATAL: Battery has an error state, please read SSA for the specific error.
            ReserveBatteryInsufficiantPower = 1 << 6,
            UnsupportedBatterySlice = 1 << 7,
        }

        /// <summary>
        /// Initializes a new instance of the BatteryAlert class.
        /// </summary>
        /// <param name="data"></param>
        internal BatteryAlert(ushort[] data) : base(data) { }

        /// <summary>
        /// Gets a reason that the battery cannot be used, and an action to take to repair
        /// it.
        /// </summary>
        public override Enum Cause { get { return (BatteryCause)Data[UserMessageDataLayout.Cause]; } }

        /// <summary>
        /// Resolves to empty when the cause is BatteryUnknown but the category is not one of the
        /// three battery categories.
        /// </summary>
        public override string Message
        {
            get
            {
                // Initialized empty so the unknown-cause path with an unexpected category still
                // returns a non-null string.
                string result = string.Empty; ;
                // If the alert type is unknown, find a unique error message for the type who's cause might be unknown
                if (((BatteryCause)Cause) == BatteryCause.BatteryUnknown)
                {
                    // Unknown causes get a per-category string because the generic cause text
                    // cannot tell which battery is meant.
                    switch (Category)
                    {
                        case UserMessageCategory.NotebookBattery:
                            result = StringFinder.FindStringResource("NotebookBatteryUnknown");
                            break;
                        case UserMessageCategory.SliceBattery:
                            result = StringFinder.FindStringResource("SliceBatteryUnknown");
                            break;
                        case UserMessageCategory.DualBattery:
                            result = StringFinder.FindStringResource("DualBatteryUnknown");
                            break;
                    }
                }
                else
                {
                    // If it's not unknown, use the standard cause
                    result = StringFinder.FindStringResource(Cause);
                }
                return result;
            }
        }
    }

}
