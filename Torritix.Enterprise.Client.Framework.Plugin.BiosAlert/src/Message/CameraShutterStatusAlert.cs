/*
 * Represents a camera-shutter status payload. Word 1 of Data is cast to CameraShutterStatusCause,
 * and that cause's name selects the localized Message, which is empty when the resources lack that
 * name.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    internal class CameraShutterStatusAlert : MessageBase
    {
        [Flags]
        internal enum CameraShutterStatusCause : ushort
        {
            CameraShutterMaulfunctionedRecoveryFailure = 0x1
        }

        private static class CameraShutterStatusDataLayout
        {
            public static readonly int Category = 0;
            public static readonly int Cause = 1;
            public static readonly int DataSize = 2;
        }

        public override Enum Cause
        {
            // Only 1 is named. A value such as 2 formats as "2" and is looked up under that key.
            get { return (CameraShutterStatusCause)Data[CameraShutterStatusDataLayout.Cause]; }
        }

        public override string Message
        {
            get { return StringFinder.FindStringResource(Cause); }
        }

        public CameraShutterStatusAlert(UInt16[] data)
          : base(data)
        {

        }
    }
}
