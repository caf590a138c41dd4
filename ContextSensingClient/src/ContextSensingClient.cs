/*
 * Declares the enums shared by the client and its remote service, and the IFeatureCallback
 * interface through which feature results reach the application. Several enums add alias members
 * for a plugin's naming. An alias written "= X" shares X's number. An alias with no initializer
 * takes the previous member's number plus one, so it can coincide with an unrelated member.
 * Because aliases share values, comparisons and switches treat both names as the same value.
 */
namespace ContextSensingClient
{
    /// <summary>
    /// Numbering starts at 1, so EVENT_WAL is 2, PROXIMITY is 4 and UNKNOWN is 7.
    /// HelperFunctions.GetEventType parses incoming event strings against these names and falls
    /// back to UNKNOWN.
    /// </summary>
    public enum EventType
    {
        EVENT_EXTERNAL_MONITOR = 1,
        EVENT_WAL,
        EVENT_WOA,
        PROXIMITY,
        EVENT_SERVICE_RECOVERED,
        EVENT_DTT_STARTED,
        UNKNOWN,
        // The names the ProximitySensor plugin calls these by.
        WalkAwayDetected = EVENT_WAL,
        WalkAwayWakeEvent = EVENT_WOA,
        /// <summary>
        /// Follows WalkAwayWakeEvent (3), so this is 4, the same number as PROXIMITY; an event
        /// classified as PROXIMITY also equals WalkAwayLockEvent.
        /// </summary>
        WalkAwayLockEvent,
    }

    /// <summary>
    /// Numbered explicitly from 0 to 9. The callback handlers deserialize the service's error JSON
    /// into Error and test it for ServiceStopped.
    /// </summary>
    public enum ErrorType
    {
        ServiceVersionIncompatible = 0,
        ServiceStopped = 1,
        ServiceUnavailable = 2,
        ServiceRecoveryInProgress = 3,
        EnableError = 4,
        DisableError = 5,
        GetOptionsError = 6,
        SetOptionError = 7,
        DttUnavailable = 8,
        Success = 9,
        // The names the ProximitySensor plugin calls these by.
        CssServiceNotAvailable = ServiceUnavailable,
        DTTServiceNotFound = DttUnavailable,
    }

    public enum HumanPresenceStatusType
    {
        POLICY = 0,
        SENSOR = 1,  // human presence state from present sensor
        PLATFORM = 2
    }

    public enum HumanPresenceStatus
    {
        NOT_PRESENT = 0,
        DISENGAGED = 1,
        ENGAGED = 2,
        FACE_ENGAGED = 3,
        /// <summary>
        /// Set to 99, well outside the 0 to 3 range used by the real states.
        /// </summary>
        INVALID = 99
    }

    /// <summary>
    /// Members without initializers count up from AppName at 0 to ValidHingeAngleRangeList at 38.
    /// </summary>
    public enum FeatureProperty
    {
        AppName,
        DimmingInterval,
        DimScreen,
        DisengagedDimmingInterval,
        DisengagedDimTarget,
        DisengagedDimWaitTime,
        DisplayOffAfterLock ,
        EnabledEvents ,
        EnableOnBattery  ,
        EnableWithExtMonitor ,
        ExternalMonitor ,
        FailSafeTimeout ,
        FeatureEnabled ,
        LaunchOnUserLogIn   ,
        LockAfterDimInterval  ,
        LowBatteryRemainingPercentageLimit ,
        Misprediction1DimWaitTime ,
        Misprediction2DimWaitTime ,
        Misprediction3DimWaitTime ,
        Misprediction4DimWaitTime ,
        MispredictionFaceDetection ,
        MispredictionTimeWindow ,
        MonitorApp   ,
        NotPresentDimTarget  ,
        PowerRequest  ,
        PreDimInterval  ,
        Protocol ,
        PrivacyEnabled  ,
        UseLyncSDK,
        WaitInterval ,
        WakeOnLowBattery  ,
        AllowNonSdkUpdates,
        DisplayOff,
        LowBatteryRemainingMinutesLimit,
        MockItemsDir,
        PlaySoundOnLock,
        UserInteraction,
        ValidLidModeList,
        ValidHingeAngleRangeList,
        // The names the ProximitySensor plugin calls these by.
        APPLICATION_NAME = AppName,
        DIMMING_INTERVAL = DimmingInterval,
        DIM_SCREEN = DimScreen,
        DISENGAGED_DIMMING_INTERVAL = DisengagedDimmingInterval,
        DISENGAGED_DIM_TARGET = DisengagedDimTarget,
        DISENGAGED_WAIT_TIME = DisengagedDimWaitTime,
        DISPLAY_OFF = DisplayOff,
        DISPLAY_OFF_AFTER_LOCK = DisplayOffAfterLock,
        ENABLED_EVENTS = EnabledEvents,
        ENABLE_ON_BATTERY = EnableOnBattery,
        ENABLE_W_EXT_MONITOR = EnableWithExtMonitor,
        EXTERNAL_MONITOR = ExternalMonitor,
        FEATURE_ENABLED = FeatureEnabled,
        LAUNCH_ON_USER_LOGIN = LaunchOnUserLogIn,
        LOCK_AFTER_DIM_INTERVAL = LockAfterDimInterval,
        LONG_DIM_DELAY_INTERVAL = PreDimInterval,
        LOW_BATTERY_REMAINING_MINUTES_LIMIT = LowBatteryRemainingMinutesLimit,
        LOW_BATTERY_REMAINING_PERCENTAGE_LIMIT = LowBatteryRemainingPercentageLimit,
        MISPREDICTION_1_DIMMING_WAIT_TIME = Misprediction1DimWaitTime,
        MISPREDICTION_2_DIMMING_WAIT_TIME = Misprediction2DimWaitTime,
        MISPREDICTION_3_DIMMING_WAIT_TIME = Misprediction3DimWaitTime,
        MISPREDICTION_4_DIMMING_WAIT_TIME = Misprediction4DimWaitTime,
        MISPREDICTION_FACE_DETECTION = MispredictionFaceDetection,
        MISPREDICTION_TIME_WINDOW = MispredictionTimeWindow,
        MOCK_ITEMS_DIR = MockItemsDir,
        MONITOR_APP = MonitorApp,
        NOT_PRESENT_DIM_TARGET = NotPresentDimTarget,
        PLAY_SOUND_ON_LOCK = PlaySoundOnLock,
        POWER_REQUEST = PowerRequest,
        PRIVACY_ENABLED = PrivacyEnabled,
        PROTOCOL = Protocol,
        USER_INTERACTION = UserInteraction,
        VALID_HINGE_ANGLE_RANGE_LIST = ValidHingeAngleRangeList,
        VALID_LID_MODE_LIST = ValidLidModeList,
        WAKE_ON_LOW_BATTERY = WakeOnLowBattery,
        /// <summary>
        /// Has no initializer, so it takes WakeOnLowBattery's value (30) plus one, which is 31, the
        /// same as AllowNonSdkUpdates.
        /// </summary>
        WAIT_BEFORE_WAKE_TIME,
    }

    public enum FeatureType
    {
        LOCK = 0,
        WAKE,
        APPLICATION,
        NOLOCKONPRESENCE,
        ADAPTIVEDIMMING,
        // The names the ProximitySensor plugin calls these by.
        WalkAwayLock = LOCK,
        WalkAwayWake = WAKE,
        /// <summary>
        /// Follows WalkAwayWake (1), so this is 2 and equals APPLICATION; the next two likewise
        /// equal NOLOCKONPRESENCE (3) and ADAPTIVEDIMMING (4).
        /// </summary>
        HumanPresenceDetection,
        HumanPresenceDetectionWithVision,
        AttendedDisplay,
    }

    /// <summary>
    /// The handlers build this by casting the integer from a success callback, for example 1
    /// becomes DISABLE_SUCCESS.
    /// </summary>
    public enum ResponseType
    {
        ENABLE_SUCCESS = 0,
        DISABLE_SUCCESS,
        NO_CHANGE,
        UNKNOWN,
        // The names the ProximitySensor plugin calls these by.
        EnableSuccess = ENABLE_SUCCESS,
        DisableSuccess = DISABLE_SUCCESS,
    }

    /// <summary>
    /// Passed as settingsMode to IRemoteSensing.SetOption and GetOptions; Current is an alias of
    /// LOCAL.
    /// </summary>
    public enum SettingsAccessType
    {
        LOCAL = 0,
        GLOBAL,
        RESERVED,
        // The names the ProximitySensor plugin calls these by.
        Current = LOCAL,
    }

    /// <summary>
    /// Interface for Callback
    /// </summary>
    public interface IFeatureCallback
    {
        void OnSuccess(FeatureType featureType, ResponseType responseType);
        /// <summary>
        /// eventPayload is null for every event type except PROXIMITY, where it carries the
        /// nullable distance in millimeters.
        /// </summary>
        void OnEvent(FeatureType featureType, EventType eventType, object eventPayload);
        /// <summary>
        /// Receives the Error deserialized from the service's JSON; for ServiceStopped the handler
        /// has already raised its close event.
        /// </summary>
        void OnError(FeatureType featureType, Error state);
    }
}
