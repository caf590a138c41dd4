namespace ContextSensingClient
{
    /// <summary>
    /// Values start at 1; a string naming a member is parsed straight into this enum by
    /// HelperFunctions.GetEventType.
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
    }

    /// <summary>
    /// The numbers must match those the service puts in serialized Error objects.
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
        INVALID = 99
    }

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
        ValidHingeAngleRangeList
    }

    public enum FeatureType
    {
        LOCK = 0,
        WAKE,
        APPLICATION,
        NOLOCKONPRESENCE,
        ADAPTIVEDIMMING,
    }

    /// <summary>
    /// Callback handlers cast the integer sent by the service straight to this enum, so the order
    /// must match the service.
    /// </summary>
    public enum ResponseType
    {
        ENABLE_SUCCESS = 0,
        DISABLE_SUCCESS,
        NO_CHANGE,
        UNKNOWN
    }

    /// <summary>
    /// Passed to the service with each option call to choose which settings scope is read or
    /// written.
    /// </summary>
    public enum SettingsAccessType
    {
        LOCAL = 0,
        GLOBAL,
        RESERVED,
    }

    /// <summary>
    /// Interface for Callback
    /// </summary>
    public interface IFeatureCallback
    {
        void OnSuccess(FeatureType featureType, ResponseType responseType);
        void OnEvent(FeatureType featureType, EventType eventType, object eventPayload);
        void OnError(FeatureType featureType, Error state);
    }
}
