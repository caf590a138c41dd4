/*
 * Finds external proximity sensors and switches the plugin between internal, external and mixed
 * sensing. RegisterForExternalSensor enumerates sensors, records the sensor category and
 * subscribes to sensor arrival, sensor departure and plugin activation. It also turns the external
 * ToF sensor on or off through HID commands and hides camera-based features. Item_SensorLeave
 * undoes this: it restores the saved State value and camera choices and recomputes the category.
 * The two sensor handlers share isExternalSensorInitialized under _SensorEventLock.
 * PersistentSettings carries saved values between these calls, so a departure must follow a
 * registration for PreviousStateValue and the *Userselection fields to hold meaningful data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Torritix.Obviria.Logger;

using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.WalkAwayMute;
using ProximitySensorHelper.Sensors;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.SensorHelper
{
    /// <summary>
    /// Static coordinator with no instances. All state lives in the static fields below and in
    /// PersistentSettings, so every caller in the process shares one registration.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class ExternalSensors
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ExternalSensors));
        /// <summary>
        /// Set once an external ToF sensor has been registered and cleared when it leaves.
        /// SensorManager_SensorEnter re-registers only while this is false, which keeps repeated
        /// arrival events from running registration again.
        /// </summary>
        private static bool isExternalSensorInitialized = false;
        /// <summary>
        /// Serializes SensorManager_SensorEnter and Item_SensorLeave, so a departure cannot
        /// interleave with a registration and leave the category half updated.
        /// </summary>
        private static readonly object _SensorEventLock = new object();
        /// <summary>
        /// Guards HandleEnableWithExternalMonitor, which can run from plugin activation, sensor
        /// arrival and sensor departure on different threads.
        /// </summary>
        private static readonly object _AccessEnableWithExternalMonitorLock = new object();
        /// <summary>
        /// Told to re-evaluate its presence subscription each time the sensor category changes,
        /// both after registration and after departure.
        /// </summary>
        private static readonly IWalkAwayMute _WalkAwayMuteHandler = WalkAwayMuteHandler.Instance;

        /// <summary>
        /// Holds the result of one scan of a SensorSource. The constructor is private, so instances
        /// come only from DetectExternalSensors, and the setters are private, so the result cannot
        /// change afterwards.
        /// </summary>
        private class ExternalSupportedSensors
        {
            /// <summary>
            /// Null when no matching external vision sensor was found.
            /// </summary>
            internal SensorInfoEx Vision { get; private set; }

            /// <summary>
            /// Null when no matching external ToF sensor was found.
            /// </summary>
            internal SensorInfoEx ToF { get; private set; }

            private ExternalSupportedSensors()
            {
            }

            /// <summary>
            /// Never throws. Any exception is logged and the partly filled object is returned, so a
            /// failure before either lookup yields both properties null and ToSensorType reports
            /// None.
            /// </summary>
            public static ExternalSupportedSensors DetectExternalSensors(SensorSource source)
            {
                ExternalSupportedSensors externalSensors = new ExternalSupportedSensors();

                try
                {
                    // Read once so that the ToF and vision lookups inspect the same array.
                    Sensor[] sensors = source.Sensors;
                    externalSensors.ToF = ExternalSensors.GetExternalToFSensorOrDefault(sensors);
                    externalSensors.Vision = ExternalSensors.GetExternalVisionSensorOrDefault(sensors);
                    _Logger.Info($"DetectExternalSensors() count of all sensors: {sensors.Length}. {externalSensors.ToF} {externalSensors.Vision}");
                }
                catch (Exception exception)
                {
                    _Logger.Error($"DetectExternalSensors() Exception occurred!!", exception);
                }

                return externalSensors;
            }

            /// <summary>
            /// Maps the two nullable properties to one value: both present gives ToFAndVision, only
            /// ToF gives ToF, only vision gives Vision, neither gives None.
            /// </summary>
            public SensorType ToSensorType()
            {
                if (this.ToF != null && this.Vision != null)
                {
                    return SensorType.ToFAndVision;
                }
                else if (this.ToF != null)
                {
                    return SensorType.ToF;
                }
                else if (this.Vision != null)
                {
                    return SensorType.Vision;
                }
                else
                {
                    return SensorType.None;
                }
            }
        }

        /// <summary>
        /// True for a single platform type. Only there does DisableCameraBasedFeatures save and
        /// turn off onlooker detection.
        /// </summary>
        private static bool IsODPlatformSupported
        {
            get { return PersistentSettings.PlatformType == PlatformType.Latitude; }
        }

        /// <summary>
        /// True for two platform types. Registration disables camera-based features only on these.
        /// </summary>
        private static bool IsCameraFeaturePlatformSupported
        {
            get { return PersistentSettings.PlatformType == PlatformType.Latitude || PersistentSettings.PlatformType == PlatformType.Vostro; }
        }

        /// <summary>
        /// Removes only the SensorEnter subscription. The OnActivated handlers and the SensorLeave
        /// handler on the cloned sensor stay attached.
        /// </summary>
        internal static void DisposeSensorManagerHandlers()
        {
            SensorManager.SensorEnter -= SensorManager_SensorEnter;
            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor: Disposing all the handlers.");
        }

        /// <summary>
        /// Register for external sensors
        /// </summary>
        internal static void RegisterForExternalSensor()
        {
            // Runs at start-up and again from SensorManager_SensorEnter each time a sensor arrives
            // while no external sensor is registered.
            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Registering for external sensor.");

            // Returns when an external sensor is already counted. Running again would store the
            // already forced false State as PreviousStateValue, and Item_SensorLeave would then
            // restore false instead of the user's value.
            if (PersistentSettings.SensoryCategory == SensorCategory.External || PersistentSettings.SensoryCategory == SensorCategory.Mixed)
                return;

            // The source is disposed when this block ends, which is why the leave handler is
            // attached to a separate sensor object obtained below.
            using (SensorSource source = new SensorSource())
            {
                try
                {
                    ExternalSupportedSensors externalSensors = ExternalSupportedSensors.DetectExternalSensors(source);
                    // Recorded for any detected mix, including vision-only. The category change
                    // and HID handling below happen only when a ToF sensor was found.
                    PersistentSettings.ExternalSensorType = externalSensors.ToSensorType();

                    // Removing before adding keeps exactly one subscription, even though this
                    // method can run many times.
                    SensorManager.SensorEnter -= SensorManager_SensorEnter;
                    SensorManager.SensorEnter += SensorManager_SensorEnter;

                    // Same single-subscription pattern for the activation callbacks, which
                    // republish ExternalSensorConnected and re-evaluate EnableWithExternalMonitor.
                    Plugin<ProximitySensor>.Instance.OnActivated -= UpdateExternalSensorConnectedState;
                    Plugin<ProximitySensor>.Instance.OnActivated += UpdateExternalSensorConnectedState;

                    Plugin<ProximitySensor>.Instance.OnActivated -= HandleEnableWithExternalMonitor;
                    Plugin<ProximitySensor>.Instance.OnActivated += HandleEnableWithExternalMonitor;

                    //Enables ToF external sensor internally.
                    if (externalSensors.ToF != null)
                    {
                        // The SensorLeave subscription is attached to the object returned here,
                        // not to the sensor held by the disposed source.
                        Sensor sensor = externalSensors.ToF.CloneSensorForEvents();

                        //Do not unsubscribe SensorExit event of external sensor
                        sensor.SensorLeave -= Item_SensorLeave;
                        sensor.SensorLeave += Item_SensorLeave;

                        // Set before the category change so that a SensorEnter arriving during the
                        // rest of this method skips re-registration.
                        isExternalSensorInitialized = true;

                        // Captured before the change so the notification below can report old and
                        // new values.
                        var oldCategory = PersistentSettings.SensoryCategory;

                        // Example: with InternalSensorType None the category becomes External;
                        // with an internal ToF or vision sensor it becomes Mixed.
                        PersistentSettings.SensoryCategory = PersistentSettings.InternalSensorType == SensorType.None ? SensorCategory.External : SensorCategory.Mixed;

                        _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor {sensor.SensorId} is connected to the device. Sensor Type: {PersistentSettings.SensoryCategory}");

                        // Saves the user's State so Item_SensorLeave can write it back. Forcing
                        // State false then drives the HID and camera logic below.
                        PersistentSettings.PreviousStateValue = Settings.Settings.State.Value;
                        Settings.Settings.State.Value = false;

                        // Runs with State already false, so this always takes the disable branch;
                        // the following check uses the State saved above.
                        SetHIDCommandsOnStart();
                        // Uses the saved value because State is now false. Camera features are
                        // turned off only if the user had State on and the platform type
                        // qualifies.
                        if (PersistentSettings.PreviousStateValue == true && IsCameraFeaturePlatformSupported)
                        {
                            DisableCameraBasedFeatures();
                        }

                        // The notification is sent on a pool thread and only when the category
                        // actually changed. It compares the captured value with the category at
                        // the time the task runs.
                        Task.Run(() =>
                        {
                            if ((SensorCategory)oldCategory != PersistentSettings.SensoryCategory)
                            {
                                AnnunciatorNotifications.SendAnnunciatorMessages("SensorCategory", oldCategory.ToString(), PersistentSettings.SensoryCategory.ToString());
                            }
                        });

                        // Runs after the category update so the handler sees External or Mixed.
                        _WalkAwayMuteHandler.AdjustPresenceChangedEvent();
                    }
                }
                catch (Exception exception)
                {
                    // Logged and not rethrown. Subscriptions and settings changed before the
                    // failure stay in place.
                    _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Exception occurred in RegisterForExternalSensorEntry() method.", exception);
                }
            }
        }

        //Enables/Disables ToF sensor internally depending on settings data. i.e., if user intentionally want to disable by executing HID commands.
        internal static void SetHIDCommandsOnStart()
        {
            try
            {
                // Only State on together with the wake setting enabled turns the sensor on. State
                // on with wake off, and State off, both turn it off. Example: State true and wake
                // false calls DisableExternalToFSensor.
                if (Settings.Settings.State.Value == true)
                {
                    if (ProximitySensorConfiguration.HumanPresenceClient.WakeSettings.GetIsEnabled())
                    {
                        EnableExternalToFSensor();
                    }
                    else
                    {
                        DisableExternalToFSensor();
                    }
                }
                else
                {
                    DisableExternalToFSensor();
                }
            }
            catch (Exception exception)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Exception occurred while trying to enable/disable external sensors in SetHIDCommandsOnStart() method.", exception);
            }
        }

        //Enables ToF sensor internally using HID commands only when its not already enabled.
        internal static void EnableExternalToFSensor()
        {
            // IsExternalSensorActive caches the last known HID state, so a command is sent only
            // when the state would change. A failed enable leaves the flag false, so the next call
            // tries again.
            if (PersistentSettings.IsExternalSensorActive == false)
            {
                if (ToggleToFSensor(true))
                {
                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External sensor is enabled successfully using HID commands.");
                    PersistentSettings.IsExternalSensorActive = true;
                }
                else
                {
                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External sensor is not enabled using HID commands.");
                    PersistentSettings.IsExternalSensorActive = false;
                }
            }
            else
            {
                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External sensor is already active.");
            }
        }

        //Disables ToF sensor internally using HID commands only when its not already been disabled.
        internal static void DisableExternalToFSensor()
        {
            // The flag is cleared whether the HID command succeeds or fails. A failed disable is
            // therefore not retried by later calls, and the next enable will send a command.
            if (PersistentSettings.IsExternalSensorActive == true)
            {
                if (ToggleToFSensor(false))
                {
                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External sensor is disabled successfully using HID commands.");
                    PersistentSettings.IsExternalSensorActive = false;
                }
                else
                {
                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External sensor is not disabled using HID commands.");
                    PersistentSettings.IsExternalSensorActive = false;
                }
            }
            else
            {
                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External sensor is already inactive.");
            }
        }

        /// <summary>
        /// Skipped when the recorded external type is ToF alone. For None, Vision or ToFAndVision
        /// it runs only while State is on. RestoreCameraBasedFeatures then acts only if the
        /// category is Internal.
        /// </summary>
        internal static void RestoreCameraBasedFeatures_OnRestart()
        {
            if (PersistentSettings.ExternalSensorType != SensorType.ToF && Settings.Settings.State.Value == true)
            {
                RestoreCameraBasedFeatures();
            }
        }

        /// <summary>
        /// HandleEnableWithExternalMonitor
        /// </summary>
        internal static void HandleEnableWithExternalMonitor()
        {
            // Makes the EnableWithExternalMonitor setting read-only when at most one monitor is
            // attached or an external sensor is in use, and writable otherwise. It saves the
            // user's value when locking it and writes that value back when unlocking it.
            try
            {
                _Logger.Debug($"Entering HandleEnableWithExternalMonitor method.");

                // With no sensor at all, the setting is left as it is.
                if (Plugin<ProximitySensor>.Instance.SensorType == SensorType.None)
                {
                    return;
                }

                lock (_AccessEnableWithExternalMonitorLock)
                {
                    var item = Plugin<ProximitySensor>.Instance.PluginSettings.GetItem("EnableWithExternalMonitor");
                    if (item == null || item.Metadata == null)
                    {
                        _Logger.Warn($"HandleEnableWithExternalMonitor() End. Skipped due to Setting is not available!!");
                        return;
                    }

                    // A setting locked by policy is never changed here.
                    if (item.Metadata.IsLocked)
                    {
                        _Logger.Debug($"HandleEnableWithExternalMonitor() End. Skipped due to Setting is locked.");
                        return;
                    }

                    var monitorCount = PnPEntityExtensions.GetWmiMonitorCount();
                    // Example: 1 monitor with an Internal category gives true; 2 monitors with
                    // Internal gives false; 2 monitors with External or Mixed gives true. 0
                    // monitors also gives true.
                    bool readOnlyToBe = (monitorCount <= 1 || PersistentSettings.SensoryCategory != SensorCategory.Internal);
                    _Logger.Info($"Current Monitor Count: {monitorCount}, readonly expected: {readOnlyToBe}");

                    // Already in the wanted state, so nothing is written and no notification is
                    // sent.
                    if (item.Metadata.IsReadOnly == readOnlyToBe)
                    {
                        _Logger.Debug($"HandleEnableWithExternalMonitor() End. Skipped due to already readonly.");
                        return;
                    }

                    // Before locking, the current value is stored. A false value is forced to
                    // true, so the setting reads true while it is read-only.
                    if (readOnlyToBe)
                    {
                        //store current setting value
                        var settingValue = item.Value;
                        // Convert.ToBoolean throws FormatException on text other than a boolean.
                        // The outer catch handles it, and no setting has changed at that point.
                        var enableWithExternalMonitorValue = Convert.ToBoolean(settingValue.Invariant);
                        PersistentSettings.EnableWithExternalMonitorValue = enableWithExternalMonitorValue;
                        _Logger.Debug($"Current Setting Value: {enableWithExternalMonitorValue} will be stored");

                        //EnableWithExternalMonitor is false then change it to "true" here
                        if (enableWithExternalMonitorValue == false)
                        {
                            //set it to true so below meta data can be updated
                            if (SettingsManager.SetSetting("EnableWithExternalMonitor", true) == false)
                            {
                                _Logger.Error($"HandleEnableWithExternalMonitor() End. Setting EnableWithExternalMonitor to True failed...");
                                return;
                            }
                        }
                    }

                    // Tracks a failed metadata write so the forced true value can be rolled back
                    // below.
                    bool stepFailed = false;
                    //read only meta data update
                    if (SettingsManager.SetMetaData("EnableWithExternalMonitor", new SettingsBaseItemMetadata(readOnly: readOnlyToBe)) == false)
                    {
                        _Logger.Error($"The setting EnableWithExternalMonitor readonly to {readOnlyToBe} failed!!");
                        stepFailed = true;
                    }

                    // Writes back the stored value in two cases: when unlocking, or when locking
                    // failed after forcing true. When unlocking, the value comes from the earlier
                    // call that locked the setting.
                    if (!readOnlyToBe || stepFailed)
                    {
                        if (SettingsManager.SetSetting("EnableWithExternalMonitor", Convert.ToBoolean(PersistentSettings.EnableWithExternalMonitorValue)) == true)
                            _Logger.Info($"The setting value of EnableWithExternalMonitor is restored to previous state.");
                        else
                            _Logger.Error($"The setting EnableWithExternalMonitor is not restored.");
                    }

                    // Sent off-thread with old and new read-only flags, and sent even when the
                    // metadata write failed.
                    Task.Run(() =>
                    {
                        AnnunciatorNotifications.SendAnnunciatorMessages("EnableWithExternalMonitor", !readOnlyToBe, readOnlyToBe);
                    });
                }
            }
            catch (Exception exception)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Exception occurred in HandleEnableWithExternalMonitor method.", exception);
            }

            // Reached after success or a caught exception, but not after the early returns inside
            // the try.
            _Logger.Debug($"HandleEnableWithExternalMonitor() End.");
        }

        //isEnable true = Enables HID command execution to enable the sensor, false = Disables HID command execution to disable the sensor
        internal static bool ToggleToFSensor(bool isEnable)
        {
            // Starts as null and gets the ToF id only if GetExternalSensorGuid returns a ToF
            // entry.
            Guid? sensorId = default(Guid?);
            try
            {
                // That method logs and rethrows its own errors. The catch here turns them into
                // false.
                var externalSensors = GetExternalSensorGuid();
                if (externalSensors != null && externalSensors.Count > 0)
                {
                    _Logger.Debug($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor count {externalSensors.Count}.");
                    // Dictionary keys are unique, so this loop runs at most once and simply picks
                    // out the ToF id.
                    foreach (var externalTofSensor in externalSensors.Where(item => item.Key.Equals(SensorType.ToF)))
                    {
                        sensorId = externalTofSensor.Value;
                        _Logger.Debug($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor Id: {sensorId}.");
                    }
                    if (sensorId != Guid.Empty)
                    {
                        // The return value of the HID call decides the result, and
                        // EnableExternalToFSensor and DisableExternalToFSensor update
                        // IsExternalSensorActive from it.
                        if (SensorManager.HandleSensorWithHidCommands(isEnable, new Guid(sensorId.ToString())))
                        {
                            _Logger.Info($"{(isEnable ? $"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor {sensorId} is enabled internally using HID commands." : $"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor {sensorId} is disabled internally using HID commands.")}");
                            return true;
                        }
                        else
                        {
                            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor {sensorId} is not enabled/disabled internally using HID commands.");
                            return false;
                        }
                    }
                }
                else
                {
                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - No external sensor is connected or available.");
                    return false;
                }
            }
            catch (Exception exception)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Exception occurred in ToggleToFSensor() method.", exception);
            }
            // Reached after a caught exception, returning false so callers treat the toggle as not
            // done.
            return false;
        }

        #region Private Methods
        /// <summary>
        /// Enumerates sensors again through SensorManager and maps each external type found to its
        /// sensor id. The map holds at most one vision entry and one ToF entry.
        /// </summary>
        private static Dictionary<SensorType, Guid> GetExternalSensorGuid()
        {
            Dictionary<SensorType, Guid> keyValuePairs = new Dictionary<SensorType, Guid>();

            try
            {
                Sensor[] sensors = new Sensor[0];
                try
                {
                    // A COMException is tolerated and leaves the empty array, giving an empty
                    // result. Other exceptions reach the outer catch and are rethrown.
                    sensors = SensorManager.GetSensorsByCategory(SensorCategories.All);
                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Count of Custom Sensors: {sensors.Length}");
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    _Logger.Warn($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Exception occurred while finding custom category sensors.", ex);
                }

                if (sensors != null)
                {
                    // Events are turned off on every sensor in this enumeration before it is
                    // inspected. Event subscriptions are made only on the object cloned in
                    // RegisterForExternalSensor.
                    sensors.ToList().ForEach(x => x.DisableEvents());
                }

                // First external sensor whose HIDUsage text matches. This is the same test that
                // GetExternalVisionSensorOrDefault uses.
                Sensor customVisionSensor = sensors.Where(sensorProp => sensorProp.SensorConnectionType == SensorSpec.ConnectionType.External).FirstOrDefault(customSensor => customSensor.HIDUsage.ToString() == "551");
                if (customVisionSensor != null)
                {
                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor with vision capability was found.");
                    keyValuePairs.Add(SensorType.Vision, new Guid(customVisionSensor.SensorId.ToString()));
                }
                else
                {
                    _Logger.Debug($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor with vision capability was not found.");
                }

                // Unlike GetExternalToFSensorOrDefault, this match has no device-path filter, so
                // the sensor toggled here can differ from the one detected at registration.
                Sensor customTofSensor = sensors.Where(sensorProp => sensorProp.SensorConnectionType == SensorSpec.ConnectionType.External).FirstOrDefault(y => y.HIDUsage.ToString() == "17");
                if (customTofSensor != null)
                {
                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor with ToF capability was found.");
                    keyValuePairs.Add(SensorType.ToF, new Guid(customTofSensor.SensorId.ToString()));
                }
                else
                {
                    _Logger.Debug($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor with ToF capability was not found.");
                }
            }
            catch (Exception exception)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Exception occurred in GetExternalSensorGuid() method.", exception);
                // Rethrown so ToggleToFSensor reports failure instead of acting on a partial map.
                throw;
            }
            return keyValuePairs;
        }

        /// <summary>
        /// Attached to the cloned external ToF sensor. It undoes registration, returning the
        /// category to Internal or None and restoring the saved State and camera choices.
        /// </summary>
        private static void Item_SensorLeave(Sensor sensor, Guid sensorId)
        {
            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor disconnected and {Plugin<ProximitySensor>.Instance.ProximityPluginState}.");

            var oldCategory = SensorCategory.None;
            var newCategory = SensorCategory.None;

            // Held for the whole teardown so a SensorEnter cannot re-register until the category
            // and flags are consistent.
            lock (_SensorEventLock)
            {
                // Cleared first so the next arrival event runs RegisterForExternalSensor again.
                isExternalSensorInitialized = false;
                oldCategory = PersistentSettings.SensoryCategory;

                // Example: an internal ToF sensor gives Internal; no internal sensor gives None.
                if (PersistentSettings.InternalSensorType != SensorType.None)
                {
                    PersistentSettings.SensoryCategory = SensorCategory.Internal;
                }
                else
                {
                    PersistentSettings.SensoryCategory = SensorCategory.None;
                }

                // Restores the value saved at registration, which was forced false while the
                // external sensor was attached.
                Settings.Settings.State.Value = PersistentSettings.PreviousStateValue;
                newCategory = PersistentSettings.SensoryCategory;

                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor {sensorId} is disconnected. Sensor Type: {PersistentSettings.SensoryCategory}.");

                // Clears IsExternalSensorActive whatever the HID result, so the next registration
                // starts from the inactive state.
                DisableExternalToFSensor();
                // Runs after the category drops, so read-only status is recomputed from the
                // monitor count alone.
                HandleEnableWithExternalMonitor();
                // Publishes ExternalSensorConnected as false, since the category is now Internal
                // or None.
                UpdateExternalSensorConnectedState();

                // RestoreCameraBasedFeatures acts further only when the category is Internal and
                // the internal sensor has vision.
                if (IsCameraFeaturePlatformSupported || Settings.Settings.State.Value == true)
                {
                    RestoreCameraBasedFeatures();
                }

                // Re-scans with a new source and records whatever external sensors remain after
                // this one left.
                PersistentSettings.ExternalSensorType = GetExternalSensorType();
            }

            // Runs outside the lock. Unlike registration, the category message is sent even when
            // old and new are equal.
            _WalkAwayMuteHandler.AdjustPresenceChangedEvent();
            AnnunciatorNotifications.SendAnnunciatorMessages("SensorCategory", oldCategory.ToString(), newCategory.ToString());
        }

        /// <summary>
        /// Handles every sensor arrival. Registration runs only while no external sensor is
        /// initialized, but the connected flag is republished on every event.
        /// </summary>
        private static void SensorManager_SensorEnter(Sensor sensor, SensorState state)
        {
            _Logger.Debug($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor initialized and sensor state is {state} and {Plugin<ProximitySensor>.Instance.ProximityPluginState.State}.");

            lock (_SensorEventLock)
            {
                if (!isExternalSensorInitialized)
                {
                    _Logger.Debug($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor about to initialize the sensor");
                    // Sleeps two seconds while holding _SensorEventLock, so a departure arriving
                    // during the wait blocks until registration finishes.
                    Thread.Sleep(2000);
                    // Returns early if the category is already External or Mixed, so an arrival
                    // with nothing new does not overwrite saved state.
                    ExternalSensors.RegisterForExternalSensor();
                    ExternalSensors.HandleEnableWithExternalMonitor();
                }
            }
            // Runs for each arrival, including those that skipped registration.
            UpdateExternalSensorConnectedState();
        }

        /// <summary>
        /// Acts only in the Mixed category with an internal vision-capable sensor. It saves each
        /// user choice into its *Userselection field and then switches the feature off.
        /// </summary>
        private static void DisableCameraBasedFeatures()
        {
            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor connected so disabling camera based features");

            try
            {
                if (PersistentSettings.SensoryCategory == SensorCategory.Mixed)
                {
                    if (PersistentSettings.InternalSensorType == SensorType.Vision ||
                        PersistentSettings.InternalSensorType == SensorType.ToFAndVision)
                    {
                        if (IsODPlatformSupported)
                        {
                            // Onlooker detection is saved and turned off only on the platform type
                            // that supports it.
                            PersistentSettings.OnLookerUserselection = BoolToSettingValueTypeConverter(PersistentSettings.IsOnlookerEnabledByUser);
                            ProximitySensorConfiguration.HumanPresenceClient.OnLookerDetectionSettings.SetIsEnabled(false);
                        }
                        PersistentSettings.AdaptiveDimmingUserselection = BoolToSettingValueTypeConverter(PersistentSettings.IsAdaptiveDimmingEnabledByUser);

                        // Privacy is saved only if no earlier choice is pending, so a second call
                        // does not replace it. Onlooker and dimming choices are overwritten on
                        // each call.
                        if (PersistentSettings.PrivacyEnabledUserselection == SettingsValueType.NotSet)
                        {
                            PersistentSettings.PrivacyEnabledUserselection = BoolToSettingValueTypeConverter(PersistentSettings.PrivacyEnabledCache);
                        }

                        ProximitySensorConfiguration.HumanPresenceClient.AdaptiveDimmingSettings.SetIsEnabled(false);
                        ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.SetPrivacyEnabled(false);
                    }
                }
            }
            catch (Exception exception)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Some error occurred on DisableCameraBasedFeatures().", exception);
            }
        }

        /// <summary>
        /// Mirror of DisableCameraBasedFeatures. It acts only in the Internal category with a
        /// vision-capable internal sensor.
        /// </summary>
        private static void RestoreCameraBasedFeatures()
        {
            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor disconnected so enabling camera based features");

            try
            {
                if (PersistentSettings.SensoryCategory == SensorCategory.Internal)
                {
                    if (PersistentSettings.InternalSensorType == SensorType.Vision ||
                        PersistentSettings.InternalSensorType == SensorType.ToFAndVision)
                    {
                        // Each saved choice is applied and then reset to NotSet, so a choice is
                        // restored once and a later call with nothing saved changes nothing.
                        if (PersistentSettings.OnLookerUserselection != SettingsValueType.NotSet)
                        {
                            PersistentSettings.IsOnlookerEnabledByUser = SettingValueTypeToBoolConverter(PersistentSettings.OnLookerUserselection);
                            PersistentSettings.OnLookerUserselection = SettingsValueType.NotSet;
                            // Applies the restored flag to the running onlooker feature.
                            Plugin<ProximitySensor>.Instance.RefreshOnlookerState();
                        }

                        if (PersistentSettings.AdaptiveDimmingUserselection != SettingsValueType.NotSet)
                        {
                            PersistentSettings.IsAdaptiveDimmingEnabledByUser = SettingValueTypeToBoolConverter(PersistentSettings.AdaptiveDimmingUserselection);
                            PersistentSettings.AdaptiveDimmingUserselection = SettingsValueType.NotSet;
                            Plugin<ProximitySensor>.Instance.RefreshAdaptiveDimmingState();
                        }

                        if (PersistentSettings.PrivacyEnabledUserselection != SettingsValueType.NotSet)
                        {
                            ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.SetPrivacyEnabled(SettingValueTypeToBoolConverter(PersistentSettings.PrivacyEnabledUserselection));
                            PersistentSettings.PrivacyEnabledUserselection = SettingsValueType.NotSet;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Some error occurred on RestoreCameraBasedFeatures().", exception);
            }
        }

        /// <summary>
        /// Example: null gives NotSet, true gives SetToTrue, false gives SetToFalse, so NotSet
        /// marks that no choice was saved.
        /// </summary>
        private static SettingsValueType BoolToSettingValueTypeConverter(bool? pValue)
        {
            if (pValue == null)
            {
                return SettingsValueType.NotSet;
            }
            else if (pValue == true)
            {
                return SettingsValueType.SetToTrue;
            }
            else
            {
                return SettingsValueType.SetToFalse;
            }
        }

        private static bool SettingValueTypeToBoolConverter(SettingsValueType pSettingsValueType)
        {
            // NotSet and SetToFalse both map to false. Callers check for NotSet first, so only
            // real saved choices reach this conversion.
            return pSettingsValueType == SettingsValueType.SetToTrue;
        }

        /// <summary>
        /// Opens and disposes a new source for each call, so the result reflects the sensors
        /// present at that moment.
        /// </summary>
        private static SensorType GetExternalSensorType()
        {
            using (SensorSource source = new SensorSource())
            {
                return ExternalSupportedSensors.DetectExternalSensors(source).ToSensorType();
            }
        }

        /// <summary>
        /// UpdateExternalSensorConnectedState
        /// </summary>
        private static void UpdateExternalSensorConnectedState()
        {
            // True only for External or Mixed. Example: Mixed gives true and Internal gives false.
            // The result of the write is logged and not acted on.
            bool externalSensorConnected = (PersistentSettings.SensoryCategory == SensorCategory.External || PersistentSettings.SensoryCategory == SensorCategory.Mixed);
            var result = SettingsManager.SetSetting("ExternalSensorConnected", externalSensorConnected);
            _Logger.Info($"{nameof(UpdateExternalSensorConnectedState)}() connected: {externalSensorConnected}, result: {result} ");
        }

        /// <summary>
        /// Stricter than the ToF match in GetExternalSensorGuid. The sensor must also have a device
        /// path containing the given text, compared in upper case. Any exception, including one
        /// from a missing path, is logged and gives null.
        /// </summary>
        public static SensorInfoEx GetExternalToFSensorOrDefault(Sensor[] sensors)
        {
            try
            {
                Sensor customTofSensor = sensors.Where(sensorProp => sensorProp.SensorConnectionType == SensorSpec.ConnectionType.External).FirstOrDefault(customSensor => customSensor.HIDUsage.ToString() == "17" && customSensor.SensorDevicePath.ToUpperInvariant().Contains("413C"));
                if (customTofSensor != null)
                {
                    return SensorInfoEx.CreateExternalToFSensor(customTofSensor);
                }
            }
            catch (Exception exception)
            {
                _Logger.Warn($"GetExternalToFSensorOrDefault Exception occurred!!", exception);
            }

            return null;
        }

        /// <summary>
        /// Returns the first external sensor with the matching HIDUsage text, or null when there is
        /// none or the search throws.
        /// </summary>
        public static SensorInfoEx GetExternalVisionSensorOrDefault(Sensor[] sensors)
        {
            try
            {
                Sensor customVisionSensor = sensors.Where(sensorProp => sensorProp.SensorConnectionType == SensorSpec.ConnectionType.External).FirstOrDefault(customSensor => customSensor.HIDUsage.ToString() == "551");
                if (customVisionSensor != null)
                {
                    return SensorInfoEx.CreateExternalVisionSensor(customVisionSensor);
                }
            }
            catch (Exception exception)
            {
                _Logger.Warn($"GetExternalVisionSensorOrDefault() Exception occurred!!", exception);
            }

            return null;
        }
        #endregion
    }
}
