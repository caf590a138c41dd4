/*
 * Plain data holders for per-feature settings: an empty FeatureSetting base and five derived
 * classes made only of public fields, many named like FeatureProperty members. They carry no logic
 * or validation, so any range or consistency rule has to be enforced by whoever fills or reads
 * them.
 */
namespace ContextSensingClient
{
    /// <summary>
    /// Empty base that lets the five settings classes be passed around as one type.
    /// </summary>
    public class FeatureSetting
    {

    }

    public class LockFeatures : FeatureSetting
    {
        public bool WALEnabled;
        public int PreDimInterval;
        public int DimmingInterval;
        public int NotPresentDimTarget;
        public int LockAfterDimInterval;
        public int WaitInterval;
        public bool DimScreen;
        public bool ExternalMonitor;
        public bool EnableLockWithExternalMonitor;
        public bool PowerRequest;
        public bool DisplayOffAfterLock;
        public bool UseLyncSDK;
        public bool Lock;
        public bool DisplayOff;
        public string PlaySoundOnLock;
        /// <summary>
        /// Maps each string key to a list of strings; stays null until assigned.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> PowerRequestCategories;
        public bool UserInteraction;
        public System.Collections.Generic.List<int> ValidLidModeList;
        /// <summary>
        /// A list of integer lists; nothing here fixes the length of the inner lists.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.List<int>> ValidHingeAngleRangeList;
    }

    /// <summary>
    /// Carries lid-mode and hinge-angle lists like LockFeatures, plus low-battery limits by
    /// percentage and by minutes.
    /// </summary>
    public class WakeFeatures : FeatureSetting
    {
        public bool WOAEnabled;
        public bool WakeOnLowBattery;
        public bool ExternalMonitor;
        public bool EnableWakeWithExternalMonitor;
        public int LowBatteryRemainingPercentageLimit;
        public int LowBatteryRemainingMinutesLimit;
        public System.Collections.Generic.List<int> ValidLidModeList;
        public System.Collections.Generic.List<System.Collections.Generic.List<int>> ValidHingeAngleRangeList;
    }

    /// <summary>
    /// Holds a wait interval, a fail-safe timeout and battery limits; none of them are
    /// bounds-checked here.
    /// </summary>
    public class NoLockOnPresenceFeatures : FeatureSetting
    {
        public bool NLoPEnabled;
        public int WaitInterval;
        public bool ExternalMonitor;
        public bool EnableNLoPWithExternalMonitor;
        public bool EnableOnBattery;
        public int LowBatteryRemainingPercentageLimit;
        public int FailSafeTimeout;
        public int LowBatteryRemainingMinutesLimit;
    }

    /// <summary>
    /// AppName, Protocol and EnabledEvents are reference types that stay null unless set.
    /// </summary>
    public class AppFeatures : FeatureSetting
    {
        public bool MonitorApp;
        public bool LaunchOnUserLogIn;
        public string AppName;
        public string Protocol;
        public System.Collections.Generic.List<string> EnabledEvents;
        public bool PrivacyEnabled;
        public bool AllowNonSdkUpdates;
    }

    /// <summary>
    /// The four misprediction wait times are separate fields rather than a list.
    /// </summary>
    public class AdaptiveDimmingFeatures : FeatureSetting
    {
        public bool ADEnabled;
        public bool ExternalMonitor;
        public bool EnableAdaptiveDimmingWithExternalMonitor;
        public int PreDimInterval;
        public bool MispredictionFaceDetection;
        public int MispredictionTimeWindow;
        public int Misprediction1DimWaitTime;
        public int Misprediction2DimWaitTime;
        public int Misprediction3DimWaitTime;
        public int Misprediction4DimWaitTime;
        public int DisengagedDimmingInterval;
        public int DisengagedDimTarget;
        public int DisengagedDimWaitTime;
    }
}
