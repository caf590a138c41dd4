/*
 * Handles the plugin's shutdown and serves the proximity sensor contract. OnDeactivate detaches
 * the settings and scheduler handlers and calls UninitVoip. OnStop saves and clears the external
 * privacy state, re-enables locking when a snooze timer is set, stops an active OD snooze, then
 * disposes the sensor handlers and container and closes the monitor listener. OnNotification keeps
 * the remembered safe-screen state in step with BIOS alert events. The contract getters read
 * PersistentSettings, GetSystemInfo collects sensor details from a short-lived SensorSource, and
 * the metadata-changing handler refuses lock changes by throwing.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.OnLookerDetection;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.SensorHelper;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using Torritix.Enterprise.Client.Framework.Scheduler;
using Torritix.Enterprise.Client.Framework.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor
{
    /// <summary>
    /// Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor
    /// </summary>
    public sealed partial class ProximitySensor : Plugin<ProximitySensor>, Contract.ProximitySensor.IProximitySensor
    {
        /// <summary>
        /// Removing a handler that is not attached is a no-op for C# events, so calling this more
        /// than once does not throw from these lines.
        /// </summary>
        protected override void OnDeactivate()
        {
            PluginSettings.ValueChanging -= this.PluginSettings_ValueChanging;
            PluginSettings.ValueChanged -= this.PluginSettings_ValueChanged;
            PluginSettings.MetadataChanging -= this.PluginSettings_MetadataChanging;
            PluginSettings.MetadataChanged -= this.PluginSettings_MetadataChanged;
            Scheduler.EventExpired -= Scheduler_EventExpiredAsync;
            _WalkAwayMuteHandler.UninitVoip();
        }

        /// <summary>
        /// Every notification is logged, but only BIOS alert events can change state; any other
        /// event id is ignored.
        /// </summary>
        protected override void OnNotification(Guid eventId, string source, string eventType, IReadOnlyList<Contract.Notification.NotificationArgument> args)
        {
            _Logger.Info(Instance.PluginIdentity + " - OnNotification: " + eventType);
            if (eventId == Contract.BiosAlert.BiosAlertEvent.OnEvent)
            {
                _Logger.Info(string.Format("{0} - Is OD Notification through plugin: {1}", Instance.PluginIdentity, PersistentSettings.IsODNotificationThroughPlugin));
                // When OD notifications go through the plugin, the method returns before the
                // safe-screen flag is touched. For example, a "Privacy_SafeScreenOn" event then
                // changes nothing.
                if (PersistentSettings.IsODNotificationThroughPlugin) return;
                // The comparison is exact and case-sensitive. Any other event type leaves
                // IsSafeScreenEnabledPreviously at its current value.
                if (eventType == "Privacy_SafeScreenOn")
                    PersistentSettings.IsSafeScreenEnabledPreviously = true;
                else if (eventType == "Privacy_SafeScreenOff")
                    PersistentSettings.IsSafeScreenEnabledPreviously = false;
            }
        }

        protected override void OnStop()
        {
            _Logger.Info(Instance.PluginIdentity + " - OnStop");
            // Privacy state is saved and cleared only for an external sensor. Other sensor types
            // skip straight to the common cleanup.
            if (SensorType == Contract.ProximitySensor.SensorType.External)
            {
                var privacyState = ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.GetPrivacyEnabled();
                // The value is stored only when privacy is on. When it is off, the stored
                // PrivacyEnabled is left as it was.
                if (privacyState)
                {
                    PersistentSettings.PrivacyEnabled = privacyState ? Constants.SettingsValueType.Enabled : Constants.SettingsValueType.Disabled;
                    // The saved state is flushed to configuration before privacy is switched off
                    // in the client, so the Enabled value is written out first.
                    ConfigManager.Flush(typeof(PersistentSettings));
                    ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.SetPrivacyEnabled(false);
                }
            }
            // The null-conditional call skips deletion when no debug log provider exists.
            _DebugLogProvider?.Delete();
            // Any nonzero snooze timer value turns the lock setting back on in the client. A value
            // of 0 leaves it unchanged.
            if (Settings.Settings.SnoozeTimer.Value != 0)
            {
                ProximitySensorConfiguration.HumanPresenceClient.LockSettings.SetIsEnabled(true);
            }
            if (PersistentSettings.IsODSnoozeActive)
            {
                // The result of StopSnooze is only logged. Shutdown continues whether or not the
                // snooze stopped.
                bool isStopSnooze = OnLookerToastActions.StopSnooze();
                _Logger.Info(isStopSnooze ? $"{Instance.PluginIdentity} - ODSnooze: On Looker Detection Snooze is stopped successfully from OnActivateMethod()." : $"{Instance.PluginIdentity} - ODSnooze: On Looker Detection Snooze is stopped Unsuccessfully from OnActivateMethod().");
            }
            // Sensor handlers are disposed before the container that configures them.
            ExternalSensors.DisposeSensorManagerHandlers();
            ProximitySensorConfiguration.DisposeContainer();
            // The handler is detached before the listener is closed, so no event reaches it during
            // the close.
            MonitorListener.EventOccurred -= MonitorListener_EventOccurred;
            MonitorEventsListener.CloseEventListener();
        }


        /// <summary>
        /// The configuration handler is typed to ProximitySensorConfig.
        /// </summary>
        protected override IConfigurationHandler CreateConfigurationHandler()
        {
            return new ConfigurationHandler<ProximitySensorConfig>();
        }

        /// <summary>
        /// The value is only assigned here. Unlike OnStop, no ConfigManager.Flush follows.
        /// </summary>
        public void SetOnboardingCompletionStatus(bool value)
        {
            PersistentSettings.OnboardingCompletionStatus = value;
        }

        /// <summary>
        /// Method that returns the Sensor Type
        /// </summary>
        /// <returns>Sensor Type</returns>
        public Contract.ProximitySensor.SensorType GetSensorType()
        {
            // The stored value is returned as it is; a value with no matching member
            // passes through unchecked.
            return PersistentSettings.InternalSensorType.Value;
        }

        /// <summary>
        /// Method that returns the Platform Type
        /// </summary>
        /// <returns>Platform Type</returns>
        public Contract.ProximitySensor.PlatformType GetPlatform()
        {
            return PersistentSettings.PlatformType.Value;
        }

        /// <summary>
        /// Method that returns the Service Type
        /// </summary>
        /// <returns>Service Type</returns>
        public Contract.ProximitySensor.ServiceType GetService()
        {
            return PersistentSettings.ServiceType.Value;
        }

        /// <summary>
        /// Method that returns the Sensor Category
        /// </summary>
        /// <returns>Sensor Category</returns>
        public Contract.ProximitySensor.SensorCategory GetSensorCategory()
        {
            return PersistentSettings.SensoryCategory.Value;
        }

        /// <summary>
        /// Method to check whether DPeM is installed or not
        /// </summary>
        /// <returns>true if installed, false if not</returns>
        public bool IsDPeMInstalled()
        {
            return DPeMExtensions.IsDPeMInstalled();
        }

        /// <summary>
        /// Method to get DPeM installed path
        /// </summary>
        /// <returns>Installed path</returns>
        public string GetDPeMPath()
        {
            // The value stored under "InstallPath" is returned through ToString.
            return DPeMExtensions.GetDPeMValues("InstallPath").ToString();
        }
        /// <summary>
        /// Method to check whether OD Snooze is active
        /// </summary>
        /// <returns>true if OD Snooze is active else false</returns>
        public bool IsODSnoozeEnabled()
        {
            return PersistentSettings.IsODSnoozeActive;
        }
        /// <summary>
        /// Method to stop OD Snooze
        /// </summary>
        /// <returns>Task</returns>
        public Task StopODSnooze()
        {
            // StopSnooze runs on a thread-pool thread. Its bool result is hidden behind the plain
            // Task type, so callers see only completion.
            return Task.Run(() => OnLookerToastActions.StopSnooze());
        }
        /// <summary>
        /// Method to start OD Snooze
        /// </summary>
        /// <returns>true if the snooze was started, false if it was already active</returns>
        public bool StartODSnooze()
        {
            _Logger.Info(PluginName + " - OD Start Snooze action initiated .");
            // This returns true once the snooze button action has run. It returns false, with no
            // action, when a snooze is already active; for example, a second call during a snooze
            // returns false.
            if (!PersistentSettings.IsODSnoozeActive)
            {
                OnLookerToastActions.OnLookerSnoozeButtonEvent();
                return true;
            }
            _Logger.Info(PluginName + " - OD Snooze is already active and cannot set the snooze value .");
            return false;
        }

        /// <summary>
        /// Method to get the proximity sensor info and sdk info details.
        /// </summary>
        /// <returns>SystemInfo</returns>
        public Contract.ProximitySensor.SystemInfo GetSystemInfo()
        {
            // The list holds at most four entries, always in this order: internal ToF, internal
            // vision, external ToF, external vision. A sensor that is not found is left out, so
            // the list can be empty.
            var listSensors = new List<Contract.ProximitySensor.SensorInfo>();
            // Every lookup and ToSensorInfo conversion happens inside the using block, while the
            // SensorSource is still undisposed.
            using (var sensorSource = new SensorSource())
            {
                var internalToF = InternalSensors.GetInternalToFSensorOrDefault(sensorSource.Sensors);
                var internalVision = InternalSensors.GetInternalVisionSensorOrDefault(sensorSource.Sensors);
                var externalToF = ExternalSensors.GetExternalToFSensorOrDefault(sensorSource.Sensors);
                var externalVision = ExternalSensors.GetExternalVisionSensorOrDefault(sensorSource.Sensors);

                if (internalToF != null)
                {
                    listSensors.Add(internalToF.ToSensorInfo());
                }
                if (internalVision != null)
                {
                    listSensors.Add(internalVision.ToSensorInfo());
                }
                if (externalToF != null)
                {
                    listSensors.Add(externalToF.ToSensorInfo());
                }
                if (externalVision != null)
                {
                    listSensors.Add(externalVision.ToSensorInfo());
                }


            }
            // The version values are read after the sensor source is disposed and do not depend on
            // it.
            return new Contract.ProximitySensor.SystemInfo
            {
                IPFVersion = IPFExtensions.GetIpfSdkVersionOrDefault(),
                ICSTVersion = IntelServiceInfoCollector.GetICSTVersionOrDefault(),
                Sensors = listSensors
            };
        }

        /// <summary>
        /// The exception is thrown inside the event handler, so it propagates to the code that
        /// raised MetadataChanging.
        /// </summary>
        private void PluginSettings_MetadataChanging(object sender, MetadataChangingEventArgs e)
        {
            // IsLocked is parsed from its string form. If parsing fails, isLocked is false and the
            // message reads "unlock"; the value only shapes the message wording.
            bool.TryParse(e.Metadata.IsLocked.ToString(), out bool isLocked);
            // Only a setting whose last name part is "WalkAwayLockTimer" is guarded, and only
            // while IsWalkAwayLockLocked is set. Every other metadata change passes through.
            if ((e.Name.LastPart == "WalkAwayLockTimer") && Settings.ProxySettings.IsWalkAwayLockLocked)
                throw new Exception($"Cannot {(isLocked ? "lock" : "unlock")} feature as WalkAwayLock setting is locked.");
        }
    }
}
