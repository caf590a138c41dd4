/*
 * Builds the proximity-sensor settings that the settings framework exposes, each item pairing a
 * setting key with a setter delegate, a getter delegate and metadata listing the allowed values.
 * The sensor type and platform at the time CreateProxySettings runs decide which items are
 * produced: walk-away lock, its timer and wake-on-approach are always present, while the
 * external-monitor, camera-based, look-away and onlooker items are added only under conditions.
 * Setters for the on/off feature toggles are wrapped by StateFunctionWapper, which ties them to
 * the aggregated Settings.State switch. Enabling any toggle turns State on, and once no toggle
 * remains on, a background task turns State off under DisableStateLock.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Threading;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using Torritix.Enterprise.Client.Framework.Settings;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;


namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings
{
    /// <summary>
    /// Operates as the primary controller/modifier for the metadata exposed for settings
    /// </summary>
    /// <remarks>Naming convention for setting keys is &lt;pluginname&gt;_&lt;value&gt;</remarks>
    [ExcludeFromCodeCoverage]
    internal class ProxySettings
    {        

        /// <summary>
        /// Serialises the background task in StateFunctionWapper that turns Settings.State off,
        /// starting with a single free slot so only one holder runs at a time; being public and
        /// static, other code can take the same lock around State changes.
        /// </summary>
        public static SemaphoreAsync DisableStateLock = new SemaphoreAsync(1, 1);

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ProxySettings));

        /// <summary>
        /// Keys of the four feature toggles whose combined value decides whether Settings.State
        /// stays on. The initializer reads const keys declared at the end of the class, which are
        /// compile-time values, so declaration order does not matter here; keys not registered for
        /// the current sensor type are filtered out by SettingsManager.Exists in the wrapper.
        /// </summary>
        private static readonly List<string> _ToggleSettings = new List<string> { WalkAwayLock, WakeOnApproach, LookAwayDetect, OnlookerDetection };
        /// <summary>
        /// Wraps the state function and adds pre/proc processing for DisableStateLock,
        /// enable All switches, if aggregated setting value is true
        /// and set aggregated switch state to off, if all switches are set to false
        /// </summary>
        static SetProxyValueDelegate StateFunctionWapper(SetProxyValueDelegate func)
        {
            // The returned delegate runs the wrapped setter only when the setting is not managed
            // by an external sensor and the aggregated State is on or being switched on by this
            // call.
            return delegate (object v)
            {
                _Logger.Debug("In StateFunctionWapper");
                // Any external sensor type other than Disabled means these toggles are managed
                // elsewhere, so the call fails with SettingManaged before State or the device is
                // touched.
                if ((SensorType)PersistentSettings.ExternalSensorType != SensorType.Disabled)
                {
                    return SettingsChangeResult.Fail(FailCode.SettingManaged);
                }
                // Turning a toggle on implicitly turns the aggregated State on; Convert.ToBoolean
                // accepts a bool or a string such as "True", and a null value converts to false.
                if (System.Convert.ToBoolean(v) && !(bool)Settings.State.Value)
                {
                    Settings.State.Value = true;
                }
                // State can only still be off here when the request is to turn the toggle off or
                // is null, e.g. value false while State is false; that is rejected with
                // SettingDisabled instead of reaching the device.
                if (!(bool)Settings.State.Value)
                {
                    return SettingsChangeResult.Fail(FailCode.SettingDisabled);
                }
                // The wrapped setter runs before the auto-disable check, and its result, success
                // or failure, is what the caller finally receives.
                Result result = func(v);
                // The auto-disable check runs only while no snooze is active and the snooze timer
                // is 0, so during a snooze State stays on even with every toggle off.
                if (!(bool)PersistentSettings.IsODSnoozeActive && (int)Settings.SnoozeTimer.Value == 0)
                {
                    // If any registered toggle still reads true, State stays on. Example: setting
                    // WakeOnApproach to false while WalkAwayLock is true returns here; with all
                    // four false or unregistered, the code falls through to the disable task.
                    if (_ToggleSettings.Any(a => SettingsManager.Exists(a) && SettingsManager.GetSettingValue<bool>(a)))
                    {
                        return result;
                    }
                    // State is turned off on a thread-pool task that is not awaited, so the caller
                    // gets the result before State changes; DisableStateLock keeps concurrent
                    // disable tasks from running at the same time.
                    Task.Run(async () =>
                    {
                        await DisableStateLock.EventAsync();
                        _Logger.Info("in StateFunctionWapper disabling state");
                        Settings.State.Value = false;
                        DisableStateLock.Release();
                    });
                }

                return result;
            };
        }

        /// <summary>
        /// Entry point for the plugin's settings: each call builds a fresh array, and the items
        /// included reflect the sensor type and platform at the moment of the call.
        /// </summary>
        public static ProxySettingsItem[] CreateProxySettings()
        {
            return CreateProxySettingsItem();
        }

        private static ProxySettingsItem[] CreateProxySettingsItem()
        {
            // The three items in this initializer are created for every sensor type; the ones
            // after it are appended only under the conditions checked below.
            var candidates = new List<ProxySettingsItem>
            {
                new ProxySettingsItem(new SettingsName(WalkAwayLock), StateFunctionWapper(delegate (object value)
                {
                    // Any exception from the presence client is logged and reported as a
                    // SettingManaged failure rather than propagated to the settings framework.
                    try
                    {
                        var walkAwayLockSettingsChangedResult = ProximitySensorConfiguration.HumanPresenceClient.LockSettings.SetIsEnabled(Convert.ToBoolean(value));

                        if (walkAwayLockSettingsChangedResult is FailResult)
                        {
                            _Logger.Warn($@"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Settings failed to change with {(walkAwayLockSettingsChangedResult as FailResult).Reason}");
                        }
                        else
                        {
                            // Keep-alive is switched to the same value only after the lock change
                            // succeeds, so the two stay in step; a keep-alive failure is only
                            // logged.
                            var keepAliveSettingChangedResult = ProximitySensorConfiguration.HumanPresenceClient.KeepAliveSettings.SetIsEnabled(Convert.ToBoolean(value));

                            if (keepAliveSettingChangedResult is FailResult)
                            {
                                _Logger.Warn($@"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Settings failed to change with {(keepAliveSettingChangedResult as FailResult).Reason}");
                            }
                        }

                        // The lock result is returned on every non-exception path, so a failed
                        // keep-alive change still reports success when the lock change succeeded.
                        return walkAwayLockSettingsChangedResult;
                    }
                    catch (Exception ex)
                    {
                        _Logger.Warn($@"{Plugin<ProximitySensor>.Instance.PluginIdentity} set WAL failed", ex);
                        return new FailResult(FailCode.SettingManaged);
                    }
                }), delegate ()
                {
                    // Reports the lock flag only; the keep-alive flag set alongside it is not
                    // consulted.
                    return ProximitySensorConfiguration.HumanPresenceClient.LockSettings.GetIsEnabled();
                }, new SettingsMetadata(@"Locks PC and turns off display when user is away", new string[]
                {
                    bool.TrueString,
                    bool.FalseString,
                    }, false, false, false)),
                new ProxySettingsItem(new SettingsName(WalkAwayLockTimer), delegate (object value)
                {

                    // The timer is not wrapped by StateFunctionWapper; instead it is frozen
                    // whenever the WalkAwayLock setting's metadata is locked, and the caller gets
                    // a displayable reason.
                    if (IsWalkAwayLockLocked)
                    {
                        return SettingsChangeResult.Fail(FailCode.Unsupported, new DisplayableValue<string>("Cannot change the value of WalkAwayLockTimer as WalkAwayLock setting is locked."));
                    }

                    // Convert.ToInt32 turns string choices such as "30" into 30; the metadata
                    // offers 20, 30 and 60, but the value is passed on without checking it against
                    // that list.
                    var walkAwayTimerSettingsChanged = ProximitySensorConfiguration.HumanPresenceClient.LockSettings.SetLockTimer(Convert.ToInt32(value));

                    // Success and failure both return the client's result; the failure branch only
                    // adds a warning log.
                    if (walkAwayTimerSettingsChanged is FailResult == false)
                    {
                        return walkAwayTimerSettingsChanged;
                    }

                    _Logger.Warn($@"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Settings failed to change with {(walkAwayTimerSettingsChanged as FailResult).Reason}");

                    return walkAwayTimerSettingsChanged;
                }, () => ProximitySensorConfiguration.HumanPresenceClient.LockSettings.GetLockTimer(), new SettingsMetadata("Configurable timer for locking PC when user is away", new[]
                {
                    "20", "30", "60"
                })),
                new ProxySettingsItem(new SettingsName(WakeOnApproach), StateFunctionWapper(delegate(object value)
                {
                    // Wrapped by StateFunctionWapper, so enabling wake-on-approach also turns the
                    // aggregated State on.
                    var wakeOnApproachSettingsChanged = ProximitySensorConfiguration.HumanPresenceClient.WakeSettings.SetIsEnabled(Convert.ToBoolean(value));

                    if(wakeOnApproachSettingsChanged is FailResult == false)
                    {
                        return wakeOnApproachSettingsChanged;
                    }

                    _Logger.Warn($@"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Settings failed to change with {(wakeOnApproachSettingsChanged as FailResult).Reason}");

                    return wakeOnApproachSettingsChanged;
                }), () => ProximitySensorConfiguration.HumanPresenceClient.WakeSettings.GetIsEnabled(),
                    new SettingsMetadata("Wakes PC upon user approach", new[]
                    { bool.TrueString, bool.FalseString })),
            };

            // The external-monitor option is offered whenever the plugin has a sensor type other
            // than Disabled; its setter is not wrapped, so it neither depends on nor changes
            // Settings.State.
            if (Plugin<ProximitySensor>.Instance.SensorType != SensorType.Disabled)
            {
                candidates.Add(new ProxySettingsItem(new SettingsName(EnableWithExternalMonitor), delegate (object value)
                {
                    var toggle = Convert.ToBoolean(value);

                    var setExternalMonitorConfigResult = ProximitySensorConfiguration.HumanPresenceClient.LockSettings.SetIsExternalMonitorEnabled(toggle);

                    if (!(setExternalMonitorConfigResult is FailResult))
                    {
                        return setExternalMonitorConfigResult;
                    }

                    _Logger.Warn($@"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Settings failed to change with {(setExternalMonitorConfigResult as FailResult).Reason}");

                    return setExternalMonitorConfigResult;

                },
                () => ProximitySensorConfiguration.HumanPresenceClient.LockSettings.GetIsExternalMonitorEnabled(),
        new SettingsMetadata(
            "Keep Presence Detection features enabled while connected to external monitor(s)",
            new[] { bool.TrueString, bool.FalseString }, true, false)));
            }

            // Camera-based detection exists only for camera sensors; its getter and setter map to
            // the client's privacy setting.
            if (Plugin<ProximitySensor>.Instance.SensorType == SensorType.Camera)
            {
                candidates.Add(
                    new ProxySettingsItem(new SettingsName("CameraBasedDetection"), delegate (object value)
                    {
                        // When the persisted sensory category is External, the change is refused
                        // with a displayable reason and the client is not called.
                        if ((SensorCategory)PersistentSettings.SensoryCategory == SensorCategory.External)
                        {
                            return SettingsChangeResult.Fail(FailCode.Unsupported,
                                new DisplayableValue<string>(
                                    $"This setting is unavailable as an external device with presence detection capabilities is connected"));
                        }

                        // Holds the client's result object, not a bool; a FailResult is logged and
                        // still returned to the caller.
                        var isCameraBasedDetectionsSettingEnabled = ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.SetPrivacyEnabled(Convert.ToBoolean(value));

                        if (isCameraBasedDetectionsSettingEnabled is FailResult)
                        {
                            _Logger.Warn($@"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Settings failed to change with {(isCameraBasedDetectionsSettingEnabled as FailResult).Reason}");
                        }

                        DisableStateLock.Release();

                        return isCameraBasedDetectionsSettingEnabled;
                    },
                        () => ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.GetPrivacyEnabled(),
                        new SettingsMetadata("Enables camera-based presence detection", new[] { bool.TrueString, bool.FalseString })));
            }

            _Logger.Info($"Proxy Settings - SensorType: {Plugin<ProximitySensor>.Instance.SensorType}");

            // Look-away detection is offered for camera and digital-microphone sensors and, unlike
            // camera-based detection, goes through StateFunctionWapper.
            if (Plugin<ProximitySensor>.Instance.SensorType == SensorType.Camera
                || Plugin<ProximitySensor>.Instance.SensorType == SensorType.DigitalMic)
            {
                candidates.Add(new ProxySettingsItem(new SettingsName(LookAwayDetect), StateFunctionWapper(delegate (object value)
                {
                    if ((SensorCategory)PersistentSettings.SensoryCategory == SensorCategory.External)
                    {
                        return SettingsChangeResult.Fail(FailCode.Unsupported,
                                new DisplayableValue<string>(
                                    $"This setting is unavailable as an external device with presence detection capabilities is connected"));
                    }

                    var isAdaptiveDimmingEnabled = Convert.ToBoolean(value);

                    // Enabling on an internal camera needs the client's privacy setting on, so it
                    // is switched on first if it reads off; disabling, or a non-camera internal
                    // sensor, skips this step.
                    if ((SensorType)PersistentSettings.InternalSensorType == SensorType.Camera && isAdaptiveDimmingEnabled)
                    {
                        // if privacy setting isn't enabled and the HPD application setting is disabled, force it into the response from enabling the screen effect
                        if (!ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.GetPrivacyEnabled())
                        {
                            // value is known to be true here, so this enables privacy; the as-cast
                            // yields null on success and the FailResult on failure.
                            var changedResult = ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.SetPrivacyEnabled(Convert.ToBoolean(value)) as FailResult;

                            if (changedResult != null)
                            {
                                // A rate-limit failure is passed through with its own code; any
                                // other failure becomes Unsupported with a message about the
                                // camera setting, and the user preference is not saved.
                                if (changedResult.Code == FailCode.ExceedRatelimit)
                                {
                                    return changedResult;
                                }

                                return SettingsChangeResult.Fail(FailCode.Unsupported, new DisplayableValue<string>("This setting can not be changed as camera setting is not enabled "));
                            }
                        }
                    }

                    // The user's choice is persisted before the refresh, so it is kept even if the
                    // refresh reports a failure; the caller receives the refresh result, not a
                    // client setter result.
                    PersistentSettings.IsAdaptiveDimmingEnabledByUser = isAdaptiveDimmingEnabled;

                    return Plugin<ProximitySensor>.Instance.RefreshAdaptiveDimmingState();
                }), delegate ()
                {
                    // The getter reports the plugin's computed look-away state rather than the
                    // persisted user preference.
                    return Plugin<ProximitySensor>.Instance.AdaptiveDimmingLooksEnabled();
                }, new SettingsMetadata("Dims screen upon detecting user look away", new[]
                {
                        bool.TrueString, bool.FalseString
                        })));
            }


            if (Plugin<ProximitySensor>.Instance.SensorType ==
                    SensorType.Camera ||
                Plugin<ProximitySensor>.Instance.SensorType ==
                        SensorType.DigitalMic)
            {
                // Onlooker detection needs both a camera or digital-mic sensor and the Tiger
                // platform; on other platforms the item is not added at all.
                if (ProximitySensor.Platform == PlatformType.Tiger)
                {
                    candidates.Add(new ProxySettingsItem(new SettingsName(OnlookerDetection), StateFunctionWapper(delegate(object value)
                    {
                        if ((SensorCategory)PersistentSettings.SensoryCategory == SensorCategory.External)
                        {
                            return SettingsChangeResult.Fail(FailCode.Unsupported,
                                new DisplayableValue<string>(
                                    $"This setting is unavailable as an external device with presence detection capabilities is connected"));
                        }

                        var isOnlookerEnabled = Convert.ToBoolean(value);

                        // Same privacy prerequisite as look-away detection: only enabling on an
                        // internal camera forces privacy on, with rate-limit failures passed
                        // through and other failures reported as Unsupported.
                        if ((SensorType)PersistentSettings.InternalSensorType == SensorType.Camera && 
                            isOnlookerEnabled)
                        {
                            // if privacy setting isn't enabled and the HPD application setting is disabled, force it into the response from enabling the screen effect
                            if (!ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.GetPrivacyEnabled())
                            {
                                var changedResult = ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.SetPrivacyEnabled(Convert.ToBoolean(value)) as FailResult;

                                if (changedResult != null)
                                {
                                    if (changedResult.Code == FailCode.ExceedRatelimit)
                                    {
                                        return changedResult;
                                    }

                                    return SettingsChangeResult.Fail(FailCode.Unsupported, new DisplayableValue<string>("This setting can not be changed as camera setting is not enabled "));
                                }
                            }
                        }

                        // Stored before RefreshOnlookerState runs; the caller receives the refresh
                        // result.
                        PersistentSettings.IsOnlookerEnabledByUser = isOnlookerEnabled;

                        return Plugin<ProximitySensor>.Instance.RefreshOnlookerState();
                    }), delegate()
                    {
                        // Reports the plugin's computed onlooker state rather than the stored
                        // preference.
                        return Plugin<ProximitySensor>.Instance.OnlookerLooksEnabled();
                    }, new SettingsMetadata("Detects when someone might be looking at the user's screen and helps protect content through screen effects", new[]
                    {
                        bool.TrueString, bool.FalseString
                    })));
                }                
            }

            // The count ranges from 3 (sensor type Disabled) to 7 (camera on the Tiger platform);
            // for example, a digital-mic sensor off Tiger gives 5: the three fixed items, external
            // monitor and look-away.
            _Logger.Info($"List of Items count: { candidates.Count}");

            return candidates.ToArray();

        }


        /// <summary>
        /// True only when WalkAwayLock has metadata marked locked; missing metadata counts as
        /// unlocked. Used to block WalkAwayLockTimer changes.
        /// </summary>
        internal static bool IsWalkAwayLockLocked => SettingsManager.GetSettingsMetaData(WalkAwayLock)?.IsLocked ?? false;       

        /// <summary>
        /// Setting keys serve both to name the items and to look settings up in SettingsManager, so
        /// changing a value changes the key that is stored and queried.
        /// </summary>
        public const string EnableWithExternalMonitor = "EnableWithExternalMonitor";

        public const string WalkAwayLock = "WalkAwayLock";

        public const string WalkAwayLockTimer = "WalkAwayLockTimer";
        
        /// <summary>
        /// Private unlike its siblings, so only this class refers to the wake-on-approach key.
        /// </summary>
        private const string WakeOnApproach = "WakeOnApproach";

        public const string OnlookerDetection = "OnlookerDetection";

        public const string LookAwayDetect = "LookAwayDetect";

    }
}
