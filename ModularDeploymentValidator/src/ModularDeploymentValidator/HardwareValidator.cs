/*
 * Reports hardware feature support by reading flags from SystemInfo, with no state of its own.
 * Power support holds when either the battery flag or the thermal-table flag is set.
 */
using ModularDeploymentValidator.Configuration;

namespace ModularDeploymentValidator
{
    // Validator to check some hardware feature support status
    internal static class HardwareValidator
    {
        public static bool IsPowerFeatureSupported()
        {
            return (SystemInfo.CanContainBattery || SystemInfo.SupportUserSelectableThermalTable);
        }

        public static bool IsPresenceDetectionFeatureSupported()
        {
            // Only an AMD64 processor identifier type turns this off; every other value, including
            // unrecognized ones, counts as supported.
            return (SystemInfo.ProcessorIdentifierType != ProcessorIdentifierType.AMD64);
        }

        public static bool IsCollaborationTouchPadSupported()
        {
            return SystemInfo.SupportCollaborationTouchPad;
        }

        public static bool IsVideoSupported()
        {
            return SystemInfo.SupportVideo;
        }

    }
}
