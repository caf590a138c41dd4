/*
 * Sets up the proximity sensor plugin's persisted configuration and handles its snooze and
 * telemetry scheduling. SavePersistentSettingsFile binds PersistentSettings to a local XML file.
 * DetectPlatform matches PnP device IDs from WMI to a platform, and DetectSensor reports which
 * internal sensors exist. SetEssentials maps the stored Platform to a Service and picks an
 * application name; SetPersistentSettings then copies Platform, SensorType and that Service into
 * PersistentSettings and derives vision and category flags. TriggerSnoozeTimer registers one-time
 * scheduler events, and Scheduler_EventExpiredAsync reacts to them by arming one-shot callback
 * timers or sending telemetry.
 */
using System;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.LookAwayDetection;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.SensorHelper;
using Torritix.Enterprise.Client.Framework.Scheduler;
using System.Threading;
using System.IO;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor
{
    public sealed partial class ProximitySensor : Plugin<Plugin.ProximitySensor.ProximitySensor>, Contract.ProximitySensor.IProximitySensor
    {
        #region Private Methods
        /// <summary>
        /// Binds PersistentSettings to ProximitySensor.cfg through a FirstReadLastWriteSelector. On
        /// any exception it deletes that file and binds again to a fresh one, so values persisted
        /// in the old file are lost in that case. An exception during the retry is not caught here
        /// and reaches the caller.
        /// </summary>
        private void SavePersistentSettingsFile()
        {
            try
            {
                XmlFileStorage storage = new XmlFileStorage(ApplicationData.GetLocalPathName("ProximitySensor.cfg"));

                // The same configuration call is repeated in the catch block, so a change to the
                // file name or selector has to be made in both places.
                ConfigManager.Configure(typeof(PersistentSettings), new FirstReadLastWriteSelector(storage), true);
                _Logger.Info($"{PluginIdentity} - Persistent settings file configured.");
            }
            catch (Exception ex)
            {
                _Logger.Error($"{PluginIdentity} - SavePersistentSettingsFile: Exception: ", ex);

                // If there any issues due to modification of file can lead to multiple
                // issues such as Access Denied, IO exception. To avoid such cases, delete
                // the existing file and create a new file if any exceptions are found.
                String storagelocation = ApplicationData.GetLocalPathName("ProximitySensor.cfg");

                // Deleting first makes the retry start from an empty store. File.Delete does not
                // throw when the file is already absent.
                File.Delete(storagelocation);

                XmlFileStorage storage = new XmlFileStorage(storagelocation);
                ConfigManager.Configure(typeof(PersistentSettings), new FirstReadLastWriteSelector(storage), true);
                _Logger.Info($"{PluginIdentity} - Persistent settings file configured.");
            }
        }

        /// <summary>
        /// Walks Win32_PnPEntity devices in the order WMI returns them and returns the platform of
        /// the first device ID that matches. If nothing matches, it returns ADL when
        /// IPFExtensions.IsIPFInstalled is true. Otherwise, or on any exception, it returns
        /// INVALID. Because the loop returns on the first match, a machine exposing two matching
        /// devices gets whichever comes first.
        /// </summary>
        internal static PlatformType DetectPlatform()
        {
            _Logger.Info($"Starting to detect the platform.");

            try
            {
                ManagementObjectSearcher searcher;

                // If management class attempted to search is invalid, It will throw exception. 
                // called the query to retrieve device information for checking specific platforms with device Id
                searcher = new ManagementObjectSearcher(@"root\CIMV2", @"SELECT * FROM Win32_PnPEntity");


                // Every device ID is logged, so this loop writes one info line per PnP device on
                // the machine.
                foreach (ManagementObject obj in searcher.Get().Cast<ManagementObject>())
                {
                    // A null DeviceID converts to an empty string rather than throwing, so that
                    // device simply matches no pattern.
                    String id = Convert.ToString(obj["DeviceID"]);

                    _Logger.Info($"Device Id found on the platform {id}.");

                    // Checking for Vendor ID in Pcommand Output
                    if (id.Contains(@"PCI\VEN_8086"))
                    {
                        if (id.Contains(@"PCI\VEN_8086&DEV_02FC"))
                        {
                            return PlatformType.LK15;
                        }

                        if (id.Contains(@"PCI\VEN_8086&DEV_06FC"))
                        {
                            return PlatformType.ADL2;
                        }

                        if (id.Contains(@"PCI\VEN_8086&DEV_9DFC"))
                        {
                            return PlatformType.KBL;
                        }

                        // Two different device IDs both map to WHL.
                        if (id.Contains(@"PCI\VEN_8086&DEV_A0FC") || id.Contains(@"PCI\VEN_8086&DEV_43FC"))
                        {
                            return PlatformType.WHL;
                        }
                    }
                }

                // Reached only after every device was checked without a match.
                _Logger.Info($"Starting the ADL validation as no device id matching ADL is found.");

                // When IPF is installed and no device ID above matched, the result is ADL.
                if (IPFExtensions.IsIPFInstalled())
                {
                    _Logger.Info($"IPF is installed on the device. Hence the platform is ADL.");
                    return PlatformType.ADL;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"Exception occurred in DetectPlatform() method.", ex);
            }

            // INVALID covers both outcomes: no match without IPF installed, and an exception
            // during the query.
            return PlatformType.INVALID;
        }

        /// <summary>
        /// Opens a SensorSource and asks InternalSensors for the internal ToF and vision sensors.
        /// It reports TOF_VISION when both are present, then TOF, then VISION, and otherwise
        /// UNKNOWN; an exception also yields UNKNOWN. The using block disposes the source before
        /// any result is returned.
        /// </summary>
        internal static SensorType DetectSensor()
        {
            _Logger.Info($"Starting to detect the sensor on the platform.");

            try
            {
                using (SensorSource source = new SensorSource())
                {
                    var tofSensor = InternalSensors.GetInternalToFSensorOrDefault(source.Sensors);
                    var visionSensor = InternalSensors.GetInternalVisionSensorOrDefault(source.Sensors);

                    // The combined case must be tested first. For example, with both sensors
                    // non-null, testing tofSensorPresent first would return TOF and drop the
                    // vision capability.
                    var bothSensorsPresent = tofSensor != null && visionSensor != null;
                    var tofSensorPresent = tofSensor != null;
                    var visionSensorPresent = visionSensor != null;

                    if (bothSensorsPresent)
                    {
                        _Logger.Info($"Sensor Type is {SensorType.TOF_VISION}. {tofSensor} {visionSensor}");
                        return SensorType.TOF_VISION;
                    }
                    else
                        if (tofSensorPresent)
                    {
                        _Logger.Info($"Sensor Type is {SensorType.TOF}. {tofSensor}");
                        return SensorType.TOF;
                    }
                    else
                            if (visionSensorPresent)
                    {
                        _Logger.Info($"Sensor Type is {SensorType.VISION}. {visionSensor}");
                        return SensorType.VISION;
                    }

                    _Logger.Info($"Sensor Type is {SensorType.UNKNOWN}.");
                    return SensorType.UNKNOWN;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"Exception occurred in DetectSensor() method.", ex);
            }

            return SensorType.UNKNOWN;
        }

        /// <summary>
        /// Compares the CameraVisionSensing attribute, read through the settings of another plugin,
        /// with the privacy status from HumanPresenceClient. It returns true when the two already
        /// agree or were made to agree. When they differ, the attribute is set to follow the
        /// privacy status. If that write fails, the camera-based detection feature is changed to
        /// match the attribute instead. It returns false on cancel, on a missing attribute and on
        /// exception.
        /// </summary>
        private static bool ValidateCameraVisionSensing()
        {
            try
            {
                var biosAttrVisionSensing = SettingsExtensions.GetSetting("IBiosAttributes.Settings.CameraVisionSensing");

                if (!String.IsNullOrEmpty(biosAttrVisionSensing))
                {
                    // Only "enabled", in any letter case, counts as true; any other non-empty
                    // value is treated as false.
                    var isBiosAttrVisionSensingEnabled = biosAttrVisionSensing.ToLower().Equals("enabled");                    

                    // privacyStatus is dynamic, so the equality test and the ternary below are
                    // resolved at run time and depend on GetPrivacyEnabled returning a
                    // bool-compatible value.
                    dynamic privacyStatus;

                    // get privacy status using HPS API
                    privacyStatus = ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.GetPrivacyEnabled();

                    _Logger.Info($"Privacy enabled value is {privacyStatus}, CameraVisionSensing: {isBiosAttrVisionSensingEnabled}");                    

                    // Example: an attribute of "Enabled" with privacy true agrees, so nothing is
                    // written. "Disabled" with privacy true leads to writing "Enabled".
                    if (isBiosAttrVisionSensingEnabled == privacyStatus)
                    {

                        _Logger.Info($"CameraVisionSensing setting in BIOSAttributes plugin and PrivacyEnabled value in ProximitySensor plugin are same.");
                        return true;
                    }

                    _Logger.Info($"CameraVisionSensing setting in BIOSAttributes plugin and PrivacyEnabled value in ProximitySensor plugin are not same and so updating the value.");
                    // Get feature status based on Privacy.
                    String featureStatus = privacyStatus ? "Enabled" : "Disabled";                    

                    var operation = SettingsExtensions.SetSetting("IBiosAttributes.Settings.CameraVisionSensing", featureStatus);

                    if (SettingsChangeResultEx.IsSucceeded(operation))
                    {
                        return true;
                    }
                    else if (SettingsChangeResultEx.IsFailed(operation, out DisplayableValue<string>? failReason))
                    {
                        // On this path the BIOS value wins. The feature is set from
                        // isBiosAttrVisionSensingEnabled, and the success of that call becomes the
                        // method's result.
                        _Logger.Error($"Failed to set CameraVisionSensing setting in BIOSAttributes plugin. Reason: {failReason}, will change feature status to fit CameraVisionSensing");
                        var conflictStatus = isBiosAttrVisionSensingEnabled ? "Disabling" : "Enabling";
                        return ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.SetCameraBasedDetectionWithoutBiosAttr(
                            isBiosAttrVisionSensingEnabled, conflictStatus).IsSucceeded();
                    }
                    else if (SettingsChangeResultEx.IsCancelled(operation))
                    {
                        _Logger.Info($"Set operation for CameraVisionSensing setting in BIOSAttributes plugin is cancelled.");
                        return false;
                    }
                }

                // Reached when the attribute is null or empty. It is also reached when the set
                // result is neither succeeded, failed nor cancelled, which then returns false.
                _Logger.Error($"CameraVisionSensing from IBIOSAttributes plugin is unavailable. {biosAttrVisionSensing}");
            }

            catch (Exception ex)
            {
                _Logger.Error($"Exception occurred while validating camera vision sensing with CameraBasedDetection.", ex);
            }

            return false;
        }

        /// <summary>
        /// Calls SystemConfiguration.SystemInformation, then maps the Platform already held by the
        /// plugin to a Service: LK15, ADL2 and KBL give LP, WHL gives HDDService, and ADL gives
        /// LookService. For INVALID or any other value it only logs or does nothing, leaving
        /// Service unchanged. An exception skips the remaining steps, including SetApplicationName,
        /// and is only logged.
        /// </summary>
        private void SetEssentials()
        {
            try
            {
                SystemConfiguration.SystemInformation();

                _Logger.Info($"{PluginIdentity} - Platform detected that is saved is: {Platform}");
                _Logger.Info($"{PluginIdentity} - Sensor detected that is saved is: {SensorType}");

                // Checking for the Platform type and based on the platform type, setting the service type.
                if (Platform == PlatformType.LK15 || Platform == PlatformType.ADL2 || Platform == PlatformType.KBL)
                {
                    Service = ServiceType.LP;
                }
                else if (Platform == PlatformType.WHL)
                {
                    Service = ServiceType.HDDService;
                }
                else if (Platform == PlatformType.ADL)
                {
                    Service = ServiceType.LookService;
                }
                else if (Platform == PlatformType.INVALID)
                {
                    _Logger.Info($"{PluginIdentity} - This is an unsupported platform.");
                }

                _Logger.Info($"{PluginIdentity} - Service type that is saved as persistent setting is: {Service}");

                SetApplicationName();
            }
            catch (Exception ex)
            {
                _Logger.Error($"Exception occurred in SetEssentials() method.", ex);
            }
        }

        /// <summary>
        /// Sets ClientApplicationName from a case-insensitive match of ClientServiceName against
        /// two known service names, and clears it to String.Empty for any other name. A null
        /// ClientServiceName throws at Equals; that is caught and logged, and ClientApplicationName
        /// is left unchanged.
        /// </summary>
        private void SetApplicationName()
        {
            try
            {
                _Logger.Info(Plugin.ProximitySensor.ProximitySensor.Instance.PluginIdentity + $" - Application client service name is {ClientServiceName}");

                if (ClientServiceName.Equals("RalveZa", StringComparison.OrdinalIgnoreCase))
                {
                    ClientApplicationName = RalveZaAppName;
                }
                else if (ClientServiceName.Equals("FusionService", StringComparison.OrdinalIgnoreCase))
                {
                    ClientApplicationName = SytaNixAppName;
                }
                else
                {
                    ClientApplicationName = String.Empty;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(PluginIdentity + $" - Exception occurred in SetApplicationName() method.", ex);
            }
        }

        /// <summary>
        /// Copies Platform, SensorType and Service into PersistentSettings and derives flags from
        /// the stored sensor type. Service is read as SetEssentials left it, so this must run after
        /// that method to persist the newly mapped service.
        /// </summary>
        private void SetPersistentSettings()
        {
            try
            {
                // Setting the platform type as a persistent setting.
                PersistentSettings.PlatformType = Platform;

                PersistentSettings.InternalSensorType = SensorType;

                // Setting the service type as a persistent setting.
                PersistentSettings.ServiceType = Service;

                // The description is taken from the value just stored in PersistentSettings, cast
                // back to ServiceType, rather than from Service directly.
                ServiceFullName = ((ServiceType)PersistentSettings.ServiceType).GetDescription();

                _Logger.Info($"{PluginIdentity} - Installed Service Name: {ServiceFullName}");

                if (Platform == PlatformType.ADL)
                {
                    // Example: on ADL, TOF_VISION or VISION makes this true, while TOF or UNKNOWN
                    // makes it false. Unlike IsPlatformWithVisionSensor, this flag is also written
                    // when false.
                    PersistentSettings.IsADLPlatformWithVisionSensor = PersistentSettings.InternalSensorType != SensorType.UNKNOWN && PersistentSettings.InternalSensorType != SensorType.TOF;
                    _Logger.Info($"{PluginIdentity} - The value of IsADLPlatformWithVisionSensor: {PersistentSettings.IsADLPlatformWithVisionSensor}.");
                }

                // This flag is only ever set to true here. For TOF or UNKNOWN, the value already
                // persisted is left in place.
                if (PersistentSettings.InternalSensorType == SensorType.TOF_VISION ||
                    PersistentSettings.InternalSensorType == SensorType.VISION)
                {
                    PersistentSettings.IsPlatformWithVisionSensor = true;
                    _Logger.Info($"{PluginIdentity} - The value of IsPlatformWithVisionSensor: {PersistentSettings.IsPlatformWithVisionSensor}.");
                }

                // Any detected sensor type gives Onlooker; only UNKNOWN gives Gandalf.
                PersistentSettings.SensoryCategory = PersistentSettings.InternalSensorType != SensorType.UNKNOWN ?
                    SensorCategory.Onlooker : SensorCategory.Gandalf;


            }
            catch (Exception ex)
            {
                _Logger.Error($"Exception occurred in SetPersistentSettings() method.", ex);
            }
        }

        /// <summary>
        /// Returns false only when snoozeType is not a defined SchedulerEventType value. Otherwise
        /// it returns true even when nothing was registered, for example for a non-positive
        /// duration or for an event other than the two snooze timers. A registration fires once at
        /// local time now plus snoozeDuration minutes, so 15 schedules it 15 minutes ahead.
        /// </summary>
        internal bool TriggerSnoozeTimer(Enum snoozeType, int snoozeDuration)
        {
            // Returns false when the events are not defined
            if (!Enum.IsDefined(typeof(SchedulerEventType), snoozeType))
            {
                return false;
            }

            // Logger for which event did it get triggered
            _Logger.Info("Event - " + Enum.GetName(typeof(SchedulerEventType), snoozeType) + " triggered");

            // Registering the event only when the snooze time is greater than 0.
            if (snoozeType is SchedulerEventType)
            {
                // The cast is valid because the type test above has already passed.
                switch ((SchedulerEventType)snoozeType)
                {
                    case SchedulerEventType.WALSnoozeTimer:
                        // A zero or negative duration registers nothing, yet the method still
                        // returns true.
                        if (snoozeDuration > 0)
                        {
                            Scheduler.RegisterOneTimeEvent((int)SchedulerEventType.WALSnoozeTimer,
                                                       DateTime.Now.AddMinutes(snoozeDuration));
                            _Logger.Info($"Event {SchedulerEventType.WALSnoozeTimer} registered successfully");
                        }
                        break;

                    case SchedulerEventType.ODSnoozeTimer:
                        if (snoozeDuration > 0)
                        {
                            Scheduler.RegisterOneTimeEvent((int)SchedulerEventType.ODSnoozeTimer,
                                                       DateTime.Now.AddMinutes(snoozeDuration));
                            _Logger.Info($"Event {SchedulerEventType.ODSnoozeTimer} registered successfully");
                        }
                        break;

                    default:
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the handling on a thread-pool task. For either snooze event, it arms a one-shot
        /// Timer that calls the matching callback with state true after onlookerDetectionDelayValue
        /// milliseconds. It then unregisters the scheduler event so that event does not fire again.
        /// For LADTelemetryTimer it sends the recorded data to telemetry. Exceptions inside the
        /// task surface at the await and are logged.
        /// </summary>
        private async void Scheduler_EventExpiredAsync(object sender, PluginSchedulerEventArgs e)
        {
            try
            {
            await Task.Run(() =>
            {
                _Logger.Info($"Event - {e.ScheduledEvent.EventID}");

                // EventID is converted through its string form, so it must render as an integer to
                // match a SchedulerEventType value.
                switch (Convert.ToInt32(e.ScheduledEvent.EventID.ToString()))
                {
                    // This event is for the snooze option during look and walk away detection from ESLV
                    case (int)SchedulerEventType.WALSnoozeTimer:
                        {
                            if (walSnoozeCallbackTimer != null)
                            {
                                // Reusing the existing timer with Change restarts its countdown
                                // instead of creating a second timer, so repeated expiries still
                                // leave one pending callback; a period of 0 makes it fire once.
                                walSnoozeCallbackTimer.Change(onlookerDetectionDelayValue, 0);
                            }
                            else
                            {
                                walSnoozeCallbackTimer = new Timer(WALSnoozeCallBack, true,
                                                                    onlookerDetectionDelayValue, 0);
                            }

                            Scheduler.UnregisterEvent((int)SchedulerEventType.WALSnoozeTimer);
                            break;
                        }

                    // This event is for the snooze option during Onlooker detection from ESLV
                    case (int)SchedulerEventType.ODSnoozeTimer:
                        {
                            if (odSnoozeCallbackTimer != null)
                            {
                                // Same reuse rule as for the walk-away snooze: one timer per
                                // snooze kind, restarted on each expiry.
                                odSnoozeCallbackTimer.Change(onlookerDetectionDelayValue, 0);
                            }
                            else
                            {
                                odSnoozeCallbackTimer = new Timer(ODSnoozeCallBack, true,
                                                                    onlookerDetectionDelayValue, 0);
                            }

                            Scheduler.UnregisterEvent((int)SchedulerEventType.ODSnoozeTimer);
                            break;
                        }

                    // This event is to trigger look away detection telemetry aggregator.
                    case (int)SchedulerEventType.LADTelemetryTimer:
                        {
                            LADDimmedRecorder.SendToTelemetry();

                            // Register the LADTelemetryTimer event only if the event is about to get registered for the first time.
                            // This is to prevent memory leaks.
                            if (e.ScheduledEvent.DayInterval != (int)Settings.Settings.LADTelemetryTimerInDays.Value)
                            {
                                LADDimmedRecorder.ScheduleLADevent();
                            }
                            break;
                        }

                    default:
                        break;
                }
            });
            }
            catch (Exception ex)
            {
                _Logger.Error($"Exception occurred in Scheduler_EventExpiredAsync() method.", ex);
            }
        }

        #endregion
    }
}
