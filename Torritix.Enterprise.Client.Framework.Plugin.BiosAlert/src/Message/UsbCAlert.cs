/*
 * Decodes USB-C alerts, whose payload carries three independent flag words for billboard, power
 * and dock problems. Cause returns the first non-zero word in that order, typed as its own enum,
 * and both Message and the constructor branch on that type. The constructor resolves Url once from
 * the cause, so the data array must be complete when the alert is created. An all-zero payload
 * makes construction throw. Message returns empty for one power case, depending on a registry key.
 */
using System;
using System.Linq;
using Torritix.Obviria.FrameworkCore.Storage;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    /// <summary>
    /// Generates reports of USB-C conditions reported by BIOS
    /// </summary>
    internal class UsbCAlert : MessageBase
    {
        /// <summary>
        /// Word 0 is the category, and words 1 to 3 each hold one flag set; DataSize counts all
        /// four words.
        /// </summary>
        private static class UsbCUserMessageDataLayout
        {
            public static readonly int Category = 0;
            public static readonly int BillboardError = 1;
            public static readonly int TorritixPowerError = 2;
            public static readonly int TorritixDockError = 3;
            public static readonly int DataSize = 4;
        }

        /// <summary>
        /// Cause checks billboard flags first, so a non-zero billboard word hides any power or dock
        /// flags in the same alert.
        /// </summary>
        [Flags]
        private enum UsbCtypeBillboardCause : ushort
        {
            UsbDeviceNotRecognized = 1 << 0,
            UsbPortIncompatibility = 1 << 1,
            DisplayPortIncompatibility = 1 << 2,
            PowerPortIncompatibility = 1 << 3,
            DockPortDeviceIncompatibility = 1 << 4,
            DockFirmwareUpdateRequiresReboot = 1 << 5,
            NewDockConnectedFirmwareUpdateRequired = 1 << 6,
            NewModuleChangeFirmwareUpdateRequired = 1 << 7,
            DockTbtPortNotSupported = 1 << 8,
            UsbCDisplayPortHasVideoPriority = 1 << 9
        }

        [Flags]
        internal enum UsbCtypePowerCause : ushort
        {
            PowerAdapterConnectedToNonPowerInput = 1 << 0,
            PortPowerCapabilityBelowDeviceRequirement = 1 << 1,
            DockConnectedToNonPowerInput = 1 << 2,
            DockCurrentImbalance = 1 << 3,
            DualPowerSources = 1 << 4,
        }

        [Flags]
        internal enum UsbCtypeDockCause : ushort
        {
            DockAttachmentDisabledSystemPort = 1 << 0,
            MultipleDocksNotSupported = 1 << 1,
            UsbCPowerAdapterNotSupported = 1 << 2,
            UsbCCableCapabilityBelowDockRequirement = 1 << 3,
            UsbCPortCapabilityBelowDockRequirement = 1 << 4,
            UsbCCableIncompatibleWithPort = 1 << 5,
            UsbCPortPartialFuncitonalitySinglePortOnly = 1 << 6,
            UsbCPortPartialFuncitonalityAlternatePortAvailable = 1 << 7,
            UsbCPortDockConnectedToDisplayPort = 1 << 8,
            UsbCDualCCableIsNotSupported = 1 << 9,
            UsbCDualCCableIsOnlySupported = 1 << 10,
            UsbCPortSinglePortVideoDataOnly = 1 << 11,
            UsbCDualCDockIsNotCompatible = 1 << 12,
            UsbCDualCDockNotFirmlyConnected = 1 << 13,
            UsbCDualCDockConnectionLimitation = 1 << 14,
            UsbCDockFanFailure = 1 << 15,
        }

        /// <summary>
        /// Gets the cause of the USB-C related event that was reported
        /// </summary>
        public override Enum Cause
        {
            get
            {
                // The priority order decides the returned type. For example, data [8, 0, 16, 4]
                // skips the zero billboard word and returns UsbCtypePowerCause.DualPowerSources
                // (16), ignoring dock word 4.
                if (Data[UsbCUserMessageDataLayout.BillboardError] > 0)
                {
                    return (UsbCtypeBillboardCause)Data[UsbCUserMessageDataLayout.BillboardError];
                }
                else if (Data[UsbCUserMessageDataLayout.TorritixPowerError] > 0)
                {
                    return (UsbCtypePowerCause)Data[UsbCUserMessageDataLayout.TorritixPowerError];
                }
                else if (Data[UsbCUserMessageDataLayout.TorritixDockError] > 0)
                {
                    return (UsbCtypeDockCause)Data[UsbCUserMessageDataLayout.TorritixDockError];
                }
                else
                {
                    // Reached when words 1 to 3 are all zero; because the constructor reads Cause,
                    // such an alert cannot be built.
                    throw new Exception();
                }
            }
        }

        
        private const string _TorritixUltraMessagingAppRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\TORRITIX\ManageableUpdatePackage\TorritixUltraMessagingApp";
        
        /// <summary>
        /// Gets a string describing the problem, and the action needed to resolve it.
        /// </summary>
        public override string Message
        {
            get
            {
                // Only an exact DualPowerSources value is suppressed. A power word with other bits
                // set alongside it, such as 17, falls through to the built-in message lookup.
                if (Cause is UsbCtypePowerCause)
               {
                   UsbCtypePowerCause powerIssue = (UsbCtypePowerCause)Cause;
                   if (powerIssue == UsbCtypePowerCause.DualPowerSources)
                   {
                       // When Registry.KeyExists reports the key named by the constant, an empty
                       // message is returned so the built-in text is not shown for this case.
                       if (Registry.KeyExists(_TorritixUltraMessagingAppRegistryKey))
                       {
                           // This key exists because the Torritix Ultra Messaging App was installed via SCCM use the messages from the application
                           return string.Empty;
                       }
                    }
               }
                // Use the built in messages
                return StringFinder.FindStringResource(Cause);
            }
        }

        /// <summary>
        /// Initializes a new instance of the UsbCAlert class.
        /// </summary>
        /// <param name="data"></param>
        internal UsbCAlert(ushort[] data) : base(data) 
        {
            // Url is set only here and is derived from Data, so a later change to the array's
            // contents would not update it.
            Url = ProcessUsbCtypeUrl();
        }

        /// <summary>
        /// Only a few exact single-flag causes map to a URL resource: three billboard causes and
        /// two dock causes. Combined flag values and all power causes leave the result null, which
        /// is why Url must be checked with IsNullOrEmpty.
        /// </summary>
        private string ProcessUsbCtypeUrl()
        {
            string result = null;
            var cause = Cause;
            if (cause is UsbCtypeBillboardCause)
            {
                switch ((UsbCtypeBillboardCause)cause)
                {
                    case UsbCtypeBillboardCause.DockPortDeviceIncompatibility:
                        result = StringFinder.FindUrlResource(UsbCtypeBillboardCause.DockPortDeviceIncompatibility);
                        break;
                    case UsbCtypeBillboardCause.NewDockConnectedFirmwareUpdateRequired:
                        result = StringFinder.FindUrlResource(UsbCtypeBillboardCause.NewDockConnectedFirmwareUpdateRequired);
                        break;
                    case UsbCtypeBillboardCause.NewModuleChangeFirmwareUpdateRequired:
                        result = StringFinder.FindUrlResource(UsbCtypeBillboardCause.NewModuleChangeFirmwareUpdateRequired);
                        break;
                }
            }
            else if (cause is UsbCtypeDockCause)
            {
                // The dock causes given a URL are the two where cable or port capability falls
                // below what the dock requires.
                switch ((UsbCtypeDockCause)cause)
                {
                    case UsbCtypeDockCause.UsbCCableCapabilityBelowDockRequirement:
                        result = StringFinder.FindUrlResource(UsbCtypeDockCause.UsbCCableCapabilityBelowDockRequirement);
                        break;
                    case UsbCtypeDockCause.UsbCPortCapabilityBelowDockRequirement:
                        result = StringFinder.FindUrlResource(UsbCtypeDockCause.UsbCPortCapabilityBelowDockRequirement);
                        break;
                }
            }
            return result;
        }
    }
}
