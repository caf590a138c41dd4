using System;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    /// <summary>
    /// Fan Failure alerts
    /// </summary>
    internal class FanFailureAlert : MessageBase
    {
        /// <summary>
        /// Provides a decoding of the FanFailureUserMessageDataLayout data
        /// layout Word[1].
        /// </summary>
        [Flags]
        private enum FanFailureCause : ushort
        {
            /// <summary>
            /// Single bits, but Message compares for equality, so a mask with two bits set, such as
            /// 3, gets no text.
            /// </summary>
            MinimalCpuFanFailure = 1,
            MinimalGpuFanFailure = 2,
            CatastrophicFanFailure = 4
        }

        /// <summary>
        /// Provides a decode of the FanFailureUserMessageDataLayout data
        /// layout Word[0] and Word[1]
        /// </summary>
        private static class FanFailureUserMessageDataLayout
        {
            /// <summary>
            /// Word 1 holds the cause; DataSize is descriptive and enforced nowhere in this class.
            /// </summary>
            public static readonly int Category = 0;
            public static readonly int Cause = 1;
            public static readonly int DataSize = 2;
        }

        /// <summary>
        /// Describes the cause of the message to be reported
        /// </summary>
        public override Enum Cause { get { return (FanFailureCause)Data[FanFailureUserMessageDataLayout.Cause]; } }

        /// <summary>
        /// Contains the full message to display
        /// </summary>
        public override string Message
        {
            get
            {
                // Stays empty for combined or unknown cause values, so callers can see an empty
                // string instead of an exception.
                string result = string.Empty;
                if (((FanFailureCause)Cause) == FanFailureCause.MinimalCpuFanFailure)
                {
                    result = StringFinder.FindStringResource(FanFailureCause.MinimalCpuFanFailure);
                }
                else if (((FanFailureCause)Cause) == FanFailureCause.MinimalGpuFanFailure)
                {
                    result = StringFinder.FindStringResource(FanFailureCause.MinimalGpuFanFailure);
                }
                else if (((FanFailureCause)Cause) == FanFailureCause.CatastrophicFanFailure)
                {
                    result = StringFinder.FindStringResource(FanFailureCause.CatastrophicFanFailure);
                }
                return result;
            }
        }

        /// <summary>
        /// Initializes a new instance of the FanFailureAlert class.
        /// </summary>
        /// <param name="data"></param>
        internal FanFailureAlert(ushort[] data) : base(data) { }
    }
}
