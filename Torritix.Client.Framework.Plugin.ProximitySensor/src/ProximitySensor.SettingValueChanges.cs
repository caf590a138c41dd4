/*
 * Reacts to changes of this plugin's settings in two stages. A handler that runs before a change
 * may reset the snooze timer, switch off dependent detection settings or cancel the change. A
 * handler that runs after a change announces it through annunciator messages and adjusts scheduler
 * events, VoIP handling and container state. Both handlers choose a case from the last part of the
 * setting's name, so a name with no matching case is only logged. A helper switches WalkAwayMute
 * off once the settings it relies on are off, and another reports whether a scheduler event is
 * registered.
 */
namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using Container;
    using Torritix.Obviria.Configuration;
    using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.WalkAwayMute;
    using Microsoft.Win32;
    using Notifications;
    using Settings;
    using System.ServiceProcess;
    using System.Management;
    using Contract.ProximitySensor;
    using Contract;
    using System.Threading.Tasks;
    using Torritix.Obviria;
    using Torritix.Enterprise.Client.Framework.Contract.Settings;
    using Contract.Notification;
    using Torritix.Enterprise.Client.Framework.Settings;


    public sealed partial class ProximitySensor : Plugin<ProximitySensor>, IProximitySensor
    {
        #region Private Functions

        /// <summary>
        /// Handle value changing event. Called before the setting value change. Setting can be cancelled
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        private async void PluginSettings_ValueChanging(object sender, ValueChangingEventArgs e)
        {
            // The requested transition is logged before any case can return early or cancel the
            // change.
            _Logger.Info($"Attempting to change the value of {e.Name} from {e.ValueFrom} to {e.ValueTo}");
            // Only the final segment of the setting name is compared, so the same case handles the
            // setting whatever prefix its name carries.
            switch (e.Name.LastPart)
            {
                case "WalkAwayLock":
                    // When the service is not available, the change goes ahead and the snooze
                    // timer is left as it is.
                    if (!ProximitySensorConfiguration.WindowsServiceManager.IsServiceAvailable())
                    {
                        return;
                    }

                    if (ProximitySensorConfiguration.WindowsServiceManager.GetCurrentServiceStatus() == ServiceControllerStatus.Running)
                    {
                        // SnoozeTimer is reset to 0 only when WalkAwayLock is being turned on
                        // while the service is running; turning it off, or any other service
                        // status, leaves the timer unchanged.
                        if (Convert.ToBoolean(e.ValueTo))
                        {
                            Settings.Settings.SnoozeTimer.SetValue(0);
                        }
                    }
                    break;

                case "OnlookerDetection":
                    bool onlookerDetection = Convert.ToBoolean(e.ValueTo);

                    // Enabling OnlookerDetection tries to stop the OD snooze before the new value
                    // is stored; disabling needs nothing here.
                    if (onlookerDetection)
                    {
                        TryStopODSnooze();
                    }

                    break;

                case "CameraBasedDetection":

                    bool settingValue = Convert.ToBoolean(e.ValueTo);
                    // The disable-state lock is waited on synchronously before anything else, so
                    // that a cancel set below is seen by the event source before it proceeds.
                    ProxySettings.DisableStateLock.EventAsync().GetAwaiter().GetResult();

                    // Only turning CameraBasedDetection off needs work; turning it on passes with
                    // no further checks.
                    if (!settingValue)
                    {
                        // The previous value is taken from the localized part of the displayed
                        // value and converted to bool.
                        bool previousValue = Convert.ToBoolean(((DisplayableValue<object>)e.ValueFrom).Localized);

                        // settingValue is false here, so this returns when the setting was already
                        // off, and no dependent setting is touched.
                        if (settingValue == previousValue)
                        {
                            return;
                        }

                        ISettings settingsPlugin = CommandRouter.Get<ISettings>();
                        string[] detectionSettings = new string[] { "LookAwayDetect", "OnlookerDetection", };

                        // Each dependent setting that is still on is switched off before
                        // CameraBasedDetection itself. On a platform other than RPL the loop ends
                        // after LookAwayDetect, so OnlookerDetection is left unchanged there.
                        foreach (var setting in detectionSettings)
                        {
                            if (SettingsManager.GetSettingValue<bool>(setting))
                            {
                                // If any dependent setting cannot be switched off, the change is
                                // cancelled and the lock is released before returning. The event
                                // source then keeps CameraBasedDetection at its old value.
                                if (!SettingsManager.SetSetting<bool>(setting, false))
                                {
                                    e.Cancel = true;
                                    ProxySettings.DisableStateLock.Release();
                                    return;
                                }
                            }

                            // Break the loop if this platform is not a RPL platform.
                            if (Platform != PlatformType.RPL)
                            {
                                break;
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Handle value changed event. Called after the setting value changed. Refresh starting parameters.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        private void PluginSettings_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // The log line comes first, and any exception raised while handling a case is caught
            // and logged below rather than leaving the handler.
            _Logger.Info($"The {e.Name} value is successfully changed from {e.ValueFrom} to {e.ValueTo}");
            try
            {
                switch (e.Name.LastPart)
                {
                    case "WalkAwayLock":
                        AnnunciatorNotifications.SendAnnunciatorMessages("WalkAwayLock", e.ValueFrom, e.ValueTo);

                        // Turning WalkAwayLock on drops any pending WAL snooze timer event.
                        // Turning it off may also switch WalkAwayMute off through
                        // AutoTurnOffWAMCheck.
                        if (Convert.ToBoolean(e.ValueTo))
                        {
                            Scheduler.UnregisterEvent((int)Constants.SchedulerEventType.WALSnoozeTimer);
                        }
                        else
                        {
                            AutoTurnOffWAMCheck();
                        }
                        break;

                    case "WalkAwayLockTimer":
                    case "CameraBasedDetection":
                    case "WakeOnApproach":
                    case "ODNotification":
                    case "ODSnoozeTimer":
                    case "ODPrompt":
                    case "ODNotificationFrequent":
                    case "SnoozeTimer":
                        // These settings need no reaction other than the annunciator message.
                        AnnunciatorNotifications.SendAnnunciatorMessages(e.Name.ToString(), e.ValueFrom, e.ValueTo);
                        break;

                    case "LookAwayDetect":
                        AnnunciatorNotifications.SendAnnunciatorMessages("LookAwayDetect", e.ValueFrom, e.ValueTo);

                        // Turning LookAwayDetect off can leave neither lock nor look-away
                        // detection on, which AutoTurnOffWAMCheck uses as its condition for
                        // switching WalkAwayMute off.
                        if (!Convert.ToBoolean(e.ValueTo))
                        {
                            AutoTurnOffWAMCheck();
                        }

                        break;

                    case "OnlookerDetection":
                        AnnunciatorNotifications.SendAnnunciatorMessages("OnlookerDetection", e.ValueFrom, e.ValueTo);

                        bool value = Convert.ToBoolean(e.ValueTo);

                        if (value)
                        {
                            // Enabling OnlookerDetection removes the OD snooze timer event,
                            // matching the snooze stop tried in the changing handler.
                            Scheduler.UnregisterEvent((int)Constants.SchedulerEventType.ODSnoozeTimer);
                        }

                        break;

                    case "State":
                        // The presence-changed handling is adjusted for both values before VoIP is
                        // set up or torn down.
                        _WalkAwayMuteHandler.AdjustPresenceChangedEvent();
                        bool state = Convert.ToBoolean(e.ValueTo);

                        if (!state)
                        {
                            // On disabling, VoIP is uninitialized first and the container is then
                            // disposed. A failure in the disposal is logged, and the rest of this
                            // case still runs.
                            _WalkAwayMuteHandler.UninitVoip();
                            try
                            {
                                ProximitySensorConfiguration.DisposeContainer();
                            }
                            catch (Exception ex)
                            {
                                _Logger.Error("Exception occurred while trying to disposing all objects when Presence Detection is disabled.", ex);
                            }
                        }
                        else
                        {
                            _WalkAwayMuteHandler.InitializeVoip();
                        }

                        // The onlooker and adaptive dimming states are refreshed only after
                        // enabling, once VoIP has been initialized.
                        if (state)
                        {
                            RefreshOnlookerState();
                            RefreshAdaptiveDimmingState();
                        }

                        break;

                    case "ODScreenEffect":
                        // The ODPrompt metadata is rebuilt with its fourth argument set to true
                        // only when the new effect is BlurScreen. SetMetadata runs on a
                        // thread-pool task that is not awaited, so the messages below may be sent
                        // before the metadata changes.
                        if (e.ValueTo.Equals(ODScreenEffect.BlurScreen.ToString()))
                        {
                            Task.Run(() => this.PluginSettings.SetMetadata("ODPrompt", new SettingsBaseItemMetadata("Asks user before applying the specified screen effect", new string[] { "True", "False" }, false, true, false)));
                        }
                        else
                        {
                            Task.Run(() => this.PluginSettings.SetMetadata("ODPrompt", new SettingsBaseItemMetadata("Asks user before applying the specified screen effect", new string[] { "True", "False" }, false, false, false)));
                        }

                        // ODPrompt is announced with empty old and new values, since only its
                        // metadata is changed here.
                        AnnunciatorNotifications.SendAnnunciatorMessages("ODPrompt", string.Empty, string.Empty);
                        AnnunciatorNotifications.SendAnnunciatorMessages("ODScreenEffect", e.ValueFrom, e.ValueTo);
                        break;

                    case "EnableWithExternalMonitor":
                        // Only changes for which IsInternalRequest returns false are copied into
                        // the persistent settings.
                        if (!IsInternalRequest())
                        {
                            PersistentSettings.EnableWithExternalMonitorValue = Convert.ToBoolean(e.ValueTo);
                        }

                        // Willing to disble Sensor while connected to an external monitor.
                        if (!Convert.ToBoolean(e.ValueTo))
                        {
                            // Any change to false logs this line; whether the activity event is
                            // also sent depends on the client name.
                            _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Sending Performance feed about Sensor disabled temporarily while connected to external monitor.");
                            // The temporary-disable activity event is not sent when the client is
                            // the SytaNix app.
                            if (!ClientApplicationName.Equals(SytaNixAppName))
                            {
                                Plugin<ProximitySensor>.Instance.CommandRouter.NotifyAll(ProximitySensorEvent.OnActivity, "ProximitySensorDisabledTemporarily", new List<NotificationArgument>());
                            }
                        }

                        AnnunciatorNotifications.SendAnnunciatorMessages("EnableWithExternalMonitor", e.ValueFrom, e.ValueTo);
                        break;

                    case "WalkAwayMute":
                        // As in the State case, the presence-changed handling is adjusted before
                        // the change is announced.
                        _WalkAwayMuteHandler.AdjustPresenceChangedEvent();
                        AnnunciatorNotifications.SendAnnunciatorMessages("WalkAwayMute", e.ValueFrom, e.ValueTo);
                        break;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Exception occurred on ValueChanged event.", ex);
            }
        }

        /// <summary>
        /// Check if there is a need to update WAM enable/disable state.
        /// </summary>
        private void AutoTurnOffWAMCheck()
        {
            // Both items are read by name, and their invariant values are converted to bool below.
            var LookAwayDetectItem = PluginSettings.GetItem("LookAwayDetect");
            var WalkAwayLockItem = PluginSettings.GetItem("WalkAwayLock");

            // WalkAwayMute is switched off only when it is on and both WalkAwayLock and
            // LookAwayDetect are off. For example, lock false, look-away false and mute true gives
            // mute false plus a true-to-false message. If either setting is still on, nothing
            // changes.
            if (Settings.Settings.WalkAwayMute.GetValue())
            {
                if (!Convert.ToBoolean(WalkAwayLockItem.Value.Invariant))
                {
                    if (!Convert.ToBoolean(LookAwayDetectItem.Value.Invariant))
                    {
                        Settings.Settings.WalkAwayMute.SetValue(false);
                        // The old value is passed as a literal true because this branch is reached
                        // only when WalkAwayMute was on.
                        AnnunciatorNotifications.SendAnnunciatorMessages("WalkAwayMute", true, false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if targetEventId present in schedule.
        /// </summary>
        /// <param name="targetEventId">Scheduled Event ID to check.</param>
        /// <returns>If the event is already registered.</returns>
        private bool IsSchedulerEventRegistered(int targetEventId)
        {
            // Avoid throwing null exception when trying to get registered events.
            if (this.Scheduler == null)
            {
                // With no scheduler there are no registered events, so the answer is false.
                return false;
            }

            // The integer is cast to the scheduler's EventID type and compared with the IDs of the
            // events GetEvents returns. Only presence matters, so duplicate entries give the same
            // result.
            return this.Scheduler.GetEvents().Select(x => x.EventID).Contains((Obviria.Scheduler.EventID)targetEventId);
        }
        #endregion Private Functions
    }
}
