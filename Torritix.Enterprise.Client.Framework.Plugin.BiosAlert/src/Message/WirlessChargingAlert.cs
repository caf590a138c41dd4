using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    /// <summary>
    /// This class is used to check the wireless charging status change in the notebook system and returns appropriate SMBIOS message to reader.
    /// </summary>
    internal class WirlessChargingAlert : MessageBase
    {
        /// <summary>
        /// Single bits; a value with both bits set looks up the combined name rather than either
        /// message.
        /// </summary>
        [Flags]
        internal enum WirelessChargingCause : ushort
        {
            WirelessChargingThermalIssue = 1 << 0,
            WirelessChargingCoilOffset = 1 << 1,
        }

        /// <summary>
        /// Provides a decode of the WirelessChargingUserMessageDataLayout data layout Word[0], Word[1]
        /// </summary>
        private static class WirelessChargingUserMessageDataLayout
        {
            /// <summary>
            /// Word 1 holds the cause; DataSize is not validated against the array.
            /// </summary>
            public static readonly int Category = 0;
            public static readonly int Cause = 1;
            public static readonly int DataSize = 2;
        }

        /// <summary>
        /// Describes the cause of the message to be reported
        /// </summary>
        public override Enum Cause { get { return (WirelessChargingCause)Data[WirelessChargingUserMessageDataLayout.Cause]; }}

        /// <summary>
        /// Contains the full message to display
        /// </summary>
        public override string Message { get { return StringFinder.FindStringResource(Cause); } }

        /// <summary>
        /// Initializes a new instance of the WirlessChargingAlert class.
        /// </summary>
        /// <param name="data"></param>
        internal WirlessChargingAlert(ushort[] data) : base(data) { }
    }
}
