using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    /// <summary>
    /// Provides alerts if a Privacy features is used
    /// </summary>
    public class PrivacyAlert : MessageBase
    {
        /// <summary>
        /// Privacy Feature
        /// </summary>
        public enum PrivacyAlertChangeCode : ushort
        {
            /// <summary>
            /// Each code selects the status bit it is read from: Mic is bit 0, Camera bit 1 and
            /// Screen bit 2.
            /// </summary>
            Mic = 1,
            Camera = 2,
            Screen = 3
        }

        /// Provides a decode of the PrivacyAlertDataLayout data
        /// layout Word[1]
        private enum PrivacyAlertCause : ushort
        {
            /// <summary>
            /// Implicit values start at 0, so these numbers are local to this enum and do not come
            /// from firmware.
            /// </summary>
            MicLocked,
            MicUnlocked,
            CameraLocked,
            CameraUnlocked,
            SafeScreenOff,
            SafeScreenOn
        }

        /// <summary>
        /// Provides a decode of the PrivacyAlertDataLayout data
        /// layout Word[0], Word [1], Word[2]
        /// </summary>
        private static class PrivacyAlertDataLayout
        {
            /// <summary>
            /// Unlike most alerts, word 1 names the device and word 2 carries one status bit per
            /// device.
            /// </summary>
            public static readonly int Category = 0;
            public static readonly int ChangeCode = 1;
            public static readonly int Status = 2;
        }

        /// <summary>
        /// Privacy Type
        /// </summary>
        public PrivacyAlertChangeCode ChangeCode
        {
            get
            {
                return (PrivacyAlertChangeCode)Data[PrivacyAlertDataLayout.ChangeCode];
            }
        }
        /// <summary>
        /// Privacy Status (Enabled or Disabled)
        /// </summary>
        public bool Status
        {
            get
            {
                // For example ChangeCode Camera (2) shifts by 1, so status 0b010 reports true; a
                // ChangeCode of 0 gives a shift of -1.
                int shiftAmount = ((ushort)ChangeCode) - 1;
                ushort status = Data[PrivacyAlertDataLayout.Status];
                // A set bit means unlocked for mic and camera, and on for the safe screen.
                return (status & (1 << shiftAmount)) > 0;
            }
        }

        /// <summary>
        /// Index of Privacy Device
        /// </summary>
        public int Device { get; set; }

        /// <summary>
        /// Initializes a new instance of the PrivacyAlert class.
        /// </summary>
        /// <param name="data"></param>
        public PrivacyAlert(ushort[] data) : base(data) { }

        /// <summary>
        /// Describes the cause of the message to be reported
        /// </summary>
        public override Enum Cause
        {
            get
            {
                // Default for change codes outside 1 to 3, so an unknown device reports as
                // MicLocked.
                PrivacyAlertCause cause = PrivacyAlertCause.MicLocked;
                    switch (ChangeCode)
                    {
                        case PrivacyAlertChangeCode.Mic:
                           cause = Status ? PrivacyAlertCause.MicUnlocked : PrivacyAlertCause.MicLocked;
                            break;
                        case PrivacyAlertChangeCode.Camera:
                           cause = Status ? PrivacyAlertCause.CameraUnlocked : PrivacyAlertCause.CameraLocked;
                            break;
                        case PrivacyAlertChangeCode.Screen:
                            cause = Status ? PrivacyAlertCause.SafeScreenOn : PrivacyAlertCause.SafeScreenOff;
                            break;
                    }
                return cause;
            }
        }

        /// <summary>
        /// Contains the full message to display
        /// </summary>
        public override string Message
        {
            get
            {
                return StringFinder.FindStringResource(Cause);
            }
        }
    }
}
