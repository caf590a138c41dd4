using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    /// <summary>
    /// Generates messages related to the docking station
    /// </summary>
    internal class DockAlert : UserMessage
    {
        /// <summary>
        /// Bit mask looked up as one value, so two causes set together look up their combined name.
        /// </summary>
        [Flags]
        private enum DockCause : ushort
        {
            UnknownGenericProblem = 1 << 0,
            UsbConfiguration = 1 << 1,
            AudioConfiguration = 1 << 2,
            VideoConfiguration = 1 << 3,
            IOPortConfiguration = 1 << 4,
            MediaBay = 1 << 5,
            AttachedDeviceProblem = 1 << 6,
            UsbOverCurrent = 1 << 7,
            DeviceIncompatibility = 1 << 8,
            BatteryCannotPowerDockingStation = 1 << 9,
        }

        /// <summary>
        /// Only AttachPowerAdapterToDockingStation yields text; the other remedy bits are decoded
        /// but give no message.
        /// </summary>
        [Flags]
        private enum DockRemedy : ushort
        {
            ReseatSystemInfo2 = 1 << 0,
            ReseatInfo2Device = 1 << 1,
            ReseatCauseDevice = 1 << 2,
            RemoveCauseDevice = 1 << 3,
            AttachPowerAdapterToDockingStation = 1 << 4,
        }

        /// <summary>
        /// Gets the cause of the problem that occurred in the dock
        /// </summary>
        public override Enum Cause { get { return (DockCause)Data[UserMessageDataLayout.Cause]; } }

        /// <summary>
        /// Gets a string describing the problem, and the action needed to resolve it.
        /// </summary>
        public override string Message
        {
            get
            {
                // An empty lookup for an unmapped cause suppresses the whole message, remedy
                // included.
                string result = StringFinder.FindStringResource(Cause);
                if (!string.IsNullOrEmpty(result))
                {
                    string remedy = ProcessDockRemedy(Data);
                    return result + " " + remedy;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Initializes a new instance of the DockAlert class.
        /// </summary>
        /// <param name="data"></param>
        internal DockAlert(ushort[] data) : base(data) { }

        private string ProcessDockRemedy(ushort[] data)
        {
            string result = string.Empty;
            DockRemedy originalRemedy = (DockRemedy)data[UserMessageDataLayout.Remedy];
            if (originalRemedy.HasFlag(DockRemedy.AttachPowerAdapterToDockingStation))
            {
                result = StringFinder.FindStringResource(DockRemedy.AttachPowerAdapterToDockingStation);
            }
            return result;
        }
    }
}
