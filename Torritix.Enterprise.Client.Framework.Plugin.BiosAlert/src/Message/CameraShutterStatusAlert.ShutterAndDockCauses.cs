using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    /// <summary>
    /// This class is responsible for checking if the camera shutter is in open or closed state and also space dock status.
    /// </summary>
    internal class CameraShutterStatusAlert : MessageBase
    {
        /// <summary>
        /// Maps the Camera/Space Dock State Mapping
        /// </summary>
        [Flags]
        private enum CameraShutterCause : ushort
        {
            /// <summary>
            /// Sequential values 1 to 4 despite Flags; they are single states, and 3 is a state of
            /// its own rather than 1 combined with 2.
            /// </summary>
            CameraShutterClosed = 1,
            CameraShutterOpened = 2,
            SpaceDockDetached = 3,
            SpaceDockAttached = 4
        }

        /// <summary>
        /// Maps the data layout of CameraShutterUserMessageDataLayout
        /// </summary>
        private static class CameraShutterUserMessageDataLayout
        {
            /// <summary>
            /// Word 2 holds an impact value that this class never reads; DataSize three is not
            /// checked.
            /// </summary>
            public static readonly int Category = 0;
            public static readonly int Cause = 1;
            public static readonly int Impact = 2;
            public static readonly int DataSize = 3;
        }

        /// <summary>
        /// Describes the cause of the message to be reported
        /// </summary>
        public override Enum Cause { get { return (CameraShutterCause)Data[CameraShutterUserMessageDataLayout.Cause]; } }

        /// <summary>
        /// Contains the full message to display
        /// </summary>
        public override string Message { get { return StringFinder.FindStringResource(Cause); } }

        /// <summary>
        /// Initializes a new instance of the CameraShutterStatusAlert class.
        /// </summary>
        /// <param name="data"></param>
        internal CameraShutterStatusAlert(ushort[] data) : base(data) { }
    }
}
