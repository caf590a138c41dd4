/*
 * Lists the reasons a settings change can fail, covering both service state and presence-detection
 * operations.
 */
namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants
{
    public enum ChangeResultFailReason
    {
        ServiceUnavailable = 0,
        ServiceVersionIncompatible = 1,
        ServiceStopped = 2,
        ServiceRecoveryInProgress = 3,
        PresenceDetectionEnableError = 4,
        PresenceDetectionDisableError = 5,
        PresenceDetectionGetOptionsError = 6,
        PresenceDetectionSetOptionsError = 7,
        PresenceDetectionOperationFailed = 8,
        PresenceDetectionHasNoInternalSensor = 9,
        /// <summary>
        /// ServiceFail is an alias that shares value 8 with PresenceDetectionOperationFailed, so
        /// the two compare equal and ToString may print either name.
        /// </summary>
        ServiceFail = PresenceDetectionOperationFailed
    }   
}
