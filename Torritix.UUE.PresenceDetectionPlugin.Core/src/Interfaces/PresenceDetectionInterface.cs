/*
 * Declares the contracts the settings classes implement, one per feature: look-away, onlooker,
 * preferences, overall status, wake-on-approach and walk-away lock. Read-only members report
 * capability or status, and read-write members map to stored settings.
 */
namespace Torritix.UUE.PresenceDetectionPlugin.Core.Interfaces
{
    public interface ILookAwayDetectSettings
    {
        bool IsExternalWebCamConnectedOnAdl { get; }

        bool IsSupportCameraVision { get; }

        bool LookAwayDetect { get; set; }

        /// <summary>
        /// Nullable; the implementation returns a plain false when camera vision is unsupported and
        /// otherwise whatever the repository reports.
        /// </summary>
        bool? LookAwayDetectLocked { get; }

        bool IsExternalSensorConnected { get; }
    }

    public interface IOnLookerDetectionSettings
    {
        bool CanShowOnLookerDetection { get; }

        bool OnlookerDetect { get; set; }

        bool IsOdSnoozeEnabled { get; }

        bool IsODEnabled { get; }

        void StopOdSnooze();

        /// <summary>
        /// Returns a bool from the snooze request while StopOdSnooze returns nothing, so only
        /// starting reports an outcome.
        /// </summary>
        bool StartOdSnooze();

        bool? ScreenEffectLocked { get; }

        bool? OnlookerDetectLocked { get; }

        int OdSnooze { get; set; }

        bool? OdSnoozeTimerLocked { get; }

        /// <summary>
        /// The implementation substitutes Texturize for null and returns an empty string on
        /// unsupported hardware.
        /// </summary>
        string ScreenEffect { get; set; }

        bool OdPrompt { get; set; }

        bool OdNotification { get; set; }

        bool OdNotificationFrequent { get; set; }

        bool SupportSafeScreen { get; }
        
    }

    public interface IPreferencesSettings
    {
        bool IsSupportCameraBased { get; }

        bool IsShownExternalMonitorOption { get; }

        bool EnableWithExternalMonitor { get; set; }

        bool EnableWithCameraBasedDetection { get; set; }
    }

    public interface IPresenceDetectionSettings
    {
        string UpdSensorType { get; }

        string DPeMVersion { get; }

        bool IsExternalWebcamConnectedOnADL { get; }

        bool IsIcstServiceRunning { get; }

        bool IsExternalSensorConnected { get; }
    }

    public interface IWakeOnApproachSettings
    {
        bool WakeOnApproach { get; set; }

        bool IsWindowsHelloFaceEnrolled { get; }
    }

    public interface IWalkAwayLockSettings
    {
        bool WalkAwayLock { get; set; }

        int SnoozeTimer { get; set; }

        int LockTimer { get; set; }
    }
}
