using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    /// <summary>
    /// Provides alerts when the Turbo Mode changes
    /// </summary>
    internal class UsttModeChangeAlert : MessageBase
    {
        /// <summary>
        /// Provides decode of the the UsttModeChangeUserMessageDataLayoutdata layout Word[1]
        /// </summary>
        [Flags]
        private enum UsttModeCause : ushort
        {
            /// <summary>
            /// Same pattern as the privacy screen: 1 and 2 are single states, and any other value
            /// looks up by its number.
            /// </summary>
            TurboModeIsOff = 1,
            TurboModeIsOn = 2,
        }

        /// <summary>
        /// Provides a decode of the the UsttModeChangeUserMessageDataLayout data layout Word[0] and Word[1]
        /// </summary>
        private static class UsttModeChangeUserMessageDataLayout
        {
            /// <summary>
            /// Word 1 holds the cause; DataSize is not checked, so an array shorter than two words
            /// throws on Cause.
            /// </summary>
            public static readonly int Category = 0;
            public static readonly int Cause = 1;
            public static readonly int DataSize = 2;
        }

        /// <summary>
        /// Describes the cause of the message to be reported
        /// </summary>
        public override Enum Cause { get { return (UsttModeCause)Data[UsttModeChangeUserMessageDataLayout.Cause]; } }

        /// <summary>
        /// Contains the full message to display
        /// </summary>
        public override string Message { get { return StringFinder.FindStringResource(Cause); } }

        /// <summary>
        /// Initializes a new instance of the UsttModeChangeAlert class.
        /// </summary>
        /// <param name="data"></param>
        internal UsttModeChangeAlert(ushort[] data) : base(data) { }

    }
}
