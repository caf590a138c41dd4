/*
 * Translates the plugin's own feature-type, settings-access-type and feature-property enums into
 * the matching enum values of one of three client libraries, chosen by service type (HP, CS or
 * ICST). Each public getter reads PersistentSettings.ServiceType on every call, casts it to the
 * contract's ServiceType and passes it, with the neutral value, to the matching ...BasedonService
 * method. That method branches on the service and then switches on the value. The result comes
 * back as dynamic, so callers can pass it straight to the chosen library's calls and have the
 * overload bound at run time. Unsupported combinations throw NotImplementedException, which is
 * logged and rethrown, while a service type outside the three yields null instead.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library
{
    /// <summary>
    /// Maps the plugin's service-neutral enums onto the enum of whichever client library matches
    /// the service type. The public lookups return it typed dynamic, so it binds to the calls of
    /// that service's library at run time.
    /// </summary>
    public static class SettingsWrapper
    {
        /// <summary>
        /// Single logger for the class, used for the Info trace of every property lookup and for
        /// the Error entry written before each rethrow.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SettingsWrapper));
        /// <summary>
        /// Service-neutral property keys. The explicit numbers are never passed to a library,
        /// because each ...BasedonService switch maps members by name. Adding a member therefore
        /// means adding a case to the HP, CS and ICST switches; otherwise HP returns null and CS
        /// and ICST throw from their default branch.
        /// </summary>
        public enum IntelFeatureProperty
        {
            PreDimInterval = 0,
            DimmingInterval = 1,
            NotPresentDimTarget = 2,
            LockAfterDimInterval = 3,
            WaitInterval = 4,
            DimScreen = 5,
            ExternalMonitor = 6,
            EnableWithExtMonitor = 7,
            DisplayOff = 8,
            DisplayOffAfterLock = 9,
            /// <summary>
            /// No service switch has a case for PowerRequestExes, so HP lookups return null and CS
            /// and ICST lookups throw NotImplementedException.
            /// </summary>
            PowerRequestExes = 10,
            PowerRequest = 11,
            UserInteraction = 12,
            PlaySoundOnLock = 13,
            ValidLidModeList = 14,
            ValidHingeAngleRangeList = 15,
            WakeOnLowBattery = 16,
            LowBatteryRemainingMinutesLimit = 17,
            EnableOnBattery = 18,
            EnabledEvents = 19,
            MockItemsDir = 20,
            LaunchOnUserLogIn = 21,
            AppName = 22,
            Protocol = 23,
            MonitorApp = 24,
            FeatureEnabled = 25,
            LowBatteryRemainingPercentageLimit = 26,
            PrivacyEnabled = 27,
            EnableAdaptiveDimmingWithExternalMonitor = 28,
            MispredictionFaceDetection = 29,
            MispredictionTimeWindow = 30,
            Misprediction1DimWaitTime = 31,
            Misprediction2DimWaitTime = 32,
            Misprediction3DimWaitTime = 33,
            Misprediction4DimWaitTime = 34,
            DisengagedDimmingInterval = 35,
            DisengagedDimTarget = 36,
            DisengagedDimWaitTime = 37,
            DimTarget = 38,
            FailSafeTimeout = 39,
            NotPresentDimWaitTime = 40,
            UseLyncSDK = 41,
            OnlookerDetectionEnabled = 42,
            EnableOnlookerDetectionWithExternalMonitor = 43,
            DetectionDelayInterval = 44,
            DimWhenOnlookerDetected = 45,
            EnableOnLowBattery = 46,
            OnlookerAbsenceWaitInterval = 47,
            EnableAudioMode = 48,
            IgnoreHidInput = 49,
            HidActiveDelay = 50,
        }

        /// <summary>
        /// Service-neutral feature kinds. ONLOOKERDETECTION maps only under ICST, and
        /// ADAPTIVEDIMMING only under CS and ICST; the other services throw for them.
        /// </summary>
        public enum IntelFeatureType
        {
            LOCK = 0,
            WAKE = 1,
            APPLICATION = 2,
            NOLOCKONPRESENCE = 3,
            ADAPTIVEDIMMING = 4,
            ONLOOKERDETECTION = 5
        }

        /// <summary>
        /// Service-neutral settings scope. All three members map one-to-one under each of the three
        /// services.
        /// </summary>
        public enum IntelSettingsAccessType
        {
            LOCAL = 0,
            GLOBAL = 1,
            RESERVED = 2
        }

        /// <summary>
        /// Returns the feature-type value of the library that matches serviceType, boxed as object.
        /// For example, (LOCK, CS) yields ContextSensingClient.FeatureType.LOCK. A feature type
        /// with no case for the service throws NotImplementedException, which the catch logs and
        /// rethrows. A service type that matches none of the three branches skips every switch and
        /// ends at the final return null.
        /// </summary>
        public static object GetIntelFeatureTypeBasedonService(IntelFeatureType pFeatureType, Contract.ProximitySensor.ServiceType serviceType)
        {
            try
            {
                // Each branch compares with ==, so a cast integer that is not HP, CS or ICST falls
                // past all branches without raising an error.
                if (serviceType == Contract.ProximitySensor.ServiceType.HP)
                {
                    switch (pFeatureType)
                    {
                        case IntelFeatureType.LOCK:
                            return HumanPresenceServiceClient.FeatureType.LOCK;
                        case IntelFeatureType.WAKE:
                            return HumanPresenceServiceClient.FeatureType.WAKE;
                        case IntelFeatureType.APPLICATION:
                            return HumanPresenceServiceClient.FeatureType.APPLICATION;
                        case IntelFeatureType.NOLOCKONPRESENCE:
                            return HumanPresenceServiceClient.FeatureType.NOLOCKONPRESENCE;
                        // HP has no adaptive dimming value, so this case throws explicitly instead
                        // of falling to the default. ONLOOKERDETECTION reaches the default below.
                        case IntelFeatureType.ADAPTIVEDIMMING:
                            throw new NotImplementedException(Plugin<ProximitySensor>.Instance.PluginIdentity + " - This feature type is not supported.");
                        default:
                            throw new NotImplementedException(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Provided parameter doesn't have matching feature type");
                    }
                }
                else if (serviceType == Contract.ProximitySensor.ServiceType.CS)
                {
                    // CS maps five of the six feature kinds; ONLOOKERDETECTION is the one that
                    // lands in the default branch.
                    switch (pFeatureType)
                    {
                        case IntelFeatureType.LOCK:
                            return ContextSensingClient.FeatureType.LOCK;
                        case IntelFeatureType.WAKE:
                            return ContextSensingClient.FeatureType.WAKE;
                        case IntelFeatureType.APPLICATION:
                            return ContextSensingClient.FeatureType.APPLICATION;
                        case IntelFeatureType.NOLOCKONPRESENCE:
                            return ContextSensingClient.FeatureType.NOLOCKONPRESENCE;
                        case IntelFeatureType.ADAPTIVEDIMMING:
                            return ContextSensingClient.FeatureType.ADAPTIVEDIMMING;
                        default:
                            throw new NotImplementedException(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Provided parameter doesn't have matching feature type");
                    }
                }

                else if (serviceType == Contract.ProximitySensor.ServiceType.ICST)
                {
                    // ICST is the only service that maps all six feature kinds.
                    switch (pFeatureType)
                    {
                        case IntelFeatureType.LOCK:
                            return Intel.Cst.Client.FeatureType.LOCK;
                        case IntelFeatureType.WAKE:
                            return Intel.Cst.Client.FeatureType.WAKE;
                        case IntelFeatureType.APPLICATION:
                            return Intel.Cst.Client.FeatureType.APPLICATION;
                        case IntelFeatureType.NOLOCKONPRESENCE:
                            return Intel.Cst.Client.FeatureType.NOLOCKONPRESENCE;
                        case IntelFeatureType.ADAPTIVEDIMMING:
                            return Intel.Cst.Client.FeatureType.ADAPTIVEDIMMING;
                        case IntelFeatureType.ONLOOKERDETECTION:
                            return Intel.Cst.Client.FeatureType.ONLOOKERDETECTION;
                        default:
                            throw new NotImplementedException(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Provided parameter doesn't have matching feature type");
                    }
                }
            }
            catch (Exception e)
            {
                // Logs every failure raised inside the try, including the NotImplementedException
                // thrown by the switches themselves, before passing it on.
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred in GetIntelFeatureType() method.", e);
                // A bare throw rethrows the same exception with its stack trace intact. Callers
                // still see the original NotImplementedException, and the log entry is an
                // addition, not a replacement.
                throw;
            }

            // Reached only when serviceType matches none of the three branches, in which case
            // callers of GetIntelFeatureType receive null.
            return null;
        }
        /// <summary>
        /// Convenience overload for the configured service. It reads PersistentSettings.ServiceType
        /// on every call, and this class holds no cached copy, so a change to that setting applies
        /// from the next lookup.
        /// </summary>
        public static dynamic GetIntelFeatureType(IntelFeatureType pFeatureType)
        {
            return GetIntelFeatureTypeBasedonService(pFeatureType, (Contract.ProximitySensor.ServiceType)PersistentSettings.ServiceType);
        }
        /// <summary>
        /// Follows the same scheme as the feature-type lookup for the LOCAL, GLOBAL and RESERVED
        /// scopes. Every neutral member has a case under each service, so the default branches are
        /// reached only by an integer cast to IntelSettingsAccessType that names no member, for
        /// example (IntelSettingsAccessType)5.
        /// </summary>
        public static object GetIntelSettingAccessTypeBasedonService(IntelSettingsAccessType pSettingsAccessType, Contract.ProximitySensor.ServiceType serviceType)
        {
            try
            {
                if (serviceType == Contract.ProximitySensor.ServiceType.HP)
                {
                    switch (pSettingsAccessType)
                    {
                        case IntelSettingsAccessType.LOCAL:
                            return HumanPresenceServiceClient.SettingsAccessType.LOCAL;
                        case IntelSettingsAccessType.GLOBAL:
                            return HumanPresenceServiceClient.SettingsAccessType.GLOBAL;
                        case IntelSettingsAccessType.RESERVED:
                            return HumanPresenceServiceClient.SettingsAccessType.RESERVED;
                        default:
                            throw new NotImplementedException(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Provided parameter doesn't have matching SettingsAccessType");
                    }
                }
                else if (serviceType == Contract.ProximitySensor.ServiceType.CS)
                {
                    switch (pSettingsAccessType)
                    {
                        case IntelSettingsAccessType.LOCAL:
                            return ContextSensingClient.SettingsAccessType.LOCAL;
                        case IntelSettingsAccessType.GLOBAL:
                            return ContextSensingClient.SettingsAccessType.GLOBAL;
                        case IntelSettingsAccessType.RESERVED:
                            return ContextSensingClient.SettingsAccessType.RESERVED;
                        default:
                            throw new NotImplementedException(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Provided parameter doesn't have matching SettingsAccessType");
                    }
                }

                else if (serviceType == Contract.ProximitySensor.ServiceType.ICST)
                {
                    switch (pSettingsAccessType)
                    {
                        case IntelSettingsAccessType.LOCAL:
                            return Intel.Cst.Client.SettingsAccessType.LOCAL;
                        case IntelSettingsAccessType.GLOBAL:
                            return Intel.Cst.Client.SettingsAccessType.GLOBAL;
                        case IntelSettingsAccessType.RESERVED:
                            return Intel.Cst.Client.SettingsAccessType.RESERVED;
                        default:
                            throw new NotImplementedException(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Provided parameter doesn't have matching SettingsAccessType");
                    }
                }
            }
            catch (Exception e)
            {
                // Unlike the feature-type log, this message includes the requested access type, so
                // the failing input appears in the log.
                _Logger.Error(string.Format("{0} - {1} Some error occurred in GetIntelSettingAccessType() method.", Plugin<ProximitySensor>.Instance.PluginIdentity, pSettingsAccessType), e);
                throw;
            }
            // Reached only for a service type outside HP, CS and ICST.
            return null;
        }
        /// <summary>
        /// Resolves the scope for the service stored in PersistentSettings, which is read again on
        /// each call.
        /// </summary>
        public static dynamic GetIntelSettingAccessType(IntelSettingsAccessType pSettingsAccessType)
        {
            return GetIntelSettingAccessTypeBasedonService(pSettingsAccessType, (Contract.ProximitySensor.ServiceType)PersistentSettings.ServiceType);
        }
        /// <summary>
        /// Maps a neutral property to the property enum of the chosen service's library. Several
        /// neutral members share one library value, so on that service they address the same
        /// underlying property; for example, under ICST both FeatureEnabled and
        /// OnlookerDetectionEnabled give ADAPTIVE_DIMMING_ENABLED. Members without an equivalent
        /// behave differently per service. HP returns null and CS throws from its default. ICST
        /// throws either from an explicit case that names the property or from its default.
        /// </summary>
        public static object GetIntelFeaturePropertyBasedonService(IntelFeatureProperty pFeatureProperty, Contract.ProximitySensor.ServiceType serviceType)
        {
            // This is logged before the try, so every lookup is traced at Info level even when it
            // then fails.
            _Logger.Info(string.Format("Intel Feature Property: {0}", pFeatureProperty));
            try
            {
                if (serviceType == Contract.ProximitySensor.ServiceType.HP)
                {
                    // This switch has no default branch. Any member without a case here, such as
                    // PrivacyEnabled or the Misprediction and Onlooker properties, leaves the
                    // switch silently and reaches the final return null without an error being
                    // logged.
                    switch (pFeatureProperty)
                    {
                        case IntelFeatureProperty.PreDimInterval:
                            return HumanPresenceServiceClient.FeatureProperty.PRE_DIM_INTERVAL;
                        case IntelFeatureProperty.DimmingInterval:
                            return HumanPresenceServiceClient.FeatureProperty.DIMMING_INTERVAL;
                        case IntelFeatureProperty.NotPresentDimTarget:
                            return HumanPresenceServiceClient.FeatureProperty.NOT_PRESENT_DIM_TARGET;
                        case IntelFeatureProperty.LockAfterDimInterval:
                            return HumanPresenceServiceClient.FeatureProperty.LOCK_AFTER_DIM_INTERVAL;
                        case IntelFeatureProperty.WaitInterval:
                            return HumanPresenceServiceClient.FeatureProperty.WAIT_INTERVAL;
                        case IntelFeatureProperty.DimScreen:
                            return HumanPresenceServiceClient.FeatureProperty.DIM_SCREEN;
                        case IntelFeatureProperty.ExternalMonitor:
                            return HumanPresenceServiceClient.FeatureProperty.EXTERNAL_MONITOR;
                        case IntelFeatureProperty.EnableWithExtMonitor:
                            return HumanPresenceServiceClient.FeatureProperty.ENABLE_WITH_EXT_MONITOR;
                        case IntelFeatureProperty.DisplayOff:
                            return HumanPresenceServiceClient.FeatureProperty.DISPLAY_OFF;
                        case IntelFeatureProperty.DisplayOffAfterLock:
                            return HumanPresenceServiceClient.FeatureProperty.DISPLAY_OFF_AFTER_LOCK;
                        case IntelFeatureProperty.PowerRequest:
                            return HumanPresenceServiceClient.FeatureProperty.POWER_REQUEST;
                        case IntelFeatureProperty.UserInteraction:
                            return HumanPresenceServiceClient.FeatureProperty.USER_INTERACTION;
                        case IntelFeatureProperty.PlaySoundOnLock:
                            return HumanPresenceServiceClient.FeatureProperty.PLAY_SOUND_ON_LOCK;
                        case IntelFeatureProperty.ValidLidModeList:
                            return HumanPresenceServiceClient.FeatureProperty.VALID_LID_MODE_LIST;
                        case IntelFeatureProperty.ValidHingeAngleRangeList:
                            return HumanPresenceServiceClient.FeatureProperty.VALID_HINGE_ANGLE_RANGE_LIST;
                        case IntelFeatureProperty.WakeOnLowBattery:
                            return HumanPresenceServiceClient.FeatureProperty.WAKE_ON_LOW_BATTERY;
                        case IntelFeatureProperty.LowBatteryRemainingMinutesLimit:
                            return HumanPresenceServiceClient.FeatureProperty.LOW_BATTERY_REMAINING_MINUTES_LIMIT;
                        // HP has no percentage limit, so this case returns null explicitly.
                        // Callers get a null dynamic here instead of an exception.
                        case IntelFeatureProperty.LowBatteryRemainingPercentageLimit:
                            return null;
                        case IntelFeatureProperty.EnableOnBattery:
                            return HumanPresenceServiceClient.FeatureProperty.ENABLE_ON_BATTERY;
                        case IntelFeatureProperty.EnabledEvents:
                            return HumanPresenceServiceClient.FeatureProperty.ENABLED_EVENTS;
                        case IntelFeatureProperty.MockItemsDir:
                            return HumanPresenceServiceClient.FeatureProperty.MOCK_ITEMS_DIR;
                        case IntelFeatureProperty.LaunchOnUserLogIn:
                            return HumanPresenceServiceClient.FeatureProperty.LAUNCH_ON_USER_LOGIN;
                        case IntelFeatureProperty.AppName:
                            return HumanPresenceServiceClient.FeatureProperty.APPLICATION_NAME;
                        case IntelFeatureProperty.Protocol:
                            return HumanPresenceServiceClient.FeatureProperty.PROTOCOL;
                        case IntelFeatureProperty.MonitorApp:
                            return HumanPresenceServiceClient.FeatureProperty.MONITOR_APP;
                        case IntelFeatureProperty.FeatureEnabled:
                            return HumanPresenceServiceClient.FeatureProperty.FEATURE_ENABLED;
                    }
                }
                else if (serviceType == Contract.ProximitySensor.ServiceType.CS)
                {
                    // CS covers the earlier members of the neutral enum plus the privacy,
                    // misprediction and disengaged properties. PowerRequestExes, DimTarget,
                    // FailSafeTimeout, UseLyncSDK and every property from OnlookerDetectionEnabled
                    // onward fall to the default and throw.
                    switch (pFeatureProperty)
                    {
                        // PreDimInterval maps to the CS long dim delay value.
                        // NotPresentDimWaitTime further down maps to the same value, so both
                        // address one CS property.
                        case IntelFeatureProperty.PreDimInterval:
                            return ContextSensingClient.FeatureProperty.LONG_DIM_DELAY_INTERVAL;
                        case IntelFeatureProperty.DimmingInterval:
                            return ContextSensingClient.FeatureProperty.DIMMING_INTERVAL;
                        case IntelFeatureProperty.NotPresentDimTarget:
                            return ContextSensingClient.FeatureProperty.NOT_PRESENT_DIM_TARGET;
                        case IntelFeatureProperty.LockAfterDimInterval:
                            return ContextSensingClient.FeatureProperty.LOCK_AFTER_DIM_INTERVAL;
                        // WaitInterval becomes WAIT_BEFORE_WAKE_TIME under CS, whereas HP and ICST
                        // use a WAIT_INTERVAL member.
                        case IntelFeatureProperty.WaitInterval:
                            return ContextSensingClient.FeatureProperty.WAIT_BEFORE_WAKE_TIME;
                        case IntelFeatureProperty.DimScreen:
                            return ContextSensingClient.FeatureProperty.DIM_SCREEN;
                        case IntelFeatureProperty.ExternalMonitor:
                            return ContextSensingClient.FeatureProperty.EXTERNAL_MONITOR;
                        case IntelFeatureProperty.EnableWithExtMonitor:
                            return ContextSensingClient.FeatureProperty.ENABLE_W_EXT_MONITOR;
                        case IntelFeatureProperty.DisplayOff:
                            return ContextSensingClient.FeatureProperty.DISPLAY_OFF;
                        case IntelFeatureProperty.DisplayOffAfterLock:
                            return ContextSensingClient.FeatureProperty.DISPLAY_OFF_AFTER_LOCK;
                        case IntelFeatureProperty.PowerRequest:
                            return ContextSensingClient.FeatureProperty.POWER_REQUEST;
                        case IntelFeatureProperty.UserInteraction:
                            return ContextSensingClient.FeatureProperty.USER_INTERACTION;
                        case IntelFeatureProperty.PlaySoundOnLock:
                            return ContextSensingClient.FeatureProperty.PLAY_SOUND_ON_LOCK;
                        case IntelFeatureProperty.ValidLidModeList:
                            return ContextSensingClient.FeatureProperty.VALID_LID_MODE_LIST;
                        case IntelFeatureProperty.ValidHingeAngleRangeList:
                            return ContextSensingClient.FeatureProperty.VALID_HINGE_ANGLE_RANGE_LIST;
                        case IntelFeatureProperty.WakeOnLowBattery:
                            return ContextSensingClient.FeatureProperty.WAKE_ON_LOW_BATTERY;
                        case IntelFeatureProperty.LowBatteryRemainingMinutesLimit:
                            return ContextSensingClient.FeatureProperty.LOW_BATTERY_REMAINING_MINUTES_LIMIT;
                        case IntelFeatureProperty.LowBatteryRemainingPercentageLimit:
                            return ContextSensingClient.FeatureProperty.LOW_BATTERY_REMAINING_PERCENTAGE_LIMIT;
                        case IntelFeatureProperty.EnableOnBattery:
                            return ContextSensingClient.FeatureProperty.ENABLE_ON_BATTERY;
                        case IntelFeatureProperty.EnabledEvents:
                            return ContextSensingClient.FeatureProperty.ENABLED_EVENTS;
                        case IntelFeatureProperty.MockItemsDir:
                            return ContextSensingClient.FeatureProperty.MOCK_ITEMS_DIR;
                        case IntelFeatureProperty.LaunchOnUserLogIn:
                            return ContextSensingClient.FeatureProperty.LAUNCH_ON_USER_LOGIN;
                        case IntelFeatureProperty.AppName:
                            return ContextSensingClient.FeatureProperty.APPLICATION_NAME;
                        case IntelFeatureProperty.Protocol:
                            return ContextSensingClient.FeatureProperty.PROTOCOL;
                        case IntelFeatureProperty.MonitorApp:
                            return ContextSensingClient.FeatureProperty.MONITOR_APP;
                        case IntelFeatureProperty.FeatureEnabled:
                            return ContextSensingClient.FeatureProperty.FEATURE_ENABLED;
                        case IntelFeatureProperty.PrivacyEnabled:
                            return ContextSensingClient.FeatureProperty.PRIVACY_ENABLED;
                        case IntelFeatureProperty.MispredictionFaceDetection:
                            return ContextSensingClient.FeatureProperty.MISPREDICTION_FACE_DETECTION;
                        // Shares ENABLE_W_EXT_MONITOR with EnableWithExtMonitor above, so under CS
                        // both neutral members resolve to one library property.
                        case IntelFeatureProperty.EnableAdaptiveDimmingWithExternalMonitor:
                            return ContextSensingClient.FeatureProperty.ENABLE_W_EXT_MONITOR;
                        case IntelFeatureProperty.NotPresentDimWaitTime:
                            return ContextSensingClient.FeatureProperty.LONG_DIM_DELAY_INTERVAL;
                        case IntelFeatureProperty.MispredictionTimeWindow:
                            return ContextSensingClient.FeatureProperty.MISPREDICTION_TIME_WINDOW;
                        case IntelFeatureProperty.Misprediction1DimWaitTime:
                            return ContextSensingClient.FeatureProperty.MISPREDICTION_1_DIMMING_WAIT_TIME;
                        case IntelFeatureProperty.Misprediction2DimWaitTime:
                            return ContextSensingClient.FeatureProperty.MISPREDICTION_2_DIMMING_WAIT_TIME;
                        case IntelFeatureProperty.Misprediction3DimWaitTime:
                            return ContextSensingClient.FeatureProperty.MISPREDICTION_3_DIMMING_WAIT_TIME;
                        case IntelFeatureProperty.Misprediction4DimWaitTime:
                            return ContextSensingClient.FeatureProperty.MISPREDICTION_4_DIMMING_WAIT_TIME;
                        case IntelFeatureProperty.DisengagedDimmingInterval:
                            return ContextSensingClient.FeatureProperty.DISENGAGED_DIMMING_INTERVAL;
                        case IntelFeatureProperty.DisengagedDimTarget:
                            return ContextSensingClient.FeatureProperty.DISENGAGED_DIM_TARGET;
                        case IntelFeatureProperty.DisengagedDimWaitTime:
                            return ContextSensingClient.FeatureProperty.DISENGAGED_WAIT_TIME;
                        // Any neutral member without a CS case throws here and is logged by the
                        // catch below. This includes an integer cast that names no member.
                        default:
                            throw new NotImplementedException(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Provided parameter doesn't have matching FeatureProperty");
                    }
                }
                else if (serviceType == Contract.ProximitySensor.ServiceType.ICST)
                {
                    switch (pFeatureProperty)
                    {
                        // Under ICST, PreDimInterval maps to the long dim delay and
                        // NotPresentDimWaitTime further down maps to the short one. Unlike under
                        // CS, the two stay distinct.
                        case IntelFeatureProperty.PreDimInterval:
                            return Intel.Cst.Client.FeatureProperty.LONG_DIM_DELAY_INTERVAL;
                        case IntelFeatureProperty.DimmingInterval:
                            return Intel.Cst.Client.FeatureProperty.DIMMING_INTERVAL;
                        case IntelFeatureProperty.NotPresentDimTarget:
                            return Intel.Cst.Client.FeatureProperty.NOT_PRESENT_DIM_TARGET;
                        case IntelFeatureProperty.LockAfterDimInterval:
                            return Intel.Cst.Client.FeatureProperty.LOCK_AFTER_DIM_INTERVAL;
                        case IntelFeatureProperty.WaitInterval:
                            return Intel.Cst.Client.FeatureProperty.WAIT_INTERVAL;
                        case IntelFeatureProperty.DimScreen:
                            return Intel.Cst.Client.FeatureProperty.DIM_SCREEN;
                        // ICST has no external-monitor value. This case and the other explicit
                        // throws in this switch name the unsupported property in their message.
                        // Members with no case at all, such as DisplayOff or MockItemsDir, throw
                        // the generic message from the default.
                        case IntelFeatureProperty.ExternalMonitor:
                            throw new NotImplementedException(Plugin<ProximitySensor>.Instance.PluginIdentity + " - ExternalMonitor is not implemented in ICST");
                        // Under ICST, EnableWithExtMonitor,
                        // EnableAdaptiveDimmingWithExternalMonitor and
                        // EnableOnlookerDetectionWithExternalMonitor all map to
                        // ENABLE_ADAPT_DIMMING_WITH_EXT_MONITOR.
                        case IntelFeatureProperty.EnableWithExtMonitor:
                            return Intel.Cst.Client.FeatureProperty.ENABLE_ADAPT_DIMMING_WITH_EXT_MONITOR;
                        case IntelFeatureProperty.DisplayOffAfterLock:
                            return Intel.Cst.Client.FeatureProperty.DISPLAY_OFF_AFTER_LOCK;
                        case IntelFeatureProperty.PowerRequest:
                            return Intel.Cst.Client.FeatureProperty.POWER_REQUEST;
                        case IntelFeatureProperty.WakeOnLowBattery:
                            return Intel.Cst.Client.FeatureProperty.WAKE_ON_LOW_BATTERY;
                        // ICST offers only the percentage form of the low-battery limit.
                        // LowBatteryRemainingMinutesLimit has no case here and throws from the
                        // default.
                        case IntelFeatureProperty.LowBatteryRemainingPercentageLimit:
                            return Intel.Cst.Client.FeatureProperty.LOW_BATTERY_REMAINING_PERCENT;
                        case IntelFeatureProperty.EnableOnBattery:
                            return Intel.Cst.Client.FeatureProperty.ENABLE_ON_BATTERY;
                        case IntelFeatureProperty.EnabledEvents:
                            return Intel.Cst.Client.FeatureProperty.ENABLED_EVENTS;
                        case IntelFeatureProperty.LaunchOnUserLogIn:
                            throw new NotImplementedException(Plugin<ProximitySensor>.Instance.PluginIdentity + " - LaunchOnUserLogIn is not implemented in ICST");
                        case IntelFeatureProperty.AppName:
                            return Intel.Cst.Client.FeatureProperty.APPLICATION_NAME;
                        case IntelFeatureProperty.Protocol:
                            throw new NotImplementedException(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Protocol is not implemented in ICST");
                        case IntelFeatureProperty.MonitorApp:
                            return Intel.Cst.Client.FeatureProperty.MONITOR_APP;
                        // Under ICST, FeatureEnabled resolves to the adaptive dimming flag, the
                        // same value that OnlookerDetectionEnabled returns further down.
                        case IntelFeatureProperty.FeatureEnabled:
                            return Intel.Cst.Client.FeatureProperty.ADAPTIVE_DIMMING_ENABLED;
                        case IntelFeatureProperty.PrivacyEnabled:
                            return Intel.Cst.Client.FeatureProperty.PRIVACY_ENABLED;
                        case IntelFeatureProperty.MispredictionFaceDetection:
                            return Intel.Cst.Client.FeatureProperty.MISPREDICTION_ACTIVE;
                        case IntelFeatureProperty.EnableAdaptiveDimmingWithExternalMonitor:
                            return Intel.Cst.Client.FeatureProperty.ENABLE_ADAPT_DIMMING_WITH_EXT_MONITOR;
                        case IntelFeatureProperty.MispredictionTimeWindow:
                            return Intel.Cst.Client.FeatureProperty.MISPREDICTION_WINDOW;
                        case IntelFeatureProperty.Misprediction1DimWaitTime:
                            return Intel.Cst.Client.FeatureProperty.MISPREDICTION_1_DIMMING_WAIT_TIME;
                        case IntelFeatureProperty.Misprediction2DimWaitTime:
                            return Intel.Cst.Client.FeatureProperty.MISPREDICTION_2_DIMMING_WAIT_TIME;
                        case IntelFeatureProperty.Misprediction3DimWaitTime:
                            return Intel.Cst.Client.FeatureProperty.MISPREDICTION_3_DIMMING_WAIT_TIME;
                        case IntelFeatureProperty.Misprediction4DimWaitTime:
                            return Intel.Cst.Client.FeatureProperty.MISPREDICTION_4_DIMMING_WAIT_TIME;
                        case IntelFeatureProperty.DisengagedDimWaitTime:
                            return Intel.Cst.Client.FeatureProperty.DISENGAGED_WAIT_TIME;
                        // DisengagedDimmingInterval shares DIMMING_INTERVAL with DimmingInterval,
                        // and DisengagedDimTarget shares DIM_TARGET with DimTarget. Under ICST
                        // each pair therefore addresses one property.
                        case IntelFeatureProperty.DisengagedDimmingInterval:
                            return Intel.Cst.Client.FeatureProperty.DIMMING_INTERVAL;
                        case IntelFeatureProperty.DisengagedDimTarget:
                            return Intel.Cst.Client.FeatureProperty.DIM_TARGET;
                        case IntelFeatureProperty.DimTarget:
                            return Intel.Cst.Client.FeatureProperty.DIM_TARGET;
                        case IntelFeatureProperty.FailSafeTimeout:
                            return Intel.Cst.Client.FeatureProperty.FAIL_SAFE_TIMEOUT;
                        case IntelFeatureProperty.NotPresentDimWaitTime:
                            return Intel.Cst.Client.FeatureProperty.SHORT_DIM_DELAY_INTERVAL;
                        case IntelFeatureProperty.UseLyncSDK:
                            throw new NotImplementedException(Plugin<ProximitySensor>.Instance.PluginIdentity + " - UseLyncSDK is not implemented in ICST");
                        // The onlooker properties below are mapped only in this ICST switch.
                        // Asking for them under HP returns null, and asking under CS throws.
                        case IntelFeatureProperty.OnlookerDetectionEnabled:
                            return Intel.Cst.Client.FeatureProperty.ADAPTIVE_DIMMING_ENABLED;
                        case IntelFeatureProperty.EnableOnlookerDetectionWithExternalMonitor:
                            return Intel.Cst.Client.FeatureProperty.ENABLE_ADAPT_DIMMING_WITH_EXT_MONITOR;
                        case IntelFeatureProperty.DetectionDelayInterval:
                            return Intel.Cst.Client.FeatureProperty.DIM_DELAY_INTERVAL;
                        case IntelFeatureProperty.DimWhenOnlookerDetected:
                            return Intel.Cst.Client.FeatureProperty.DIM_WHEN_ONLOOKER_DETECTED;
                        case IntelFeatureProperty.EnableOnLowBattery:
                            return Intel.Cst.Client.FeatureProperty.ENABLE_ON_LOW_BATTERY;
                        case IntelFeatureProperty.OnlookerAbsenceWaitInterval:
                            return Intel.Cst.Client.FeatureProperty.ONLOOKER_DETECTION_ABSENCE_WAIT_INTERVAL;
                        case IntelFeatureProperty.EnableAudioMode:
                            return Intel.Cst.Client.FeatureProperty.ENABLE_AUDIO_MODE;
                        case IntelFeatureProperty.IgnoreHidInput:
                            return Intel.Cst.Client.FeatureProperty.IGNORE_HID_INPUT;
                        case IntelFeatureProperty.HidActiveDelay:
                            return Intel.Cst.Client.FeatureProperty.HID_ACTIVE_DELAY;
                        // Catches the members that have no ICST case: DisplayOff,
                        // PowerRequestExes, UserInteraction, PlaySoundOnLock, the lid and hinge
                        // lists, LowBatteryRemainingMinutesLimit and MockItemsDir.
                        default:
                            throw new NotImplementedException(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Provided parameter doesn't have matching FeatureProperty");
                    }
                }
            }
            catch (Exception e)
            {
                // The message includes the requested property so the failing key is visible. The
                // exception is then rethrown unchanged.
                _Logger.Error(string.Format("{0} - Failed to set the property {1}. Some error occurred in GetIntelFeatureProperty().", Plugin<ProximitySensor>.Instance.PluginIdentity, pFeatureProperty), e);
                throw;
            }

            // Reached when the service type matches no branch or when the HP switch has no case
            // for the property. Both paths produce null with no error logged.
            return null;
        }
        /// <summary>
        /// Resolves a property for the service stored in PersistentSettings. For example, DimTarget
        /// gives Intel.Cst.Client.FeatureProperty.DIM_TARGET under ICST, throws
        /// NotImplementedException under CS, and returns null under HP.
        /// </summary>
        public static dynamic GetIntelFeatureProperty(IntelFeatureProperty pFeatureProperty)
        {
            return GetIntelFeaturePropertyBasedonService(pFeatureProperty, (Contract.ProximitySensor.ServiceType)PersistentSettings.ServiceType);
        }
    }
}
