/*
 * Represents an Als status-change payload. Word 1 of Data is cast to AlsStatusCause, and Message
 * is the localized resource named after that cause, or empty when no resource has that name.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    internal class AlsStatusChange : MessageBase
    {
        [Flags]
        internal enum AlsStatusCause : ushort
        {
            Bright = 0X0,
            Normal = 0x1,
            Dark = 0X2
        }

        private static class AlsStatusChangeDataLayout
        {
            public static readonly int Category = 0;
            public static readonly int Cause = 1;
            public static readonly int DataSize = 2;
        }

        public override Enum Cause
        {
            // Flags formatting sets the key: 2 gives "Dark", 3 gives "Normal, Dark" and 4 gives
            // "4".
            get { return (AlsStatusCause)Data[AlsStatusChangeDataLayout.Cause]; }
        }

        public override string Message
        {
            get { return StringFinder.FindStringResource(Cause); }
        }

        public AlsStatusChange(UInt16[] data)
          : base(data)
        {

        }
    }
}
