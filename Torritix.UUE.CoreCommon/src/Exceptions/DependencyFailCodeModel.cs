/*
 * Numeric codes for why a plugin's dependency failed, grouped by feature area under heading
 * comments. Every member has an explicit value, so adding or moving members leaves existing
 * numbers unchanged. No member uses 0, and each group keeps its own run of numbers.
 */
namespace Torritix.UUE.CoreCommon.Exceptions;

public enum DependencyFailCodeModel
{
    /// <summary>
    /// 1 is the lowest code, so a default-initialized value of this type matches no named member.
    /// </summary>
    TestError = 1,

    // Battery Extender
    BatteryBiosInterfaceInitializationFailure = 2,
    BatteryNotFound = 3,
    BatteryUnsupportedChassisType = 4,

    // Dynamic Charge
    DynamicChargeDnnUnavailable = 5,
    DynamicChargeCannotChangeChargeModeFromPermanentLongLifeMode = 6,
    DynamicChargeCannotChangeChargeModeFromCustomMode = 7,
    DynamicChargeCannotChangeChargeModeFromAdvancedMode = 8,
    DynamicChargeFailedToGetChargeMode = 9,
    DynamicChargeFailedToSetChargeMode = 10,
    DynamicChargeFailedToWriteChargingInformation = 11,
    DynamicChargePluginUnavailable = 12,
    DynamicChargePluginNotSupported = 13,

    // Presence detection
    PresenceDetectionUnavailable = 14,
    PresenceDetectionTimeoutException = 15,
    PresenceDetectionIUASUnavailable = 16,
    PresenceDetectionIUASStopFailed = 17,
    PresenceDetectionIUASEnableFailed = 18,
    PresenceDetectionIUASStartFailed = 19,
    PresenceDetectionIUASNotRunning = 20,
    PresenceDetectionDTTDriverUnavailable = 21,
    PresenceDetectionICSSUnavailable = 22,
    PresenceDetectionICSSStopFailed = 23,
    PresenceDetectionICSSEnableFailed = 24,
    PresenceDetectionICSSStartFailed = 25,
    PresenceDetectionICSSNotRunning = 26,
    PresenceDetectionICSTUnavailable = 27,
    PresenceDetectionICSTStopFailed = 28,
    PresenceDetectionICSTEnableFailed = 29,
    PresenceDetectionICSTStartFailed = 30,
    PresenceDetectionICSTNotRunning = 31,

    /// <summary>
    /// Codes 32 to 34 sit under no feature heading of their own.
    /// </summary>
    BiosAttributesNotSupported = 32,
    DiscreteGraphicsNotSupported = 33,
    PowerManagerNotSupported = 34,

    // Thermal
    TelemetryInitializationFailure = 35,
    TelemetryInstallationFailure = 36,

    // App Performance
    AppPerformanceInitializationFailure = 37,
    AppPerformanceDynamicLearningError = 38,

    // Battery Extender
    BatteryExtenderPluginUnavailable = 39,
    BatteryExtenderPluginNotSupported = 40,

    // BIOS Properties
    BiosAlertWatcherStartFailure = 41,

    // Privacy
    PrivacyPluginNotSupported = 42,

    // Audio
    AudioPlatformNotSupported = 43,
    AudioDriverNotFound = 44,
    AudioRPCFailure = 45,

    // Update Plugin Runs As Service
    DcfUpatePluginLoadFailure = 46,

    // Network
    NetworkServiceDriverNotRunning = 47,
    NetworkServiceDriverNotFound = 48,

    NetworkDynamicBWServiceNotRunning = 49,
    NetworkDynamicBWServiceNotFound = 50,

    NetworkOptimizerServicesNotRunning = 51,
    NetworkOptimizerServicesNotFound = 52,

    NetworkCannotCreateExternalService = 53,
    NetworkCannotValidateServiceDB = 54,

    // Collaboration
    CollaborationTouchpadNoUserToken = 55,
    CollaborationTouchpadNoDuplicatedToken = 56,
    CollaborationTouchpadImpersonateFailed = 57,
    CollaborationTouchpadNoHidDevice = 58,
    CollaborationTouchpadNoZoomClient = 59,
    CollaborationTouchpadNeedUpgradeZoomClientVersion = 60,
    CollaborationTouchpadOpenDeviceExclusiveModeFailed = 61,

    /// <summary>
    /// These two follow the collaboration group without a heading; 63 is a presence detection code
    /// outside that group's main range of 14 to 31.
    /// </summary>
    SystemPowerConfigurationDPMGPOLocked = 62,
    PresenceDetectionICSTSupportServiceChangeStartupFailed = 63,

    // Dynamic Charge soft dependency failures
    SoftDependencyFailureLclBattery = 64,
    /// <summary>
    /// 65 and 66 have no feature prefix; they share the dynamic charge soft dependency heading with
    /// 64.
    /// </summary>
    CustomChargeModeSet = 65,
    AdvancedChargeModeSet = 66,
}
