/*
 * Wraps a feature status-change event created by ParseStatusChange. The event code from the
 * payload becomes the Cause enum, and Cause is translated to message text through the string
 * resources.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    /// <summary>
    /// Reports when the status of a feature has changed
    /// </summary>
    public class StatusChange : MessageBase
    {
        private static class StatusChangeDataLayout
        {
            /// <summary>
            /// This field has no initializer, so it holds 0. The event code is therefore read from
            /// word 0, the same word the base Category reads.
            /// </summary>
            public static readonly int EventCode;
        };

        public enum StatusChangeEventCode : ushort
        {
            KB_ILLUMINATION_OFF = 481,
            KB_ILLUMINATION_ON = 482,
            KB_ILLUMINATION_AUTO = 483,
            KB_ILLUMINATION_25P = 746,
            KB_ILLUMINATION_50P = 747,
            KB_ILLUMINATION_75P = 748,
            KB_ILLUMINATION_100P = 758,
            LuxbelowThreshold_6B4 = 0x6B4,
            LuxbelowThreshold_0LUXDisableALSPLS_6BE = 0x6BE,
        }

        /// <summary>
        /// Initializes a new instance of the StatusChange class.
        /// </summary>
        /// <param name="data"></param>
        public StatusChange(ushort[] data) : base(data) { }

        /// <summary>
        /// Uses the type name instead of Category, giving a value such as
        /// StatusChange.KB_ILLUMINATION_ON.
        /// </summary>
        public override string FriendlyName { get { return string.Format("{0}.{1}", GetType().Name, Cause); } }

        /// <summary>
        /// A code outside the enum still casts, and its name then renders as the number.
        /// </summary>
        public override Enum Cause { get { return (StatusChangeEventCode)Data[StatusChangeDataLayout.EventCode]; } }

        public override string Message { get { return StringFinder.FindStringResource(Cause); } }
    }
}
