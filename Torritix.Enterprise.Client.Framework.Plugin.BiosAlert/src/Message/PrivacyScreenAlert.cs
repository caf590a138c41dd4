using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    /// <summary>
    /// Provides alerts if the Privacy Screen fails
    /// </summary>
    internal class PrivacyScreenAlert : MessageBase
    {
        /// <summary>
        /// Provides a decode of the PrivacyScreenUserMessageDataLayout data
        /// layout Word[1]
        /// </summary>
        [Flags]
        private enum PrivacyScreenCause : ushort
        {
            /// <summary>
            /// Plain values 1 and 2 despite Flags; both bits set gives 3, which matches neither
            /// name.
            /// </summary>
            PrivacyScreenIsOff = 1,
            PrivacyScreenIsOn = 2,
        }

        /// <summary>
        /// Provides a decode of the PrivacyScreenUserMessageDataLayout data
        /// layout Word[0] and Word[1]
        /// </summary>
        private static class PrivacyScreenUserMessageDataLayout
        {
            /// <summary>
            /// Word 1 holds the cause; DataSize is the expected word count, but nothing here checks
            /// the array length against it.
            /// </summary>
            public static readonly int Category = 0;
            public static readonly int Cause = 1;
            public static readonly int DataSize = 2;
        }
        /// <summary>
        /// Describes the cause of the message to be reported
        /// </summary>
        public override Enum Cause { get { return (PrivacyScreenCause)Data[PrivacyScreenUserMessageDataLayout.Cause]; } }

        /// <summary>
        /// Contains the full message to display
        /// </summary>
        public override string Message { get { return StringFinder.FindStringResource(Cause); } }

        /// <summary>
        /// Initializes a new instance of the PrivacyScreenAlert class.
        /// </summary>
        /// <param name="data"></param>
        internal PrivacyScreenAlert(ushort[] data) : base(data) { }

    }
}
